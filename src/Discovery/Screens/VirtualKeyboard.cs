/*
 * Provides an on-screen keyboard screen with digit and letter keys plus DEL, ENTER and SPACE
 * buttons, and shows the typed input string above the keys. The constructor creates the special
 * buttons first. CreateKeyButtons then lays out 37 character keys in four centred rows and links
 * each key's Left, Right, Top and Bottom neighbours for gamepad navigation, wrapping at the edges
 * and routing through ENTER and DEL. The key, space and delete handlers edit mInput, while ENTER
 * pops player 0's current input and raises Closed. Draw renders with a linear sampler and then
 * restores the previous one.
 */
using System;
using System.Collections.Generic;
using ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;

namespace Discovery.Screens
{
    public class VirtualKeyboard : BaseScreen
    {
        #region member variables
        /// <summary>
        /// Base key size; the character keys are built at 95% of it, which is 0.038.
        /// </summary>
        private float mButtonSize = 0.04f;
        /// <summary>
        /// CreateKeyButtons sets this to the centre of the top key row. The DEL and ENTER positions
        /// are offsets from it, so it has to be computed before they are placed.
        /// </summary>
        private Vector3 mKeyLayoutAnchor=Vector3.Zero;
        private string mInput = "";
        /// <summary>
        /// Character, space and letter input stop adding characters once mInput is this long.
        /// </summary>
        private int mMaxLength=10;
        
        private float mTextSize=1.25f;

        public event EventHandler Closed;
        #endregion

        // internal member variables:
        private  Object2D mBackground;
        private MenuButton2D mCloseButton;
        /// <summary>
        /// Screen width divided by height. Button heights are set to width × mRatio; for example,
        /// 0.038 × 1280/720 ≈ 0.0676.
        /// </summary>
        float mRatio;
        float keyButtonsSize;
        private Object2D mInputShowButton;

        /// <summary>
        /// Character keys in creation order. Indices 0 to 9 are the digits and index 10 onward are
        /// the letters and underscore; IsNumeric depends on this order.
        /// </summary>
        List<TextButton2D> mButtons;
        TextButton2D mDeleteButton;
        TextButton2D mSpaceBar;
        TextButton2D mEnterButton;

        private SamplerState mSamplerState;

        #region properties

        protected virtual void RaiseClosed(EventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }

        public string Input
        {
            get { return mInput; }
            set { mInput = value; }
        }

        public int MaxLength
        {
            get { return mMaxLength; }
            set { mMaxLength = value; }
        }

        bool mIsNumeric;
        public bool IsNumeric {
            get {
                return mIsNumeric;
            }
            // Dims and disables every key from index 10 on, which leaves the digits and the DEL,
            // ENTER and SPACE buttons usable. It only affects the buttons that are in mButtons at
            // the time of the call. Keys rebuilt later by CreateKeyButtons get Alpha 1 and are not
            // dimmed.
            set {
                mIsNumeric = value;
                for (int i=10;i<mButtons.Count;i++) {
                    TextButton2D tb= mButtons[i];
                    tb.Alpha = mIsNumeric ? 0.5f : 1f;
                    tb.Enabled = !mIsNumeric;
                }
            }
        }

        #endregion


        public VirtualKeyboard(Texture2D tex)
        {
            // The title-safe factors are computed first because mSafeRatioY scales the text size
            // here and the text position in Draw.
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            mTextSize =1.25f * mSafeRatioY;

            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            
            keyButtonsSize = mButtonSize * 0.95f;

            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;

            mButtons = new List<TextButton2D>();
            mScreenObjects = new List<ScreenObject2D>();

            mBackground = new Object2D(0.5f, 0.5f, 0f, tex);
            mBackground.Position = new Vector3(0.5f, 0.35f, 0f);
            mBackground.Height = 0.4f;
            mBackground.Height = 0.35f;
            mBackground.DiffuseColor = Color.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.InitBillBoard();

            mInputShowButton = new Object2D(0.5f, 0.125f, 0f, tex);
            mInputShowButton.Position = mBackground.Position+new Vector3(0f,0.475f,0f);
            mInputShowButton.DiffuseColor = Color.Bisque;
            mInputShowButton.TilesX = 2;
            mInputShowButton.TilesY = 2;
            mInputShowButton.ActiveTileX = 1;
            mInputShowButton.ActiveTileY = 0;
            mInputShowButton.InitBillBoard();

            mCloseButton = new MenuButton2D(0.05f,  0.05f, 0, tex);
            mCloseButton.Position = new Vector3(0.9f, 0.05f, 0f);
            mCloseButton.DiffuseColor = Color.Red;
            mCloseButton.Height = mCloseButton.Width * mRatio;
            mCloseButton.TilesX = 2;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 1;
            mCloseButton.ActiveTileY = 0;
            mCloseButton.InitBillBoard();


            mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);

