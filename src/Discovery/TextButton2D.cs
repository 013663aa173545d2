/*
 * Menu button that draws a text string over an optional inherited background. It dims itself when
 * disabled and can fade its text in and out over a time window. Draw changes the inherited Alpha
 * for the duration of the call and restores it before returning.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discovery
{
    public class TextButton2D : ScreenSystem.MenuButton2D
    {

        /// <summary>
        /// The setter and getter share textlock, so the text can be set from another thread.
        /// </summary>
        public string Text
        {
            get 
            {
                lock (textlock)
                {
                    return mText;
                }

            }
            set 
            {
                lock (textlock)
                {
                    mText = value;
                }

            }
        }
       
        public float Size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        public int Allign
        {
            get {return mAllign;}
            set { mAllign = value; }
        }

        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public bool ShowBackground
        {
            get { return mShowBackground; }
            set { mShowBackground = value; }
        }
        protected VertexPositionColorTexture[] mVPC2 = new VertexPositionColorTexture[5];
        private string mText;
        private float mSize;
        private int mAllign;
        private Color mColor;

        private bool mShowBackground;


        private object textlock = new object();
        

        /// <summary>
        /// Passes the shared GUI texture to the base and sets defaults: background shown, empty
        /// text, size 1, alignment 1 and a brown colour.
        /// </summary>
        public TextButton2D(float width, float height, float depth)
            : base(width, height, depth, Game1.Instance.GUITexture)
        {
            mShowBackground = true;
            mText = "";
            TilesX = 1;
            TilesY = 8;
            mSize = 1.0f;
            mAllign = 1;
            mColor = new Color(100, 60, 40);
        }


        public override void Draw(GraphicsDevice g, BasicEffect eff)
        {
            if (!mVisible)
            {
                return;
            }
            if (mShowBackground)
            {
                base.Draw(g, eff);
            }
            // Saved so the halving below lasts only for this call.
            float alpha = Alpha;
            if (!mEnabled)
            {
                Alpha *= 0.5f;
            }
            else
            {
                Alpha = alpha;
            }

            float textAlpha = Alpha;
            // With fading enabled, text is hidden outside (Start, End), fully shown inside, and
            // ramps linearly over FadeTime at both ends. For example, with Start 1000, End 5000
            // and FadeTime 500, MSec 1250 gives 0.5 and MSec 4900 gives 0.2. This fade value
            // replaces Alpha, so disabled dimming no longer applies to the text.
            if (EnableFade)
            {
                textAlpha = 0.0f;
                if (MSec > Start && MSec < End)
                {
                    textAlpha = 1.0f;
                    // If the window is shorter than two FadeTimes, the two ramps overlap and the
                    // fade-in check, which runs second, wins.
                    if (MSec > End - FadeTime && MSec < End)
                    {
                        textAlpha = (End - MSec) / FadeTime;
                    }
                    if (MSec > Start && MSec < Start + FadeTime)
                    {
                        textAlpha = (MSec - Start) / FadeTime;
                    }
                }

            }
            // Multiplying scales all four channels, so alpha 0.5 halves the RGB as well as A.
            Color c = mColor;
            c *= textAlpha;
            // Position − (1 − X, 1 − Y, 0) equals (2X − 1, 2Y − 1, Z), which maps 0–1 to −1–1. For
            // example, (0.25, 0.75) draws at (−0.5, 0.5).
            Game1.DrawStringInternal(mText, Position - new Vector3(1.0f - Position.X, 1.0f - Position.Y, 0),
                mAllign, mSize, Game1.Instance.MainFont, c);

            // Restores the caller's Alpha, undoing the halving for disabled buttons.
            Alpha = alpha;
        }

       
    }
}
