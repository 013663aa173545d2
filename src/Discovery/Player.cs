/*
 * First-person player controller. Each Update turns mouse, keyboard, gamepad and on-screen
 * joystick input into view rotation and a movement vector and moves through SimpleMove. It then
 * handles jumping, splash and footstep sounds, head bob, the world edge and falling below zero.
 * ProcessPlayerInput runs inside Update after the fly-mode buttons have been written into the
 * shared input object, and it leaves the speed-scaled move in mProcessedInputVector. Construction
 * calls Reset, which reads options, terrain and input from Game1.Instance, so the game instance
 * must exist first.
 */
using System;
using System.Linq;

using SollaRio;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Discovery
{
    public class Player
        : CharacterController
    {
        #region fields

        // flowing
        public float mSpeed;
        /// <summary>
        /// After each ProcessPlayerInput, mInputVector and mProcessedInputVector hold the same
        /// speed-scaled move, while mMoveInputVector keeps the unscaled one.
        /// </summary>
        public Vector3 mInputVector;
        public Vector3 mProcessedInputVector;
        public Vector3 mMoveInputVector;
        public float mTorsoHeight;
        public float mEyeToTorso;
        /// <summary>
        /// Eye height above the torso including head bob; mEyeToTorso is its rest value.
        /// </summary>
        public float mEyeToTorsoReal;
        public float mHeadBobAmount;
        public bool mInvertedY;

        // private
        bool mHeadBobActive;
        float mHeadBobAngle;
        /// <summary>
        /// Sign of the head-bob sine from the previous frame; a change to +1 triggers a footstep.
        /// </summary>
        int mLastHeadBobSign;
        /// <summary>
        /// Stereo side of the next footstep, flipping between -1 and 1.
        /// </summary>
        float mLeftRightStep;
        float mLastJumpTime;
        bool mPrevioslyInWater;
        float mLastWaterTime;
        /// <summary>
        /// Accumulated time used to space out jump and splash sounds.
        /// </summary>
        float mMSec;
        #endregion

        #region properties

        // in PlayerData
        // mPosition
        // mRotation
        // mVelocity
        #endregion

        #region constructor/destructor
        /// <summary>
        /// constructor
        /// </summary>
        public Player()
        {
            mHeadBobActive = true;
            mHeadBobAngle = 0;

            mTorsoHeight = 0.5f;
            mEyeToTorso = 0.6f;
            mHeadBobAmount = 0.1f;
            mEyeToTorsoReal = mEyeToTorso;

            mInvertedY = false;

            Reset();
        }
        #endregion

        #region methods

        /// <summary>
        /// resets the position 
        /// </summary>
        public void Reset()
        {
            mMSec = 0;
            mLastJumpTime = 0;
            mLastHeadBobSign = 0;
            mLeftRightStep = -1;

            mInputVector = Vector3.Zero;
            mMoveInputVector = Vector3.Zero;
            mProcessedInputVector = Vector3.Zero;

            mVelocity = new Vector3(0, 0, 0);
            mRotation = Vector3.Zero;

            // Fixed spawn column; when the ground pick below hits, X and Z are floored and the
            // height is replaced.
            mPosition = new Vector3(5, 5, 10);

            mStepOffset = 0.55f;

            mInvertedY = Game1.Instance.OptionsMenu.YInverted > 0;

            // Check terrain height and position camera on the ground
            SetPlayerToGround();

            // A zero step runs the full update once so derived state matches the new position;
            // touch rotation and head-bob advance add nothing because both scale by the step.
            Update(0);
        }

        public void SetPlayerToGround()
        {
            // set the position to the over highest possible block
            Vector3 playerPos = mPosition;
            // The pick starts at the top of the map directly above the current X/Z and casts down
            // over the full map height.
            playerPos.Y = Terrain.MapHeight;

            // do a pick down
            Vector3 direction = Vector3.Down * Terrain.MapHeight;
            Ray pick = default(Ray);
            
            pick = new Ray(playerPos, direction);
            // The pick overwrites the ray through the out argument, and its Position plus
            // Direction is then used as the hit point.
            bool hit = Game1.Instance.Terrain.Pick(pick, out pick, true, false);
            if (hit)
            {
                Vector3 norm = pick.Direction;
                norm.Normalize();

                // The point is lifted 0.0003 against the ray direction, then floored with one
                // added to Y. For example, a hit at Y 12.0 becomes 12.0003, floors to 12 and gives
                // Y 13.
                Vector3 newPlayerPos = pick.Position + pick.Direction +
                    (norm * -0.0003f);

                Vector3 intNewPlayerPos =
                    new Vector3((int)Math.Floor(newPlayerPos.X),
                        (int)Math.Floor(newPlayerPos.Y) + 1, (int)Math.Floor(newPlayerPos.Z));

                mPosition = intNewPlayerPos;
            }

            // Velocity is cleared even when nothing was hit; in that case the position stays
            // unchanged.
            mVelocity = Vector3.Zero;
        }

        /// <summary>
        /// Update
        /// </summary>
        public void Update(float msec)
        {
            mMSec += msec;
            Vector3 OldPosition = mPosition;

            Terrain myTerrain = Game1.Instance.Terrain;

            var input = Game1.Instance.InputPlayer0;
            // True only on the frame A goes from released to pressed, so holding the button does
            // not repeat jumps.
            bool jumpPressed = input.mGPState[(int)input.ActiveControllerIndex].Buttons.A == ButtonState.Pressed
                && input.mOldState[(int)input.ActiveControllerIndex].Buttons.A == ButtonState.Released;

            mSpeed = 5;
            mEnableGravity = true;

            // all the special constants for fly mode
            if( Game1.Instance.FlyMode)
            {
                mSpeed = 10;
                mEnableGravity = false;
            }

 
            // accumulate the direction constants scale to make mouse look faster
            float yInvert = 1.0f;
            if (mInvertedY)
            {
                yInvert = -1.0f;
            }
            float mouseMoveSpeedFactor = 2.0f;
            // Mouse deltas are not scaled by the step, while the touch look below is.
            mRotation.X -= input.MouseMoveNormalized.X * mouseMoveSpeedFactor;
            mRotation.Y -= input.MouseMoveNormalized.Y * mouseMoveSpeedFactor * yInvert;

            float touchPowerFactor = 1.4f;

            // The touch deflection is raised to the power 1.4 with its sign kept, so small
            // movements near the center turn slowly; for example, 0.5 gives about 0.38.
            double rotX = Math.Pow(Math.Abs(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.X), touchPowerFactor);
            double rotY = Math.Pow(Math.Abs(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.Z), touchPowerFactor);

            mRotation.X -= (float)rotX * Math.Sign(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.X) * msec * mouseMoveSpeedFactor;
            mRotation.Y += (float)rotY * Math.Sign(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.Z) * msec * mouseMoveSpeedFactor * yInvert;

            // limit the rotation possibilities and circular problems
            CheckRotationConstraintsAndUpdateMatrix();

            // override the up / down if in flymode
            if (Game1.Instance.FlyMode)
            {
                // In fly mode, A or the left shoulder sets the up flag and the right shoulder sets
                // the down flag on the shared input object, which ProcessPlayerInput reads next.
                if (input.mGPState[(int)input.ActiveControllerIndex].Buttons.A == ButtonState.Pressed)
                {
                    input.mUp = true;
                }

                if (input.mGPState[(int)input.ActiveControllerIndex].Buttons.LeftShoulder == ButtonState.Pressed)
                {
                    input.mUp = true;
                }

                if (input.mGPState[(int)input.ActiveControllerIndex].Buttons.RightShoulder == ButtonState.Pressed)
                {
                    input.mDown = true;
                }
            }

            // get inputs
            ProcessPlayerInput(msec);

            // move the character
            SimpleMove(mProcessedInputVector, msec);

            // horizontal movement amount and the current block position
            Vector3 horizontalMove = new Vector3(mProcessedInputVector.X, 0, mProcessedInputVector.Z);
            float horizontalLength = horizontalMove.Length();
            Vector3 ipos = GetPositionInt();
            int posX = (int)ipos.X;
            int posY = (int)ipos.Y;
            int posZ = (int)ipos.Z;

            // handle the jump
            if (jumpPressed
                || (input.mKBState[(int)Keys.Space] && !input.mLastKBState[(int)Keys.Space])
                || mJumpNeeded)
            {
                // A jump needs near-zero vertical speed or water, plus not flying, mJumpPossible
                // and OnGround; it then sets the upward speed to 5.
                if (Math.Abs(mVelocity.Y) < 0.05f
                    || mInWater)
                {
                    if (!Game1.Instance.FlyMode && mJumpPossible && OnGround)
                    {
                        mVelocity.Y = 5;

                        // jump sound
                        // if too close together, dont play it...
                        if (horizontalLength > 0 && (mMSec - mLastJumpTime) > 0.5f)
                        {
                            // The sound comes from the block under the feet and plays only while
                            // moving horizontally and at least 0.5 after the last jump sound;
                            // mLastJumpTime moves only when it plays.
                            int terType = myTerrain.GetTerrainType(posX, posY - 1, posZ);
                            var sound = Game1.Instance.mBlockDefinitions.GetSoundForBlockType(terType);
                            if (sound != null) // default sound or no sound
                                sound.Play(1.0f, -0.3f, 0.0f);

                            mLastJumpTime = mMSec;
                        }

                    }
                }
            }

            // A splash plays on each change of water state, at most once per 0.5, with pitch
            // random in [-0.1, 0.1). The stored state updates even when the sound is skipped.
            if (mPrevioslyInWater != mInWater)
            {
                if (mMSec - mLastWaterTime > 0.5)
                {
                    Game1.Instance.WaterSplash.Play(1.0f,
                        (((float)Game1.Instance.Terrain.NonDetermRand.NextDouble()) * 0.2f) - 0.1f, 0.0f);
                    mLastWaterTime = mMSec;
                }

                mPrevioslyInWater = mInWater;
            }

            mHeadBobActive = true;


            // Head bob angle stuff
            float moveMix = horizontalLength * msec;
            if (!Game1.Instance.FlyMode && !Game1.Instance.Paused)
            {
                // head bob trigonemtric value
                float hbVal = (float)Math.Sin(mHeadBobAngle);

                // increment angle for next frame
                if (OnGround &&
                    mHeadBobActive)
                {
                    mHeadBobAmount = 0.05f;
                    // The angle grows by pi times the horizontal distance of this frame. At speed
                    // 5 a full 2-pi sine cycle takes 0.4 time units, so a step sounds about every
                    // 0.4.
                    mHeadBobAngle += MathHelper.Pi * moveMix;
                    mHeadBobAngle %= 360;
                }
                else
                {
                    // Off the ground the angle snaps to zero, whose sine has sign 0, so the first
                    // positive sine after landing counts as a new step.
                    mHeadBobAngle = 0;
                }

                // see if we are transiting over the zero 
                int headBobSign = Math.Sign(hbVal);
                // A footstep fires when the sine turns positive, which happens once per bob cycle.
                if (headBobSign != mLastHeadBobSign)
                {
                    mLastHeadBobSign = headBobSign;
                    // going up
                    if (headBobSign == 1)
                    {
                        // we come from negative crossing zero

                        float footStepVol = 1.0f;

                        // we are on ground, make footsteps
                        int terType = myTerrain.GetTerrainType(posX, posY - 1, posZ);

                        if (mInWater)
                        {
                            // In water, block type 9 replaces the ground type for the step sound.
                            terType = 9;
                        }
                        
                        var sound = Game1.Instance.mBlockDefinitions.GetSoundForBlockType(terType);
                        if (sound != null) // default sound or no sound
                            sound.Play(footStepVol,
                                (((float)Game1.Instance.Terrain.NonDetermRand.NextDouble()) * 0.6f) - 0.3f,
                                mLeftRightStep * 0.3f);
                        
                        // alternate sound panning
                        if (mLeftRightStep == -1)
                            mLeftRightStep = 1;
                        else
                            mLeftRightStep = -1;


                    }
                }


                // The eye offset swings by ±0.05 around the rest value; for example, 0.6 + 0.05 *
                // 1 = 0.65 at the top of the bob.
                mEyeToTorsoReal = (mHeadBobAmount * hbVal) + mEyeToTorso;
            }
            else
            {
                mEyeToTorsoReal = mEyeToTorso;
            }

            // edge detection

            // NOTE: This negates the gravity at the edge!!!
            int chunkX = (int)(mPosition.X / Terrain.ChunkSize);
            int chunkZ = (int)(mPosition.Z / Terrain.ChunkSize);
            // Casting to int truncates toward zero, so negative positions are shifted down one
            // chunk; with a chunk size of 16, X = -3 gives 0 and then -1.
            if (mPosition.X < 0)
                chunkX--;
            if (mPosition.Z < 0)
                chunkZ--;

            int drawRange = Game1.Instance.DrawRange;
            int mapBoundaryChunk = myTerrain.MaxWorldChunkCountPerDimensionHalf;

            // If the chunks within draw range of the player would reach past a map boundary, the
            // whole move of this frame is undone by restoring the start position.
            if (chunkX - drawRange < -mapBoundaryChunk ||
                chunkX + drawRange >= mapBoundaryChunk ||
                chunkZ - drawRange < -mapBoundaryChunk ||
                chunkZ + drawRange >= mapBoundaryChunk)
            {
                mPosition = OldPosition;
            }

            // check if we ever fell through the basement
            if (mPosition.Y < 0)
            {
                // Falling below Y 0 re-grounds the player from the map top at the current X/Z.
                SetPlayerToGround();
            }
        }

        private void ProcessPlayerInput(float msec)
        {
            // Caches InWater for the rest of this frame, including the jump and splash checks in
            // Update.
            mInWater = InWater;

            var input = Game1.Instance.InputPlayer0;
            // first check the flags and create the motion vector
            Vector3 dir = mDirection;
            // On foot the look direction is flattened so looking up or down does not change
            // walking speed. Flying clears velocity, and water damps it by 1 - 0.5 * step, for
            // example 0.95 for a step of 0.1.
            if (!Game1.Instance.FlyMode && !mInWater)
            {
                dir.Y = 0;
            }
            else
            {
                if (Game1.Instance.FlyMode)
                {
                    mVelocity = Vector3.Zero;
                }
                else
                {
                    mVelocity *= (1.0f - 0.5f * msec);
                }
            }
            if (dir != Vector3.Zero)
            {
                dir.Normalize();
            }

            mProcessedInputVector = Vector3.Zero;
            if (input.mForward)
                mProcessedInputVector += dir;
            if (input.mBack)
                mProcessedInputVector -= dir;
            if (input.mRight)
                mProcessedInputVector += mDirMatrix.Right;
            if (input.mLeft)
                mProcessedInputVector -= mDirMatrix.Right;
            // Up and down cancel any vertical velocity so the input alone drives vertical motion.
            if (input.mUp)
            {
                mVelocity.Y = 0;
                mProcessedInputVector += Vector3.Up;
            }
            if (input.mDown)
            {
                mVelocity.Y = 0;
                mProcessedInputVector += Vector3.Down;
            }

            double touchPowerFactor = 2.4;

            // The touch stick uses exponent 2.4; for example, a deflection of 0.5 gives about
            // 0.19.
            double moveVert = Math.Pow(Math.Abs(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.Z), touchPowerFactor);
            double moveHor = Math.Pow(Math.Abs(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.X), touchPowerFactor);

            mProcessedInputVector += dir * (float)moveVert * (float)Math.Sign(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.Z);
            mProcessedInputVector += mDirMatrix.Right * (float)moveHor * (float)Math.Sign(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.X);

            if (Game1.Instance.FlyMode)
            {
                // In fly mode the vertical part is replaced by the up and down flags alone, and
                // the result is rescaled to the length the summed input had; with only up pressed
                // the vector stays (0, 1, 0).
                float mpl = mProcessedInputVector.Length();
                mProcessedInputVector.Y = 0;
                if (input.mUp)
                {
                    mVelocity.Y = 0;
                    mProcessedInputVector += Vector3.Up;
                }
                if (input.mDown)
                {
                    mVelocity.Y = 0;
                    mProcessedInputVector += Vector3.Down;
                }
                if (mProcessedInputVector.Length() > 0)
                {
                    mProcessedInputVector.Normalize();
                    mProcessedInputVector *= mpl;
                }
            }
            {
                // While jumping or falling outside water, vertical input is dropped so it cannot
                // add lift mid-air.
                if (mVelocity.Y != 0)
                {
                    if (!mInWater) // can move in the water
                    {
                        mProcessedInputVector.Y = 0;
                    }
                }
            }

            // Velocity factor
            float speedFactor = 1.0f;

            mMoveInputVector = mProcessedInputVector;

            // Scaling by mSpeed (5 on foot, 10 flying) turns this into the per-step move that
            // Update passes to SimpleMove and uses for head bob.
            mInputVector = mProcessedInputVector * mSpeed * speedFactor;

            mProcessedInputVector = mInputVector;
        }
        #endregion

    }
}
