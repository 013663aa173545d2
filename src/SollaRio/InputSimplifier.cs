/*
 * Keeps a stack of screens and, once per frame, turns keyboard, mouse, touch and gamepad polling
 * into calls on the top screen and into events. Update must run every frame. It first applies
 * queued pushes and pending pops and advances the clock that drives the fade's state machine. It
 * then polls the devices and compares each with the previous frame's snapshot to find edges, and
 * routes those edges to the current screen and to subscribers. A pointer press becomes an
 * InputLocation that lives across frames until its release, and Draw renders the top screen in a
 * 0..1 orthographic space with the fade and a connection icon over it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using Discovery;
using ScreenSystem;

namespace SollaRio
{
    /// <summary>
    /// Positions are normalized: x and y run from 0 to 1 with y up, matching the orthographic
    /// projection that Draw sets.
    /// </summary>
    public class InputSimplifier
    {
        /// <summary>
        /// Game mode with a mouse and no touch panel turns the mouse into a look device that is
        /// re-centred every frame; Gui mode routes the left button like a touch.
        /// </summary>
        public enum InputMode{Gui, Game};
        /// <summary>
        /// Set by the constructor, so the most recently built instance replaces any earlier one.
        /// </summary>
        public static InputSimplifier mInstance;

        private InputMode mInputStyle;

        public static InputSimplifier Instance
        {
            get { return mInstance; }
        }

        public InputMode InputStyle
        {
            get { return mInputStyle; }
            set { mInputStyle = value; }
        }

        public event EventHandler<TransitionStateChangedEventArgs> TransitionStateChanged;
        protected virtual void RaiseTransitionStateChanged(TransitionStateChangedEventArgs e)
        {
            if (TransitionStateChanged != null) TransitionStateChanged(this, e);
        }

        /// <summary>
        /// Screen size divided by render size on each axis. NormalizePointer divides by this and
        /// then by the render size, which comes to dividing by the screen size.
        /// </summary>
        private Vector2 mTouchRatio = Vector2.One;
        /// <summary>
        /// A pointer kept down longer than this, in the units of the time passed to Update, and
        /// still within mMoveTreshhold of its start becomes Holding.
        /// </summary>
        private float mHoldTimeThreshold = 0.5f;
        /// <summary>
        /// Largest normalized distance from the start point that still counts as holding still;
        /// 0.05 is 5 percent of the screen width or height.
        /// </summary>
        private float mMoveTreshhold = 0.05f;

        private int mScreenWidth;
        private int mScreenHeight;
        private int mRenderWidth;
        private int mRenderHeight;

        /// <summary>
        /// Recomputed from the keyboard every Update: W/S/A/D or the arrow keys, with Q or PageUp
        /// for up and E or PageDown for down.
        /// </summary>
        public bool mForward, mBack, mLeft, mRight, mUp, mDown;
        /// <summary>
        /// Time accumulated from every Update call. It stamps new pointer locations and is compared
        /// with the blend's Start, FadeTime and End.
        /// </summary>
        private float mMSec;

        // pause button and symbol shown when there is no hardware back button
        private MenuButton2D mPauseBackButton;
        private Object2D mPauseSymbol;
        private Object2D mTransitionBlend;

        /// <summary>
        /// Indexed by the Keys value, which fits in 256 entries. Only keys in mKeyCheckList are
        /// ever written, so every other entry stays false.
        /// </summary>
        public bool[] mKBState;
        public bool[] mLastKBState;
        /// <summary>
        /// mOldState holds the previous frame's pad states and mGPState the current ones, one slot
        /// per PlayerIndex; button edges come from comparing the two.
        /// </summary>
        public GamePadState[] mOldState = new GamePadState[4];
        public GamePadState[] mGPState = new GamePadState[4];
        private KeyboardState mOldKBState;

        public MouseState mMouseState;
        public MouseState mLastMouseState;

        private Vector3 mAccumulatedMouseMove;
        /// <summary>
        /// Mouse-look movement for this frame as a fraction of the screen size; zero whenever
        /// mouse-look is off.
        /// </summary>
        private Vector3 mMouseMoveNormalized;
        private Vector3 mMousePosNormalized;

        /// <summary>
        /// True while any pointer is down, because each pressed location stays in mInputLocations
        /// until it is released.
        /// </summary>
        public bool InGUI
        {
            get
            {
                foreach (InputLocation loc in mInputLocations)
                    if (loc.Attached)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// This and IsGamePadSupported are set once in the constructor from whether any of the four
        /// pads was connected at that moment, and nothing here updates them later.
        /// </summary>
        public bool IsGamePadConnected
        {
            get;
            private set;
        }
        public bool IsGamePadSupported
        {
            get;
            private set;
        }
        public bool IsTouchSupported
        {
            get;
            private set;
        }
        /// <summary>
        /// When false, screens in StdControlScreens show the pause symbol, and a press on the pause
        /// button is taken by the button instead of the screen.
        /// </summary>
        public bool IsHWBackSupported
        {
            get;
            private set;
        }

        public Vector3 MouseMoveNormalized
        {
            get { return mMouseMoveNormalized; }
        }

        public Vector3 MousePosNormalized
        {
            get { return mMousePosNormalized; }
        }

        public event EventHandler<MouseChangedEventArgs> MouseButtonChanged;
        protected virtual void RaiseMouseButtonChanged(MouseChangedEventArgs e)
        {
            if (MouseButtonChanged != null) MouseButtonChanged(this, e);
        }
        public event EventHandler<MouseClickedEventArgs> MouseButtonClicked;
        protected virtual void RaiseMouseButtonClicked(MouseClickedEventArgs e)
        {
            // The current screen is told before subscribers, so gamepad buttons and mouse-look
            // clicks reach it even when no handler is attached.
            if (CurrentScreen != null)
                CurrentScreen.OnMouseButtonClicked(e.Button, e.MousePos);
            if (MouseButtonClicked != null) MouseButtonClicked(this, e);
        }
        public event EventHandler<KeyboardEventArgs> KeyStateChange;
        protected virtual void RaiseKeyStateChange(KeyboardEventArgs e)
        {
            if (KeyStateChange != null) KeyStateChange(this, e);
        }
        public event EventHandler<EventArgs<int>> MouseWheelChanged;
        protected virtual void RaiseMouseWheelChanged(EventArgs<int> e)
        {
            if (MouseWheelChanged != null) MouseWheelChanged(this, e);
        }
        public event EventHandler BackClicked;
        protected virtual void RaiseBackClicked(EventArgs e)
        {
            if (BackClicked != null) BackClicked(this, e);
        }

        /// <summary>
        /// The live InputLocation for the left mouse button, null while the button is up. Touches
        /// are kept separately, in mTouchLocations.
        /// </summary>
        private MouseInputLocation mMouseLeftInputLocation = null; //special case for mouse input as it is fired differently
        private List<InputLocation> mInputLocations;
        /// <summary>
        /// Live locations keyed by touch id; an entry is removed when its touch is released.
        /// </summary>
        private Dictionary<int, InputLocation> mTouchLocations = new Dictionary<int, InputLocation>();
        private bool mMouseLookActive;
        /// <summary>
        /// Only these keys are tracked in mKBState and raise KeyStateChange and OnKeyChanged.
        /// </summary>
        private List<Keys> mKeyCheckList;

        /// <summary>
        /// Screens handed to PushScreen wait here until the next Update adds them to the stack in
        /// the order they were pushed.
        /// </summary>
        private List<BaseScreen> mScreensToPush;
        /// <summary>
        /// The last element is the current screen.
        /// </summary>
        private List<BaseScreen> mScreenStack;
        /// <summary>
        /// Screens that show the pause symbol and button when there is no hardware back.
        /// </summary>
        private List<BaseScreen> mStdControlScreens;

        public List<BaseScreen> StdControlScreens
        {
            get { return mStdControlScreens; }
        }

        /// <summary>
        /// Number of screens to pop at the start of the next Update.
        /// </summary>
        private int mPopCount = 0;

        private TextButton2D mOverlayText;
        private Object2D mConnectedIcon;
        private Object2D mDisconnectedIcon;
        private bool mConnected;

        public TextButton2D OverlayText
        {
            get { return mOverlayText; }
        }

        internal bool Connected
        {
            get { return mConnected;  }
            set { mConnected = value; }
        }

        private DepthStencilState mDSS = new DepthStencilState();

        /// <summary>
        /// Null when the stack is empty.
        /// </summary>
        public BaseScreen CurrentScreen
        {
            get
            {
                if (mScreenStack.Count == 0) return null;
                return mScreenStack[mScreenStack.Count - 1];
            }
        }

        /// <summary>
        /// The screen most recently taken off the top by PopCurrent, Clear or the pop step in
        /// Update.
        /// </summary>
        private BaseScreen mLastActiveScreen;

        public BaseScreen LastActiveScreen
        {
            get { return mLastActiveScreen; }
        }

        /// <summary>
        /// Advanced by Update from the clock and the blend object's timing. Draw shows the blend
        /// whenever this is not Transparent.
        /// </summary>
        private TransitionState mCurrentTransitionState = TransitionState.Transparent;

        /// <summary>
        /// Index of the first pad that pressed or released A, B, X, Y, Start or Back. Until a pad
        /// does, no gamepad input reaches screens or events; once found, the index is kept.
        /// </summary>
        private int mStartingIndex;
        private bool mStartingControllerFound;

        public PlayerIndex ActiveControllerIndex
        {
            get { return (PlayerIndex)mStartingIndex; }
        }

        public bool StartingControllerFound
        {
            get { return mStartingControllerFound; }
        }

        /// <summary>
        /// When set, PopCurrent does nothing and returns null; the pending-pop step in Update does
        /// not check it.
        /// </summary>
        private bool mBlockScreenPop;
        /// <summary>
        /// When set, new pointer presses are still tracked but are not offered to the pause button
        /// or the screen.
        /// </summary>
        private bool mBlockScreenInput;

        public bool BlockScreenPop
        {
            get { return mBlockScreenPop; }
            set { mBlockScreenPop = value; }
        }
        public bool BlockScreenInput
        {
            get { return mBlockScreenInput; }
            set { mBlockScreenInput = value; }
        }
        public InputSimplifier(int screenwidth, int screenheight, int renderwidth, int renderheight, Object2D transitionObject, Texture2D guiTexture)
        {
            // Later reads of Instance return this object.
            mInstance = this;
            mLastActiveScreen = null;
            mMSec = 0;
            mMousePosNormalized = Vector3.Zero;
            mMouseMoveNormalized = Vector3.Zero;
            mAccumulatedMouseMove = Vector3.Zero;

            mTransitionBlend = transitionObject;

            mKBState = new bool[256];
            mLastKBState = new bool[256];
            mMouseState = new MouseState();
            mLastMouseState = new MouseState(); 

            mInputLocations = new List<InputLocation>();
            mKeyCheckList = new List<Keys>();
            mScreenStack = new List<BaseScreen>();
            mScreensToPush = new List<BaseScreen>();
            mStdControlScreens = new List<BaseScreen>();
            mMouseLeftInputLocation = null; //special case for mouse input as it is fired differently

            // Must run before the sizes are read for the ratio below.
            SetNewScreenSize(screenwidth, screenheight, renderwidth, renderheight);

            // Width over height. A width multiplied by it gives a height of the same pixel length
            // in the 0..1 view; for example, 0.04 wide on 1280x720 gives about 0.0711 high.
            float ratio = (float)mScreenWidth / (float)mScreenHeight;

            mPauseBackButton = new MenuButton2D(0.04f, 0.04f, 0.0f, guiTexture);
            mPauseBackButton.Height = mPauseBackButton.Width * ratio;
            mPauseBackButton.Position = new Vector3(0.05f, 0.91f, 0);
            mPauseBackButton.DiffuseColor = Color.White;
            // The button and the symbol read different tile grids of the same GUI texture: 2x2 for
            // the button and 8x8 for the symbol.
            mPauseBackButton.TilesX = 2;
            mPauseBackButton.TilesY = 2;
            mPauseBackButton.ActiveTileX = 1;
            mPauseBackButton.ActiveTileY = 0;
            mPauseBackButton.Alpha = 0.5f;
            mPauseBackButton.InitBillBoard();
            mPauseBackButton.Clicked += new EventHandler(mPauseButton_Clicked);
            
            // Placed at the button's position so that it marks the button.
            mPauseSymbol = new Object2D(mPauseBackButton.Width, mPauseBackButton.Height, 0, guiTexture);
            mPauseSymbol.Height = mPauseBackButton.Width * ratio;
            mPauseSymbol.Position = mPauseBackButton.Position;
            mPauseSymbol.TilesX = 8;
            mPauseSymbol.TilesY = 8;
            mPauseSymbol.ActiveTileX = 2;
            mPauseSymbol.ActiveTileY = 0;
            mPauseSymbol.Alpha = 1.0f;
            mPauseSymbol.InitBillBoard();

            mOldKBState = Keyboard.GetState(PlayerIndex.One);
            // Both snapshots get the same state, so the first Update finds no button edge on any
            // pad from a button already held.
            mOldState[0] = mGPState[0] = GamePad.GetState(PlayerIndex.One);
            mOldState[1] = mGPState[1] = GamePad.GetState(PlayerIndex.Two);
            mOldState[2] = mGPState[2] = GamePad.GetState(PlayerIndex.Three);
            mOldState[3] = mGPState[3] = GamePad.GetState(PlayerIndex.Four);
            IsGamePadConnected = GamePad.GetState(PlayerIndex.One).IsConnected || GamePad.GetState(PlayerIndex.Two).IsConnected || GamePad.GetState(PlayerIndex.Three).IsConnected || GamePad.GetState(PlayerIndex.Four).IsConnected;
            IsGamePadSupported = IsGamePadConnected;
            // The gamepad's Back is the hardware back button here; without one the pause symbol
            // stands in for it.
            IsHWBackSupported = IsGamePadConnected;
            // Touch is polled in UpdatePointers only when this is true.
            IsTouchSupported = TouchPanel.GetCapabilities().IsConnected;

            mOverlayText = new TextButton2D(1.0f, 0.05f, 0.0f);
            mOverlayText.Position = new Vector3(0.5f, 0.05f, 0.0f);
            // Draw shows the overlay only while Text is not null, so it starts hidden.
            mOverlayText.Text = null;
            mOverlayText.Color = Color.White;
            mOverlayText.ActiveTileX = 0;
            mOverlayText.ActiveTileY = 5;
            mOverlayText.Alpha = 0.75f;
            mOverlayText.InitBillBoard();

            // Draw shows this icon or the disconnected one, chosen by Connected, in the same
            // corner whenever more than one screen is stacked.
            mConnectedIcon = new Object2D(0.025f, 0.025f, 0.0f, guiTexture);
            mConnectedIcon.Position = new Vector3(0.95f, 0.95f, 0);
            mConnectedIcon.Height = mConnectedIcon.Width * ratio;
            mConnectedIcon.DiffuseColor = Color.White;
            mConnectedIcon.TilesX = 8;
            mConnectedIcon.TilesY = 8;
            mConnectedIcon.ActiveTileX = 4;
            mConnectedIcon.ActiveTileY = 6;
            mConnectedIcon.InitBillBoard();

            mDisconnectedIcon = new Object2D(0.025f, 0.025f, 0.0f, guiTexture);
            mDisconnectedIcon.Position = mConnectedIcon.Position;
            mDisconnectedIcon.Height = mDisconnectedIcon.Width * ratio;
            mDisconnectedIcon.DiffuseColor = Color.White;
            mDisconnectedIcon.TilesX = 8;
            mDisconnectedIcon.TilesY = 8;
            mDisconnectedIcon.ActiveTileX = 5;
            mDisconnectedIcon.ActiveTileY = 6;
            mDisconnectedIcon.InitBillBoard();

            mKeyCheckList.Add(Keys.F1);
            mKeyCheckList.Add(Keys.F2);
            mKeyCheckList.Add(Keys.F3);
            mKeyCheckList.Add(Keys.F4);
            mKeyCheckList.Add(Keys.F5);
            mKeyCheckList.Add(Keys.F6);
            mKeyCheckList.Add(Keys.F7);
            mKeyCheckList.Add(Keys.F8);
            mKeyCheckList.Add(Keys.F9);
            mKeyCheckList.Add(Keys.F10);
            mKeyCheckList.Add(Keys.F11);
            mKeyCheckList.Add(Keys.F12);
            mKeyCheckList.Add(Keys.R);
            mKeyCheckList.Add(Keys.Z);
            mKeyCheckList.Add(Keys.V);
            mKeyCheckList.Add(Keys.F);
            mKeyCheckList.Add(Keys.M);
            mKeyCheckList.Add(Keys.O);
            mKeyCheckList.Add(Keys.P);
            mKeyCheckList.Add(Keys.I);
            mKeyCheckList.Add(Keys.LeftShift);
            mKeyCheckList.Add(Keys.RightShift);
            mKeyCheckList.Add(Keys.LeftControl);
            mKeyCheckList.Add(Keys.RightControl);
            mKeyCheckList.Add(Keys.LeftAlt);
            mKeyCheckList.Add(Keys.RightAlt);
            mKeyCheckList.Add(Keys.Space);
            mKeyCheckList.Add(Keys.Add);
            mKeyCheckList.Add(Keys.Subtract);
            mKeyCheckList.Add(Keys.D0);
            mKeyCheckList.Add(Keys.D1);
            mKeyCheckList.Add(Keys.D2);
            mKeyCheckList.Add(Keys.D3);
            mKeyCheckList.Add(Keys.D4);
            mKeyCheckList.Add(Keys.D5);
            mKeyCheckList.Add(Keys.D6);
            mKeyCheckList.Add(Keys.D7);
            mKeyCheckList.Add(Keys.D8);
            mKeyCheckList.Add(Keys.D9);
            // This entry is what lets Update's Escape-as-back check see edges.
            mKeyCheckList.Add(Keys.Escape);

            // The mouse acts as a pointer until InputStyle is switched to Game.
            mInputStyle = InputMode.Gui;
        }

        /// <summary>
        /// Runs when the pause button fires Clicked and sends Back to the current screen, as Escape
        /// and the gamepad's B do.
        /// </summary>
        private void mPauseButton_Clicked(object sender, EventArgs e)
        {
            CurrentScreen.Back();
        }

        /// <summary>
        /// Removes the top screen at once, unlike PushScreen, and records it as LastActiveScreen.
        /// Returns null when the stack is empty or popping is blocked.
        /// </summary>
        public BaseScreen PopCurrent()
        {
            if (mScreenStack.Count > 0 && !mBlockScreenPop)
            {
                mLastActiveScreen = CurrentScreen;
                BaseScreen scr = CurrentScreen;
                mScreenStack.RemoveAt(mScreenStack.Count - 1);
                return scr;
            }
            return null;
        }

        /// <summary>
        /// Deferred: the screen becomes current at the start of the next Update, so a push made
        /// while a screen updates does not change the stack under it.
        /// </summary>
        public void PushScreen(BaseScreen screen)
        {
            mScreensToPush.Add(screen);
        }

        /// <summary>
        /// Screens queued by PushScreen are not dropped here; they still land on the stack at the
        /// next Update.
        /// </summary>
        public void Clear()
        {
            mLastActiveScreen = CurrentScreen;
            mScreenStack.Clear();
        }

        public int ScreenCount()
        {
            return mScreenStack.Count;
        }

        /// <summary>
        /// Example: a 1280x720 screen with a 640x360 render size gives a ratio of (2, 2).
        /// </summary>
        public void SetNewScreenSize(int screenwidth, int screenheight, int renderwidth, int renderheight)
        {
            mScreenWidth = screenwidth;
            mScreenHeight = screenheight;
            mRenderWidth = renderwidth;
            mRenderHeight = renderheight;
            mTouchRatio = new Vector2((float)mScreenWidth / (float)mRenderWidth, (float)mScreenHeight / (float)mRenderHeight);
        }

        /// <summary>
        /// Example: duration 2 with the clock at 10 gives Start 10, FadeTime 1 and End 12.1. Update
        /// then fades to black until 11, goes black, and fades back until 12.1. Resetting the state
        /// to Transparent here raises no event.
        /// </summary>
        public void MakeTransition(float duration)
        {
            mCurrentTransitionState = TransitionState.Transparent;
            mTransitionBlend.Start = mMSec;
            mTransitionBlend.End = mTransitionBlend.Start + duration + 0.1f;
            mTransitionBlend.FadeTime = duration * 0.5f;
        }

        /// <summary>
        /// The order matters. Stack changes come first, and the snapshots move to the old slots
        /// before new polling, so every comparison below is against the previous frame.
        /// </summary>
        public void Update(float msec)
        {
            //apply pushing of new screen and disposing a screen
            foreach (BaseScreen screen in mScreensToPush)
                mScreenStack.Add(screen);
            mScreensToPush.Clear();
            // Each pending pop removes the top and records it; mPopCount must not exceed the stack
            // size, because RemoveAt on an empty list throws.
            while (mPopCount > 0)
            {
                mLastActiveScreen = CurrentScreen;
                mScreenStack.RemoveAt(mScreenStack.Count - 1);
                mPopCount--;
            }

            // Keep last frame's pad states before the polling further down replaces the current
            // ones.
            mOldState[0] = mGPState[0];
            mOldState[1] = mGPState[1];
            mOldState[2] = mGPState[2];
            mOldState[3] = mGPState[3];

            // The clock advances before the transition checks, so they test this frame's time.
            mMSec += msec;

            BaseScreen currentScreen = null;
            if (mScreenStack.Count > 0) currentScreen = mScreenStack[mScreenStack.Count - 1];

            mTransitionBlend.MSec = mMSec;
            
            //check transition states
            if( mMSec > mTransitionBlend.Start && mMSec <= mTransitionBlend.Start+mTransitionBlend.FadeTime && mCurrentTransitionState != TransitionState.FadeToBlack)
            {
                // Entered once the clock passes Start and while it is within FadeTime of Start.
                RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.FadeToBlack, mCurrentTransitionState));
                mCurrentTransitionState = TransitionState.FadeToBlack;
            }
            // BeforeBlack is checked before the step that sets it, so Black comes one Update after
            // BeforeBlack; in that later Update the Black check below can already move on to
            // FadeToTransparent.
            if( mCurrentTransitionState == TransitionState.BeforeBlack)
            {
                RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.Black, mCurrentTransitionState));
                mCurrentTransitionState = TransitionState.Black;
            }
            // With Start 10, FadeTime 1 and End 12.1, this step fires at any time in (11, 13.1]
            // after the fade to black.
            if( mMSec > mTransitionBlend.Start + mTransitionBlend.FadeTime && mMSec <= mTransitionBlend.End+mTransitionBlend.FadeTime && mCurrentTransitionState == TransitionState.FadeToBlack)
            {
                RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.BeforeBlack, mCurrentTransitionState));
                mCurrentTransitionState = TransitionState.BeforeBlack;
            }
            // The fade back starts only while the clock is still at or before End.
            if( mMSec > mTransitionBlend.Start + mTransitionBlend.FadeTime && mMSec <= mTransitionBlend.End && mCurrentTransitionState == TransitionState.Black)
            {
                RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.FadeToTransparent, mCurrentTransitionState));
                mCurrentTransitionState = TransitionState.FadeToTransparent;
            }
            // Past End, any non-transparent state ends. Start and End go to float.MaxValue so none
            // of the checks above match until MakeTransition sets them again.
            if( mMSec > mTransitionBlend.End && mCurrentTransitionState != TransitionState.Transparent)
            {
                RaiseTransitionStateChanged(new TransitionStateChangedEventArgs(TransitionState.Transparent, mCurrentTransitionState));
                mCurrentTransitionState = TransitionState.Transparent;
                mTransitionBlend.Start = float.MaxValue;
                mTransitionBlend.End = float.MaxValue;
            }

            // Previous-frame copies of the mouse and the tracked keys, taken before UpdatePointers
            // and the key loop poll new values.
            mLastMouseState = mMouseState;
            mKBState.CopyTo(mLastKBState, 0);

            mGPState[0] = GamePad.GetState(PlayerIndex.One);
            mGPState[1] = GamePad.GetState(PlayerIndex.Two);
            mGPState[2] = GamePad.GetState(PlayerIndex.Three);
            mGPState[3] = GamePad.GetState(PlayerIndex.Four);

            KeyboardState kbState = Keyboard.GetState(PlayerIndex.One);

            mForward = kbState.IsKeyDown(Keys.W) || kbState.IsKeyDown(Keys.Up);
            mBack = kbState.IsKeyDown(Keys.S) || kbState.IsKeyDown(Keys.Down);
            mLeft = kbState.IsKeyDown(Keys.A) || kbState.IsKeyDown(Keys.Left);
            mRight = kbState.IsKeyDown(Keys.D) || kbState.IsKeyDown(Keys.Right);
            mUp = kbState.IsKeyDown(Keys.Q) || kbState.IsKeyDown(Keys.PageUp);
            mDown = kbState.IsKeyDown(Keys.E) || kbState.IsKeyDown(Keys.PageDown);

            // A change in either direction raises KeyStateChange and then tells the current
            // screen, so both presses and releases are reported.
            foreach (Keys key in mKeyCheckList)
            {
                mKBState[(int)key] = kbState.IsKeyDown(key);
                if (mKBState[(int)key] != mLastKBState[(int)key])
                {
                    RaiseKeyStateChange(new KeyboardEventArgs(key, mKBState[(int)key]));
                    if (CurrentScreen != null) CurrentScreen.OnKeyChanged(key, mKBState[(int)key]);
                }
            }

            // Escape is the keyboard's back, as B is the gamepad's.
            if (currentScreen != null && mKBState[(int)Keys.Escape] && !mLastKBState[(int)Keys.Escape])
                currentScreen.Back();

            // Mouse and touch are handled after the keys and before the gamepad.
            UpdatePointers();

            // If several pads change in the same frame, the loop leaves the highest index chosen.
            if (mStartingControllerFound == false)
            {
                for (int i = 0; i < 4; ++i)
                {
                    if (mGPState[i] != mOldState[i] && 
                        (mGPState[i].Buttons.A != mOldState[i].Buttons.A ||
                        mGPState[i].Buttons.B != mOldState[i].Buttons.B ||
                        mGPState[i].Buttons.X != mOldState[i].Buttons.X ||
                        mGPState[i].Buttons.Y != mOldState[i].Buttons.Y ||
                        mGPState[i].Buttons.Start != mOldState[i].Buttons.Start ||
                        mGPState[i].Buttons.Back != mOldState[i].Buttons.Back))
                    {
                        mStartingIndex = i;
                        mStartingControllerFound = true;
                    }

                }
            }

            // A trigger counts as pressed once it rises above 0.3 from below it; an old value of
            // exactly 0.3 does not count.
            float threshold = 0.3f;

            if (mStartingControllerFound)
            {
                // The pad's Back only raises BackClicked; the screen's Back comes from B further
                // down.
                if (mGPState[mStartingIndex].Buttons.Back == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.Back == ButtonState.Released)
                {
                    RaiseBackClicked(null);
                }

                //emit the gamepad buttons as mouse button clicks
                if (mGPState[mStartingIndex].Buttons.X == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.X == ButtonState.Released)
                {
                    // Each button is reported on its press edge only, with a zero position because
                    // a pad has no pointer. RaiseMouseButtonClicked also calls the current
                    // screen's OnMouseButtonClicked.
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.X, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.Y == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.Y == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.Y, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.A == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.A == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.A, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.B == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.B == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.B, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.LeftStick == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.LeftStick == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.LeftStick, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.RightStick == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.RightStick == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.RightStick, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.Start == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.Start == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.Start, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.RightShoulder == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.RightShoulder == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.RightShoulder, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Buttons.LeftShoulder == ButtonState.Pressed &&
                        mOldState[mStartingIndex].Buttons.LeftShoulder == ButtonState.Released)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.LeftShoulder, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Triggers.Left > threshold &&
                        mOldState[mStartingIndex].Triggers.Left < threshold)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.LeftTrigger, Vector3.Zero));
                }
                if (mGPState[mStartingIndex].Triggers.Right > threshold &&
                        mOldState[mStartingIndex].Triggers.Right < threshold)
                {
                    RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.RightTrigger, Vector3.Zero));
                }
            }

            // The screen updates after the click events above and before the navigation calls
            // below. It uses the screen taken at the top of Update, even if a handler has popped
            // since.
            if (currentScreen != null)
            {
                currentScreen.Update(msec);

                if (mStartingControllerFound)
                {
                    // The D-pad passes true and the stick passes false to the Go calls, so a
                    // screen can tell them apart.
                    if (mGPState[mStartingIndex].DPad.Up == ButtonState.Pressed && mOldState[mStartingIndex].DPad.Up == ButtonState.Released) currentScreen.GoUp(true);
                    if (mGPState[mStartingIndex].DPad.Down == ButtonState.Pressed && mOldState[mStartingIndex].DPad.Down == ButtonState.Released) currentScreen.GoDown(true);
                    if (mGPState[mStartingIndex].DPad.Left == ButtonState.Pressed && mOldState[mStartingIndex].DPad.Left == ButtonState.Released) currentScreen.GoLeft(true);
                    if (mGPState[mStartingIndex].DPad.Right == ButtonState.Pressed && mOldState[mStartingIndex].DPad.Right == ButtonState.Released) currentScreen.GoRight(true);

                    // The left stick navigates when it crosses 0.5 in a direction from below that
                    // value, so a held stick moves only once until it comes back.
                    if (mGPState[mStartingIndex].ThumbSticks.Left.Y > 0.5f && mOldState[mStartingIndex].ThumbSticks.Left.Y < 0.5f) currentScreen.GoUp(false);
                    if (mGPState[mStartingIndex].ThumbSticks.Left.Y < -0.5f && mOldState[mStartingIndex].ThumbSticks.Left.Y > -0.5f) currentScreen.GoDown(false);
                    if (mGPState[mStartingIndex].ThumbSticks.Left.X > 0.5f && mOldState[mStartingIndex].ThumbSticks.Left.X < 0.5f) currentScreen.GoRight(false);
                    if (mGPState[mStartingIndex].ThumbSticks.Left.X < -0.5f && mOldState[mStartingIndex].ThumbSticks.Left.X > -0.5f) currentScreen.GoLeft(false);

                    // A is reported as a click above and also sent here as Select; B likewise
                    // becomes a click and a Back.
                    if (mGPState[mStartingIndex].Buttons.A == ButtonState.Pressed && mOldState[mStartingIndex].Buttons.A == ButtonState.Released)
                        currentScreen.Select();
                    if (mGPState[mStartingIndex].Buttons.B == ButtonState.Pressed && mOldState[mStartingIndex].Buttons.B == ButtonState.Released)
                        currentScreen.Back();
                }
            }

            mOldKBState = kbState;
        }

        /// <summary>
        /// A pixel position in 0..1 view space with y up, as the screen objects use.
        /// </summary>
        private Vector3 NormalizePointer(float x, float y)
        {
            // Example: on a 1280x720 screen, a pixel at (640, 180) becomes (0.5, 0.75); y is
            // flipped because pixel rows grow downward.
            return new Vector3(x / mTouchRatio.X / mRenderWidth, 1f - y / mTouchRatio.Y / mRenderHeight, 0f);
        }

        /// <summary>
        /// Polls the mouse and the touch panel. In game mode without touch the mouse looks (read
        /// against the centre, where it is put back every frame) and its buttons are the triggers:
        /// left removes, right places. Otherwise the left button, like each touch, is an
        /// InputLocation offered to the pause button and the current screen.
        /// </summary>
        private void UpdatePointers()
        {
            mMouseState = Mouse.GetState();
            mMousePosNormalized = NormalizePointer(mMouseState.X, mMouseState.Y);
            mMouseMoveNormalized = Vector3.Zero;

            // Mouse-look needs game mode, no touch panel and an active window, so the cursor is
            // not pinned while the game is in the background.
            bool mouseLook = mInputStyle == InputMode.Game && !IsTouchSupported && Game1.Instance.IsActive;
            // Example on 1280x720: a pointer found at (704, 360) gives a move of (0.05, 0). Here y
            // is not flipped, so positive y means the pointer moved down.
            if (mouseLook)
            {
                // The first frame only centres the pointer, so entering game mode does not jump.
                if (mMouseLookActive)
                    mMouseMoveNormalized = new Vector3((mMouseState.X - mScreenWidth / 2) / (float)mScreenWidth,
                        (mMouseState.Y - mScreenHeight / 2) / (float)mScreenHeight, 0f);
                Mouse.SetPosition(mScreenWidth / 2, mScreenHeight / 2);
            }
            // Remembered so that next frame knows whether the pointer was centred last time.
            mMouseLookActive = mouseLook;

            bool leftDown = mMouseState.LeftButton == ButtonState.Pressed;
            bool rightDown = mMouseState.RightButton == ButtonState.Pressed;
            bool leftWas = mLastMouseState.LeftButton == ButtonState.Pressed;
            bool rightWas = mLastMouseState.RightButton == ButtonState.Pressed;
            // Button changes are raised in both modes, as LeftTrigger and RightTrigger.
            if (leftDown != leftWas) RaiseMouseButtonChanged(new MouseChangedEventArgs(Buttons.LeftTrigger, leftDown));
            if (rightDown != rightWas) RaiseMouseButtonChanged(new MouseChangedEventArgs(Buttons.RightTrigger, rightDown));
            if (mouseLook)
            {
                // In mouse-look the buttons raise click events at the pointer position instead of
                // creating an InputLocation.
                if (leftDown && !leftWas) RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.LeftTrigger, mMousePosNormalized));
                if (rightDown && !rightWas) RaiseMouseButtonClicked(new MouseClickedEventArgs(Buttons.RightTrigger, mMousePosNormalized));
            }
            else
            {
                // With isMouse true, UpdatePointer builds a MouseInputLocation and returns that
                // object or null, so the cast holds.
                mMouseLeftInputLocation = (MouseInputLocation)UpdatePointer(mMouseLeftInputLocation, leftDown, mMousePosNormalized, true);
            }
            // Reports the wheel change since last frame, which may be positive or negative.
            if (mMouseState.ScrollWheelValue != mLastMouseState.ScrollWheelValue)
                RaiseMouseWheelChanged(new EventArgs<int>(mMouseState.ScrollWheelValue - mLastMouseState.ScrollWheelValue));

            if (IsTouchSupported)
            {
                foreach (TouchLocation touch in TouchPanel.GetState())
                {
                    InputLocation loc;
                    // A touch id not seen before leaves loc null, so UpdatePointer treats it as a
                    // new press.
                    mTouchLocations.TryGetValue(touch.Id, out loc);
                    // Any state other than Released counts as down, so both Pressed and Moved
                    // touches keep their location alive.
                    loc = UpdatePointer(loc, touch.State != TouchLocationState.Released, NormalizePointer(touch.Position.X, touch.Position.Y), false);
                    // A released touch returns null and its id is dropped.
                    if (loc == null) mTouchLocations.Remove(touch.Id);
                    else mTouchLocations[touch.Id] = loc;
                }
            }
        }

        /// <summary>
        /// One pointer's step: a press makes its InputLocation and offers it to the pause button
        /// (on the screens that show it) and then to the current screen; while down it moves or,
        /// kept still past the hold time, holds; a release ends it. Returns the live location or
        /// null.
        /// </summary>
        private InputLocation UpdatePointer(InputLocation loc, bool down, Vector3 pos, bool isMouse)
        {
            if (down && loc == null)
            {
                // A press with no live location starts one, stamped with the clock. It is added to
                // mInputLocations so that InGUI sees it.
                loc = isMouse ? new MouseInputLocation(pos, mMSec) : new InputLocation(pos, mMSec);
                mInputLocations.Add(loc);
                loc.InputState = InputState.Pressed;
                BaseScreen screen = CurrentScreen;
                // Blocked or screenless presses are still tracked, so their release is handled
                // later.
                if (screen == null || mBlockScreenInput) return loc;
                // The screen gets the press unless the pause button is shown on this screen and
                // its OnPressed takes it. The button's OnPressed is not called at all when the
                // button is not shown.
                if (!(!IsHWBackSupported && mStdControlScreens.Contains(screen) && mPauseBackButton.OnPressed(loc)))
                    screen.OnPressed(loc);
            }
            else if (down)
            {
                // Any change of position is a move; Holding needs the pointer to stay where it was
                // last frame.
                if (pos != loc.Location)
                {
                    loc.Location = pos;
                    loc.InputState = InputState.Moved;
                }
                else if (mMSec - loc.StartTime > mHoldTimeThreshold && (pos - loc.StartLocation).Length() < mMoveTreshhold)
                {
                    // Example: pressed at time 3.0 at (0.5, 0.5), then moved to (0.52, 0.5) and
                    // left there. By time 3.6 it has waited 0.6, over the 0.5 limit, and is 0.02
                    // from its start, under 0.05, so it holds. A location that moves every frame
                    // stays Moved.
                    loc.InputState = InputState.Holding;
                }
            }
            else if (loc != null)
            {
                // The final position and the Released state are written to the object itself, so
                // anyone still holding it sees the release; the caller gets null and forgets it.
                loc.Location = pos;
                loc.InputState = InputState.Released;
                mInputLocations.Remove(loc);
                loc = null;
            }
            return loc;
        }

        public void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // The device's depth-stencil state is restored at the end.
            DepthStencilState oldstate = g.DepthStencilState;
            g.DepthStencilState = mDSS;

            BaseScreen currentScreen = null;
            if (mScreenStack.Count > 0)
                currentScreen = mScreenStack[mScreenStack.Count - 1];

            if (currentScreen == null)
            {
                g.DepthStencilState = oldstate;
            }
            else
            {
                // The 0..1 view with y up that normalized positions use.
                ate.Projection = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, -1.0f, 2.0f);
                ate.View = Matrix.Identity;
                ate.World = Matrix.Identity;
                ate.FogEnabled = false;

                currentScreen.Draw(g, ate);

                if(mOverlayText.Text != null ) mOverlayText.Draw(g, ate);
                // The pause symbol appears only where the pause button can be pressed.
                if(!IsHWBackSupported && mStdControlScreens.Contains(currentScreen) ) mPauseSymbol.Draw(g, ate);
            }

            if (mCurrentTransitionState == TransitionState.FadeToTransparent) ate.FogEnabled = false;
            // The fade is drawn over the screen and overlays whenever a transition is running,
            // even when no screen is stacked.
            if (mCurrentTransitionState != TransitionState.Transparent)
            {
                ate.Projection = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, -1.0f, 2.0f);
                ate.View = Matrix.Identity;
                ate.World = Matrix.Identity;
                ate.FogEnabled = false;
                mTransitionBlend.Draw(g, ate);
            }

            // The connection icon shows only when more than one screen is stacked, picked by
            // Connected.
            if (mScreenStack.Count > 1)
            {
                if (mConnected) mConnectedIcon.Draw(g, ate);
                else mDisconnectedIcon.Draw(g, ate);
            }

            g.DepthStencilState = oldstate;
        }
    }
}