            // DEL, ENTER and SPACE must exist before CreateKeyButtons, because it links navigation
            // to mEnterButton and mDeleteButton. They are positioned only afterwards, since their
            // positions depend on mKeyLayoutAnchor, which CreateKeyButtons sets.
            mDeleteButton = new TextButton2D(0.05f, 0.05f, 0f);
            mEnterButton= new TextButton2D(0.05f, 0.05f, 0f);
            mSpaceBar = new TextButton2D(0.05f, 0.05f, 0f);
            CreateKeyButtons();


            // Rows are 0.133 apart, so −0.398 is about three rows below the top row, on the Z to M
            // row. That row spans about ±0.25, so ±0.36 puts DEL left of Z and ENTER right of M.
            mDeleteButton.Position = mKeyLayoutAnchor + new Vector3(-0.36f, -0.398f, 0f);
            mDeleteButton.Width = keyButtonsSize * 1.5f;
            mDeleteButton.Height = keyButtonsSize * mRatio;
            mDeleteButton.DiffuseColor = new Color(255, 184, 135);
            mDeleteButton.Text = "DEL";
            mDeleteButton.Color = Color.White;
            mDeleteButton.TilesX = 2;
            mDeleteButton.TilesY = 2;
            mDeleteButton.ActiveTileX = 1;
            mDeleteButton.ActiveTileY = 0;
            mDeleteButton.InitBillBoard();
            mDeleteButton.Clicked += new EventHandler(mDeleteButton_Clicked);
            mScreenObjects.Add(mDeleteButton);

            mEnterButton.Position = mKeyLayoutAnchor + new Vector3(0.36f, -0.398f, 0f);
            mEnterButton.Width = keyButtonsSize * 1.5f;
            mEnterButton.Height = keyButtonsSize * mRatio;
            mEnterButton.DiffuseColor = new Color(184,222, 135);
            mEnterButton.Text = "ENTER";
            mEnterButton.Color = Color.White;
            mEnterButton.TilesX = 2;
            mEnterButton.TilesY = 2;
            mEnterButton.ActiveTileX = 1;
            mEnterButton.ActiveTileY = 0;
            mEnterButton.InitBillBoard();
            mEnterButton.Clicked += new EventHandler(mEnterButton_Clicked);
            mScreenObjects.Add(mEnterButton);

            mSpaceBar.Position = mKeyLayoutAnchor + new Vector3(0f, -0.27f, 0f);
            mSpaceBar.Width = keyButtonsSize * 8f;
            mSpaceBar.Height = keyButtonsSize * mRatio;
            mSpaceBar.DiffuseColor = Color.BurlyWood;
            mSpaceBar.Text = "SPACE";
            mSpaceBar.Color = Color.White;
            mSpaceBar.TilesX = 2;
            mSpaceBar.TilesY = 2;
            mSpaceBar.ActiveTileX = 1;
            mSpaceBar.ActiveTileY = 0;
            mSpaceBar.InitBillBoard();
            mSpaceBar.Clicked += new EventHandler(mSpaceBar_Clicked);

            ConnectButtons();
            RepositionScreenObjectsSafe(true);

        }

