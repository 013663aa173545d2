/*
 * Shows a line of text as a game event that fades out and reports Destroy as true once mMSec
 * reaches 3.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discovery.GameEvents
{
    public class UserInfo:BaseEvent
    {
        string  mText = "TestUserInfo";

        public UserInfo(string text)
        {
            mText = text;
        }
        
        public override void Update(float msec)
        {
            base.Update(msec);
        }

        public override bool Destroy
        {
            get
            {
                if (mMSec < 3f) return false;
                return true;
            }
        }

        public override void Draw(GraphicsDevice g, BasicEffect eff)
        {
            Color col = Color.AntiqueWhite;
            // The text is at full strength while mMSec is at most 2 and then fades linearly. At
            // 2.5, delta is 0.5, so every channel including alpha is halved; at 3 it reaches 0.
            float delta = 3f - mMSec;
            if (delta > 1f) delta = 1f;
            col *= delta;
            
            Game1.DrawStringInternal(mText, new Vector3(0f, -0.2f, 0f), 1, 1.5f, Game1.Instance.MainFont, col);

            eff.Alpha = 1f;

        }
    }
}
