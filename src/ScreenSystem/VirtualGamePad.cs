/*
 * Drives an on-screen joystick whose value, VirtualJoyPad, keeps the horizontal axis in X and the
 * vertical axis in Z. A touch that lands inside the pad is claimed by OnPressed and held until it
 * is released; while it is held, Update turns its offset from the pad's Position into the value.
 * Without a held touch, thumb ID 1 or 2 copies the gamepad's left or right stick, and thumb ID 0
 * eases back to zero. A small stick sprite is moved to show the value and is drawn only on touch
 * devices.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using SollaRio;


namespace ScreenSystem
{
  public class VirtualGamePad : ScreenObject2D
  {

    private Vector3 mVirtualJoyPad;
    public Vector3 VirtualJoyPad { get { return mVirtualJoyPad; } }

    Object2D mStick;

    /// <summary>
    /// 0 means touch only; 1 and 2 pick the gamepad's left or right stick when no touch is held.
    /// </summary>
    int mThumbID;

    public VirtualGamePad(int thumbid, float width, float height, float ratio, float depth, Texture2D texture) : base(width, height, depth, texture)
    {
      mThumbID = thumbid;

      // The stick sprite is 0.05 high, and its width is divided by the screen ratio.
      mStick = new Object2D(0.05f / ratio, 0.05f, 0.0f, texture);

      mStick.TilesX = 8;
      mStick.TilesY = 8;
      mStick.ActiveTileX = 3;
      mStick.ActiveTileY = 0;
      mStick.Alpha = 1.0f;
      mStick.Position = new Vector3(0, 0, 0);
      mStick.InitBillBoard();
    }
    public override void Dispose()
    {

    }

    /// <summary>
    /// Claims a touch only when touch is supported, the touch lands inside the pad and no other
    /// touch is held; returns true only when it claims one.
    /// </summary>
    public override bool OnPressed(InputLocation inputloc)
    {
      if (InputSimplifier.Instance.IsTouchSupported == false)
      {
        return false;
      }

      bool containsPoint = ContainsPoint(inputloc.Location);

      if (containsPoint && mAssignedInputLocation == null)
      {
        mAssignedInputLocation = inputloc;
        mAssignedInputLocation.InputLocationStateChanged +=
          new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
        return true;
      }

      return false;
    }

    public void Update(float msec)
    {

      // With neither touch nor a connected pad, the value and the stick keep their last state.
      if (InputSimplifier.Instance.IsTouchSupported == false &&
          InputSimplifier.Instance.IsGamePadConnected == false)
      {
        return;
      }

      if (mAssignedInputLocation != null)
      {

        // The offset is scaled by the pad's size and clamped to -1..1: with Width 0.2, a touch 0.3
        // to the right gives 1.5, clamped to 1.
        Vector3 joyPad = mAssignedInputLocation.Location - Position;
        joyPad.X /= Width;
        joyPad.Y /= Height;

        mVirtualJoyPad.X = (float)Math.Max(-1, Math.Min((double)joyPad.X, 1));
        mVirtualJoyPad.Z = (float)Math.Max(-1, Math.Min((double)joyPad.Y, 1));
      }
      else
      {
        if (mThumbID > 0)
        {
          Vector2 thumbStickPosition = Vector2.Zero;
          var padState = GamePad.GetState(InputSimplifier.Instance.ActiveControllerIndex);
          if (mThumbID == 1)
          {
            var joyStickPosition = padState.ThumbSticks;
            thumbStickPosition = joyStickPosition.Left;
          }
          if (mThumbID == 2)
          {
            thumbStickPosition = padState.ThumbSticks.Right;
          }

          mVirtualJoyPad = new Vector3(thumbStickPosition.X, 0.0f, thumbStickPosition.Y);
        }
        else
        {
          // Decays toward zero by fraction 10 times msec while the squared length exceeds 0.05,
          // then snaps to zero: length 0.3 (squared 0.09) keeps decaying, and length 0.2 (squared
          // 0.04) snaps.
          float MoveTDifSqLim = 0.05f;
          Vector3 targetVJP = Vector3.Zero;
          if (mVirtualJoyPad.LengthSquared() > MoveTDifSqLim)
          {
            Vector3.Lerp(ref mVirtualJoyPad, ref targetVJP, 10.0f * msec, out mVirtualJoyPad);
          }
          else
          {
            mVirtualJoyPad = Vector3.Zero;
          }
        }
      }

      // The stick sits at Position plus the value scaled by the pad's size, so a value of 1
      // reaches one Width or Height away from Position.
      mStick.Position = new Vector3(mVirtualJoyPad.X * Width, mVirtualJoyPad.Z * Height, 0) + Position;

    }

    public override void Draw(GraphicsDevice g, BasicEffect eff)
    {
      if (InputSimplifier.Instance.IsTouchSupported == false)
      {
        return;
      }

      base.Draw(g, eff);
      mStick.Draw(g, eff);
    }

    /// <summary>
    /// On release, unsubscribes and frees the pad for the next touch.
    /// </summary>
    protected void mAssignedInputLocation_InputLocationStateChanged(object sender, InputLocationStateChangedEventArgs e)
    {
      if (e.NewState == InputState.Released)
      {
        mAssignedInputLocation.InputLocationStateChanged -=
          new EventHandler<InputLocationStateChangedEventArgs>(mAssignedInputLocation_InputLocationStateChanged);
        mAssignedInputLocation = null;
      }
    }
  }
}
