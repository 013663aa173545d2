/*
 * Shows a menu with three save-slot buttons plus OK and Cancel, and reports the player's choice
 * through mConfirmDelegate: true and the slot index from OK, false and -1 from Cancel or Back.
 * Slot labels come either from a server request, answered later in GetServerSlotsCallBack, or from
 * the world menu's cached worlds. Clicking a slot calls SelectSlot, which highlights it and arms
 * OK, and each frame Update re-arms OK and Cancel depending on whether a slot is selected. Gamepad
 * navigation links the five buttons into a vertical loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaRio;
using ScreenSystem;
using Discovery;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO.IsolatedStorage;

using CloudService;

namespace Discovery.Screens
{
  public class SlotSelectorMenu : BaseScreen
  {
    private Object2D mBackground;

    private float mRatio;

    private TextButton2D mSlotButton1;
    private TextButton2D mSlotButton2;
    private TextButton2D mSlotButton3;

    private float mButtonSize = 0.04f;
    private float mTextSize = 1.25f;

    private float mInactiveAlpha = 0.5f;

    /// <summary>
    /// Null when no slot is chosen; OK has no effect then.
    /// </summary>
    private TextButton2D mSlotButtonSelected;
    private TextButton2D mOk;
    private TextButton2D mCancel;

    private List<TextButton2D> mSlotButtonList;

    /// <summary>
    /// Set by the caller to receive the result; while it is null, OK and Cancel do nothing and Back
    /// falls through to the base screen.
    /// </summary>
    public ConfirmDelegate mConfirmDelegate = null;

    Color reqColor = new Color(0, 1, 0);
    Color ansColor = new Color(0.3f, 0.3f, 1.0f);
    Color abortColor = new Color(1, 0, 0);

    public SlotSelectorMenu()
    {

      // Must run before mTextSize is scaled, since it sets mSafeRatioY.
      RecalcTileSafeFactors(Game1.Instance.TitleSafeArea,
        Game1.Instance.ScreenWidth,
        Game1.Instance.ScreenHeight);

      mTextSize *= mSafeRatioY;

      mSlotButtonList = new List<TextButton2D>();

      mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;

      mScreenObjects = new List<ScreenObject2D>();
      mBackground = new Object2D(0.5f, 0.5f, 0.0f, Game1.Instance.GUITexture);

      mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
      mBackground.DiffuseColor = Color.BurlyWood;
      mBackground.TilesX = 2;
      mBackground.TilesY = 2;
      mBackground.ActiveTileX = 1;
      mBackground.ActiveTileY = 0;
      mBackground.InitBillBoard();

      this.mScreenObjects.Clear();

      // Positions are screen fractions: slots at y 0.75, 0.65 and 0.55, then a larger 0.175 gap
      // puts OK at 0.375 and Cancel at 0.275, both at x 0.725.
      Vector3 curPos = new Vector3(0.5f, 0.75f, 0.0f);

      float currentHeight = 0.05f;
      float currentWidth = 0.85f * mBackground.Width;

      mSlotButton1 = new TextButton2D(currentWidth, currentHeight, 0.0f);
      mSlotButton1.Size = mTextSize;
      mSlotButton1.ActiveTileX = 0;
      mSlotButton1.ActiveTileY = 4;
      mSlotButton1.Position = curPos; ;
      mSlotButton1.InitBillBoard();
      mScreenObjects.Add(mSlotButton1);
      mSlotButtonList.Add(mSlotButton1);
      mSlotButton1.Clicked += new EventHandler(mSlotButton_Clicked);
      curPos.Y -= 0.1f;

      mSlotButton2 = new TextButton2D(currentWidth, currentHeight, 0.0f);
      mSlotButton2.Size = mTextSize;
      mSlotButton2.ActiveTileX = 0;
      mSlotButton2.ActiveTileY = 4;
      mSlotButton2.Position = curPos;
      mSlotButton2.InitBillBoard();
      mScreenObjects.Add(mSlotButton2);
      mSlotButtonList.Add(mSlotButton2);
      mSlotButton2.Clicked += new EventHandler(mSlotButton_Clicked);
      curPos.Y -= 0.1f;

      mSlotButton3 = new TextButton2D(currentWidth, currentHeight, 0.0f);
      mSlotButton3.Size = mTextSize;
      mSlotButton3.ActiveTileX = 0;
      mSlotButton3.ActiveTileY = 4;
      mSlotButton3.Position = curPos;
      mSlotButton3.InitBillBoard();
      mScreenObjects.Add(mSlotButton3);
      mSlotButtonList.Add(mSlotButton3);
      mSlotButton3.Clicked += new EventHandler(mSlotButton_Clicked);
      curPos.Y -= 0.175f;

      curPos.X = 0.725f;
      float widthFactor = 0.4f;
      float okCancelWidth = widthFactor * mBackground.Width;
      mOk = new TextButton2D(okCancelWidth, currentHeight, 0.0f);
      mOk.Text = "OK";
      mOk.Size = mTextSize;
      mOk.ActiveTileX = 0;
      mOk.ActiveTileY = 4;
      mOk.Position = curPos;
      mOk.InitBillBoard();
      mScreenObjects.Add(mOk);
      curPos.Y -= 0.1f;

      mCancel = new TextButton2D(okCancelWidth, currentHeight, 0.0f);
      mCancel.Text = "Cancel";
      mCancel.Size = mTextSize;
      mCancel.ActiveTileX = 0;
      mCancel.ActiveTileY = 4;
      mCancel.Position = curPos;
      mCancel.InitBillBoard();
      mCancel.Clicked += new EventHandler(mCancel_Clicked);
      mScreenObjects.Add(mCancel);
      curPos.Y -= 0.1f;

      // Needs mOk to exist already, since SelectSlot changes its alpha and handler; starts with
      // nothing selected and OK dimmed.
      SelectSlot(null);

      ConnectButtons();

      this.RepositionScreenObjectsSafe(true);
    }

    internal override void RepositionScreenObjectsSafe(bool resize)
    {
      base.RepositionScreenObjectsSafe(resize);
      this.RepositionScreenObjectSafe(mBackground, true);
    }

    /// <summary>
    /// Links Top and Bottom so moving down goes slot 1, slot 2, slot 3, OK, Cancel and wraps back
    /// to slot 1.
    /// </summary>
    private void ConnectButtons()
    {
      mSlotButton1.Bottom = this.mSlotButton2;
      mSlotButton2.Top = this.mSlotButton1;
      mSlotButton2.Bottom = this.mSlotButton3;
      mSlotButton3.Top = this.mSlotButton2;
      mSlotButton3.Bottom = this.mOk;
      mOk.Top = this.mSlotButton3;
      mOk.Bottom = this.mCancel;
      mCancel.Top = this.mOk;
      mCancel.Bottom = this.mSlotButton1;
      mSlotButton1.Top = this.mCancel;

      // The first slot gets focus only when a gamepad is supported.
      if (InputSimplifier.Instance.IsGamePadSupported == true)
      {
        this.mSelectedObject = mSlotButton1;
      }


    }

    /// <summary>
    /// Finds the selected button's position in mSlotButtonList and reports it as the slot index, 0
    /// to 2; if nothing matches, no call is made.
    /// </summary>
    private void mOk_Clicked(Object sender, EventArgs e)
    {

      int i = 0;
      foreach (var x in mSlotButtonList)
      {
        if (x == this.mSlotButtonSelected)
        {
          if (mConfirmDelegate != null)
          {
            mConfirmDelegate(true, i);

          }

          break;
        }

        i++;
      }
    }

    private void mCancel_Clicked(Object sender, EventArgs e)
    {
      if (mConfirmDelegate != null)
      {
        mConfirmDelegate(false, -1);
      }
    }

    private void mSlotButton_Clicked(Object sender, EventArgs e)
    {

      // Only slot buttons subscribe to this handler, so the cast holds.
      TextButton2D button = (TextButton2D)sender;

      SelectSlot(button);
    }


    /// <summary>
    /// Dims every slot and OK, then brightens the chosen slot; OK is armed only when the chosen
    /// index is below the number of terrain portals, so with 2 portals, picking slot 3 (index 2)
    /// leaves OK dimmed. Passing null leaves everything dimmed.
    /// </summary>
    private void SelectSlot(TextButton2D slotButtonToSelect)
    {
      this.mSlotButtonSelected = slotButtonToSelect;

      int i = 0;
      // Removing before any add keeps at most one subscription, so one click can't call
      // mOk_Clicked twice.
      this.mOk.Clicked -= new EventHandler(mOk_Clicked);
      this.mOk.Alpha = mInactiveAlpha;
      foreach (var x in mSlotButtonList)
      {
        x.Alpha = mInactiveAlpha;
        if (x == this.mSlotButtonSelected)
        {
          x.Alpha = 1.0f;

          if (i < Game1.Instance.Terrain.Portals.Count)
          {
            this.mOk.Clicked += new EventHandler(mOk_Clicked);
            this.mOk.Alpha = 1.0f;
          }

        }
        i++;
      }
    }

    /// <summary>
    /// Clears every slot label and the selection.
    /// </summary>
    internal void Reset()
    {

      int i = 0;
      foreach (var x in mSlotButtonList)
      {
        x.Text = "";
        i++;
      }

      SelectSlot(null);
    }

    /// <summary>
    /// The answer has a line for each slot: the name of the world there, empty where it is free.
    /// </summary>
    private void GetServerSlotsCallBack(IAsyncResult result)
    {
      // Line i of the answer labels button i, so an answer of "A\n\nC" labels the slots A, empty
      // and C. With fewer than three lines the indexing throws, the labels already set stay, and
      // the message is logged in red.
      try
      {
        String[] names = Game1.Instance.mConnectionManager.ReadTextAnswer(result).Split('\n');
        for (int i = 0; i < mSlotButtonList.Count; i++)
        {
          mSlotButtonList[i].Text = names[i];
        }
      }
      catch (Exception e)
      {
        Game1.Instance.DebugLog.Log(e.Message, abortColor);
      }
      // Runs on success and failure alike, clearing the connecting notice set by GetServerSlots.
      InputSimplifier.Instance.OverlayText.Text = null;
    }

    public void GetServerSlots(int account)
    {
      InputSimplifier.Instance.OverlayText.Text = "...Connecting Server...";
      // Returns at once; the labels arrive later through GetServerSlotsCallBack.
      Game1.Instance.mConnectionManager.SendRequest("slots?account=" + account, GetServerSlotsCallBack);
    }

    /// <summary>
    /// Copies world names from the world menu's cache, leaving a label empty where that slot has no
    /// world; the cache must hold at least three entries.
    /// </summary>
    internal void GetLocalSlots()
    {

      var worlds = Game1.Instance.WorldMenu.mCachedWorlds;

      for (int i = 0; i < mSlotButtonList.Count; i++)
      {
        if (worlds[i] == null)
        {
          this.mSlotButtonList[i].Text = "";
        }
        else
        {
          var t = worlds[i];
          this.mSlotButtonList[i].Text = t.mWorldName;
        }
      }

    }

    /// <summary>
    /// With a delegate set, Back reports a cancel to the caller instead of running the base
    /// behaviour.
    /// </summary>
    internal override void Back()
    {

      if (mConfirmDelegate != null)
      {
        mConfirmDelegate(false, -1);
        return;
      }

      base.Back();
    }

    /// <summary>
    /// Each frame OK is dimmed and unsubscribed, then re-armed whenever any slot is selected, and
    /// Cancel is always re-armed; removing before adding keeps one subscription each. The outcome
    /// depends only on whether a slot is selected, so it replaces on the next frame the state
    /// SelectSlot set from the portal count.
    /// </summary>
    public override void Update(float msec)
    {
      float alpha = mInactiveAlpha;

      this.mOk.Alpha = alpha;
      this.mOk.Clicked -= new EventHandler(mOk_Clicked);

      this.mCancel.Alpha = alpha;
      this.mCancel.Clicked -= new EventHandler(mCancel_Clicked);

      if (mSlotButtonSelected != null)
      {
        this.mOk.Alpha = 1.0f;

        this.mOk.Clicked += new EventHandler(mOk_Clicked);
      }

      mCancel.Alpha = 1.0f;
      this.mCancel.Clicked += new EventHandler(mCancel_Clicked);
    }

    public override void Draw(GraphicsDevice g, BasicEffect ate)
    {
      // Background first, then the title and buttons, so they draw over it.
      mBackground.Alpha = 1.0f;
      mBackground.Draw(g, ate);

      // Title above the buttons, at twice the button text size scaled to the large font.
      Game1.DrawStringInternal(
        "Select A Slot",
        new Vector3(0, 0.75f * mSafeRatioY, 0),
         1,
        mTextSize * 2.0f * Game1.Instance.MainToLargeFontRatio,
        Game1.Instance.LargeFont);

      foreach (MenuButton2D x in this.mScreenObjects)
      {
        x.Draw(g, ate);
      }

      ShowSelected(g, ate);
    }

    /// <summary>
    /// Receives the choice: true with the slot index from OK, false with -1 from Cancel or Back.
    /// </summary>
    public delegate void ConfirmDelegate(bool returnValue, int index);

  }
}
