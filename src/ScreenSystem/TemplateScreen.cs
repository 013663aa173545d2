/*
 * Provides a minimal screen with a background and one button, both centred at (0.5, 0.5). Only the
 * button is added to mScreenObjects, so Draw renders the background on its own before looping over
 * the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SollaRio;
using ScreenSystem;

namespace ScreenSystem
{
    /// <summary>
    /// Template
    /// </summary>
    public class TemplateScreen : BaseScreen
    {
        /// Controls
        Object2D mBackground;
        MenuButton2D mCloseButton;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="tex">(for now) a white .512 size tex</param>
        public TemplateScreen(Texture2D tex)
        {
            //init
            mScreenObjects = new List<ScreenObject2D>();

            //init
            mBackground = new Object2D(0.5f, 0.5f, 0f, tex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0f);
            mBackground.InitBillBoard();
            
            //init
            mCloseButton = new MenuButton2D(0.1f, 0.1f, 0f, tex);
            mCloseButton.Position = new Vector3(0.5f, 0.5f, 0f);
            mCloseButton.InitBillBoard();
            // Anything added to this list must be a MenuButton2D, because the loop in Draw casts
            // each element to that type.
            this.mScreenObjects.Add(mCloseButton);
        }
        
        /// <summary>
        /// update template
        /// </summary>
        public override void Update(float msec)
        {
        }
        /// <summary>
        /// draw template
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // The background goes first so the buttons are drawn after it.
            mBackground.Draw(g, ate);
            foreach (MenuButton2D menuButton in mScreenObjects)
            {
                menuButton.Draw(g, ate);
            }
        }
    }
}