        /// <summary>
        /// With gamepad support, ENTER starts out selected; otherwise nothing is selected here.
        /// </summary>
        private void ConnectButtons()
        {
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mEnterButton;
                return;
            }

        }

        /// <summary>
        /// mBackground and mInputShowButton are never added to mScreenObjects, so they are
        /// repositioned explicitly after the base pass.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground,true);
            RepositionScreenObjectSafe(mInputShowButton,true);
        }

        /// <summary>
        /// The length check keeps SPACE from growing mInput past mMaxLength.
        /// </summary>
        void mSpaceBar_Clicked(object sender, EventArgs e)
        {
            if (mInput.Length < mMaxLength)
            {
                mInput += " ";
            }
        }

        /// <summary>
        /// Pops player 0's current input before raising Closed. Handlers receive null rather than
        /// an EventArgs instance.
        /// </summary>
        void mEnterButton_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.InputPlayer0.PopCurrent();
            RaiseClosed(null);
        }

        void mDeleteButton_Clicked(object sender, EventArgs e)
        {
            // Removes the last character; on an empty string nothing happens.
            if (mInput.Length > 0)
            {
                mInput = mInput.Substring(0, mInput.Length - 1);
            }
        }

        /// <summary>
        /// Restores the background layout and then rebuilds the character keys. The keys are laid
        /// out from mBackground.Position, so the background has to be reset first.
        /// </summary>
        void mCloseButton_Clicked(object sender, EventArgs e)
        {
            mBackground.Position = new Vector3(0.5f, 0.35f, 0f);
            mBackground.Height = 0.4f;
            mBackground.DiffuseColor = Color.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.InitBillBoard();
            CreateKeyButtons();
        }

        #region create buttons
        void CreateKeyButtons()
        {
            // Removes and disposes the keys from an earlier build, so a rebuild leaves no
            // duplicates in mScreenObjects.
            foreach (TextButton2D but in mButtons)
            {
                mScreenObjects.Remove(but);
                but.Dispose();
            }

            // The 37 characters are filled row by row as 10, 10, 10 and 7 keys. Only the first
            // four entries of nButs are read.
            const string keyboardText ="1234567890QWERTYUIOPASDFGHJKL_ZXCVBNM";
            char[] keyboardChars = keyboardText.ToCharArray();
            mButtons.Clear();
            const int nRows = 4;

            int[] nButs = new int[] {10, 10, 10, 7,0};
            TextButton2D[][] keyGrid = new TextButton2D[nRows][];
            float scale = 2f;
            Vector3 anchor = mBackground.Position + new Vector3(0f, -0f, 0f);

            // The offset is (nRows − 1)/2 = 1.5 rows of 3.5 key widths, which is 1.5 × 0.133 ≈ 0.2
            // above the background centre and matches the top row's height.
            mKeyLayoutAnchor = anchor + new Vector3(0f, -((float)(nRows - 1) / 2f) * -keyButtonsSize * 3.5f, 0f);

            int counter = 0;
            int kbTextLen = keyboardText.Length;

            for (int r = 0; r < nRows; r++)
            {
                int nr = nButs[r];

                keyGrid[r] = new TextButton2D[nr];

                for (int col = 0; col < nr; col++)
                {
                    TextButton2D but = new TextButton2D(keyButtonsSize, keyButtonsSize, 0f);
                    but.DiffuseColor = Color.SaddleBrown;
                    but.Alpha = 1f;
                    but.Text = keyboardChars[counter].ToString();
                    but.Color = Color.White;
                    but.Size = scale;
                    but.TilesX = 2;
                    but.TilesY = 2;
                    but.ActiveTileX = 1;
                    but.ActiveTileY = 0;
                    but.Height = but.Width * mRatio;
                    but.InitBillBoard();

                    // Each row is centred on anchor, with a column step of 2.2 key widths (0.0836)
                    // and a row step of 3.5 key widths downward. For example, row 3, column 0 of 7
                    // sits at x −0.25 and y −0.2 from anchor.
                    Vector3 offs = new Vector3(((float)col - ((float)nr - 1) / 2f) * but.Width * 2.2f, ((float)r - ((float)nRows - 1) / 2f) * -but.Width * 3.5f, 0f);
                    but.Position = anchor +offs;

                   
                    but.Clicked += new EventHandler(keyBut_Clicked);
                    mButtons.Add(but);
                    mScreenObjects.Add(but);

                    counter++;
                    keyGrid[r][col] = but;

                    // These are wrap-around neighbour indices: column 0's left is the last column,
                    // and row 0's up is row 3.
                    int leftCol = col == 0 ? nr - 1 : col - 1;
                    int rightCol = col == (nr - 1) ? 0 : col + 1;
                    int upRow = r == 0 ? nRows - 1 : r - 1;
                    int downRow = r == (nRows - 1) ? 0 : r + 1;


                    // Rows 0 to 2 are linked as they are built. Each key links to its left
                    // neighbour, the last key links back to the first, and each key links to the
                    // key above it in the same column.
                    if (r >=0 && r <3)
                    {
                        if (col > 0)
                        {
                            but.Left = keyGrid[r][leftCol];
                            keyGrid[r][leftCol].Right = but;
                        }
                        if (col == (nr - 1))
                        {
                            but.Right = keyGrid[r][rightCol];
                            keyGrid[r][rightCol].Left = but;
                        }

                        if (r > 0)
                        {
                            but.Top = keyGrid[upRow][col];
                            keyGrid[upRow][col].Bottom = but;
                        }
                        if (r == (nRows - 1))
                        {
                            but.Bottom = keyGrid[downRow][col];
                            keyGrid[downRow][col].Top = but;
                        }
                    }

                    // This is reached on the 37th key, the last key of row 3. Row 3 has fewer
                    // columns, so it is linked here in one pass and the method returns.
                    if (counter == kbTextLen)
                    {

                        for (col = 0; col < nr; col++)
                        {
                            leftCol = col == 0 ? nr - 1 : col - 1;
                            rightCol = col == (nr - 1) ? 0 : col + 1;
                            upRow = r == 0 ? nRows - 1 : r - 1;
                            downRow = r == (nRows - 1) ? 0 : r + 1;

                            keyGrid[3][col].Right = keyGrid[3][rightCol];
                            keyGrid[3][rightCol].Left = keyGrid[3][col];
                            keyGrid[3][col].Left = keyGrid[3][leftCol];
                            keyGrid[3][leftCol].Right = keyGrid[3][col];
                            // Row 3's key at column col lines up with column col + 2 of the rows
                            // above and below, and its Bottom wraps to row 0. For example, Z goes
                            // up to D and down to 3.
                            keyGrid[3][col].Top = keyGrid[upRow][col+2];
                            keyGrid[upRow][col + 2].Bottom= keyGrid[3][col];
                            keyGrid[3][col].Bottom = keyGrid[downRow][col + 2];
                            keyGrid[downRow][col + 2].Top = keyGrid[3][col];

                        }

                        //enter
                        mEnterButton.Left = keyGrid[3][nr-1];
                        // ENTER replaces M's wrap to Z. It also sits between '_' above and '0'
                        // below, in the last column.
                        keyGrid[3][nr - 1].Right = mEnterButton;

                        mEnterButton.Top = keyGrid[2][9];
                        keyGrid[2][9].Bottom = mEnterButton;
                        mEnterButton.Bottom = keyGrid[0][9];
                        keyGrid[0][9].Top = mEnterButton;

                        //delete
                        mDeleteButton.Right= keyGrid[3][0];
                        // DEL takes Z's left, A and S point down to it, and 1 and 2 point up to
                        // it. ENTER and DEL link to each other, so row 3 cycles Z…M, ENTER, DEL,
                        // Z.
                        keyGrid[3][0].Left = mDeleteButton;
                        mDeleteButton.Top = keyGrid[2][0];
                        keyGrid[2][0].Bottom = mDeleteButton;
                        keyGrid[2][1].Bottom = mDeleteButton;
                        mDeleteButton.Bottom = keyGrid[0][0];
                        keyGrid[0][0].Top = mDeleteButton;
                        keyGrid[0][1].Top = mDeleteButton;

                        mEnterButton.Right = mDeleteButton;
                        mDeleteButton.Left = mEnterButton;

                        return;
                    }

                }
            }

        }
        #endregion

        void keyBut_Clicked(object sender, EventArgs e)
        {
            // Key presses are refused once the length equals mMaxLength; with the default of 10,
            // an 11th key press is ignored.
            if (mInput.Length == mMaxLength) return;

            // The character comes from the key's own Text, so this one handler serves every
            // character key.
            TextButton2D but = (TextButton2D)sender;
            mInput += but.Text;
        }

        public override void Update(float msec)
        {
        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // Slot 0 is switched to the linear sampler and the previous state is put back at the
            // end, so later drawing keeps its own filtering.
            SamplerState oldFilterState = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            mBackground.Draw(g, ate);
            mInputShowButton.Draw(g, ate);
            // foreach casts each entry to MenuButton2D, so everything added to mScreenObjects must
            // be one.
            foreach (MenuButton2D but in mScreenObjects)
            {
                but.Draw(g, ate);
            }

            ShowSelected(g, ate);

            // The text size is mTextSize × 2 × MainToLargeFontRatio; with mSafeRatioY at 1, that
            // is 2.5 times the ratio.
            Game1.DrawStringInternal(mInput, new Vector3(0f, 0.63f*mSafeRatioY, 0f), 1, mTextSize * 2f*Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);

            g.SamplerStates[0] = oldFilterState;
            
        }
    }
}
