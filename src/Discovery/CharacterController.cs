/*
 * Moves a character body through a block terrain and supplies a few helpers around it. mPosition
 * is the centre of a box mHeight tall and 2·mRadius wide. SimpleMove splits the elapsed time into
 * sub-steps. Each sub-step adds gravity or the force of the block the character stands in to
 * mVelocity. It then clears or zeroes each axis of the displacement after ray picks against the
 * terrain. Last, it rolls back moves that would leave the playable chunk range. OnGround and
 * InWater sample single cells relative to the same centre, and the rotation helper turns mRotation
 * into mDirMatrix and mDirection.
 */
using System;
using Microsoft.Xna.Framework;
using SollaRio;

namespace Discovery
{
    public class CharacterController
    {
        public Vector3 mLastPosition;
        /// <summary>
        /// Centre of the body, not the feet: the ground probe and the debug box both offset from it
        /// by half of mHeight.
        /// </summary>
        public Vector3 mPosition;
        public Vector3 mDirection;
        /// <summary>
        /// Accumulated velocity from gravity or block forces; SimpleMove zeroes its Y part when a
        /// vertical pick hits.
        /// </summary>
        public Vector3 mVelocity;

        public Vector3 mRotation;

        public Matrix mDirMatrix;

        public float mSlopeLimit = 90;
        /// <summary>
        /// Height above the feet at which the low collision rays are cast. With the default height
        /// of 2 that is centre Y minus (1 − 0.3) = 0.7.
        /// </summary>
        public float mStepOffset = 0.3f;
        
        public float mHeight = 2f;
        public float mRadius = 0.3f;

        public float mSkinWidth = 0.08f;
        /// <summary>
        /// Small offset that keeps probes and snapped positions just off block faces so they do not
        /// land exactly on an integer boundary.
        /// </summary>
        float epsilon = 0.01f;

        public bool mAutoJumpEnabled = true;
        /// <summary>
        /// Set by SimpleMove when a low obstacle blocks the move but the space above it is free; it
        /// is cleared at the start of every SimpleMove call.
        /// </summary>
        protected bool mJumpNeeded = false;
        protected bool mJumpPossible = true;
        protected bool mInWater;

        public bool mCheckCollision = true;
        public bool mEnableGravity = true;

        public CharacterController()
        {
            mPosition = new Vector3();
            mVelocity = new Vector3(0, 0, 0);
            mRotation = Vector3.Zero;
            mDirection = new Vector3(1, 0, 0);
            mDirMatrix = Matrix.Identity;
        }

        public bool OnGround
        {
            get
            {
                // Samples the cell just under the feet. For Y = 3.0 and height 2, the probe is at
                // 3.0 − 1 − 0.01 = 1.99, which is cell 1.
                bool ground = Game1.Instance.Terrain.IsWalkable((int)Math.Floor(mPosition.X), 
                    (int)Math.Floor(mPosition.Y - mHeight / 2.0f - epsilon), (int)Math.Floor(mPosition.Z));
                return ground;
            }
        }

        public bool InWater
        {
            get
            {
                int x = (int)Math.Floor(mPosition.X);
                // Samples a quarter of the height below the centre. For Y = 3.0 and height 2, the
                // probe is at 3.0 − 0.5 + 0.01 = 2.51, which is cell 2; the property is true only
                // when that cell's id is 9.
                int y = (int)Math.Floor(mPosition.Y - mHeight * 0.25f + epsilon);
                int z = (int)Math.Floor(mPosition.Z);

                int cube = Game1.Instance.Terrain.GetCubeAt(x, y, z);

                mInWater = (cube == 9);

                return mInWater;
            }
        }

        /// <summary>
        /// The time is split into sub-steps of at most 1/30. For msec = 0.05 this gives ceil(1.5) =
        /// 2 steps, of 1/30 and about 0.0167, so one large frame cannot carry the body through a
        /// block.
        /// </summary>
        public void SimpleMove(Vector3 speed, float msec)
        {
            int maxSteps = 1;
            mJumpNeeded = false;

            mJumpPossible = true;


            float maxTimeStep = 1f / 30f;

            float dtRest = msec;
            Vector3 orgSpeed = speed;

            if (msec > maxTimeStep)
                maxSteps = (int)Math.Ceiling(msec / maxTimeStep);

            for (int step = 0; step < maxSteps; step++)
            {
                if (dtRest > maxTimeStep)
                {
                    msec = maxTimeStep;
                    dtRest -= maxTimeStep;
                }
                else
                    msec = dtRest;

                Terrain t = Game1.Instance.Terrain;

                // The cell containing the centre decides the force: a block definition with a
                // Force overrides the global gravity direction for this sub-step.
                Vector3 thisPosInt = GetPositionInt();

                int x = (int)thisPosInt.X;
                int y = (int)thisPosInt.Y;
                int z = (int)thisPosInt.Z;

                int cube = t.GetCubeAt(x, y, z);

                SpecialBlocks.BlockBase info= Game1.Instance.mBlockDefinitions.GetBlockInfo(cube);

                Vector3 dir = Game1.Instance.GravityDir;
                if (info != null)
                    dir = info.Force;

                if (mEnableGravity)
                    mVelocity += dir * msec;

                // Displacement for this sub-step is the requested speed plus the accumulated
                // velocity, both scaled by the sub-step time.
                speed = orgSpeed;
                speed *= msec;

                // Saved before any collision snap, so the bound check's rollback also undoes snaps
                // made in this sub-step.
                mLastPosition = mPosition;
                speed += mVelocity * msec;

                Vector3 thisMovDir = speed;
                if (thisMovDir.LengthSquared() != 0)
                    thisMovDir.Normalize();

                // thisMovDir is the movement direction scaled to one radius, and the nextMov
                // vectors keep only its per-axis sign (−1, 0 or 1). Each axis is then tested on
                // its own, so the body can slide along a wall.
                thisMovDir *= mRadius;
                Vector3 nextMovX = Vector3.Zero;
                nextMovX.X = Math.Sign(thisMovDir.X);

                Vector3 nextMovZ = Vector3.Zero;
                nextMovZ.Z = Math.Sign(thisMovDir.Z);

                Vector3 nextMovY = Vector3.Zero;
                nextMovY.Y = Math.Sign(thisMovDir.Y);

                float halfHeight = mHeight * 0.5f;
                float reduce = halfHeight - mStepOffset;

                Vector3 testPos = mPosition + thisMovDir;
                int ttX;
                int ttY;
                int ttZ;

                ttX = (int)Math.Floor(testPos.X);
                ttY = (int)Math.Floor(testPos.Y);
                ttZ = (int)Math.Floor(testPos.Z);

                if (mCheckCollision)
                {
                    
                    // A walkable block one or two cells above the centre cell means there is no
                    // headroom, which rules out jumping.
                    if (t.IsWalkable(x, y + 1, z) ||
                        t.IsWalkable(x, y + 2, z))
                        mJumpPossible = false;


                    #region Check direction movement
                    // A ray at step height along Z, plus a vertical ray from one radius ahead,
                    // detect a wall in the Z direction.
                    nextMovZ *= mRadius;
                    Ray rayCenterZ = new Ray(mPosition, nextMovZ);
                    rayCenterZ.Position.Y -= reduce;

                    Ray centerICZ;
                    Ray centerIF;

                    bool collideCenterZ = t.Pick(rayCenterZ, out centerICZ, true, true);

                    Ray rayTopZ = new Ray(mPosition + nextMovZ, Vector3.Up);
                    rayTopZ.Position.Y -= reduce;

                    bool collideTopZ = t.Pick(rayTopZ, out centerIF, true, true);

                    if (collideCenterZ || collideTopZ)
                    {
                        speed.Z = 0;
                        // Back to a unit step so it can offset the neighbour cell index below.
                        nextMovZ.Z = Math.Sign(thisMovDir.Z);

                        rayCenterZ.Position = mPosition;
                        // The obstacle is tested again near the top of the body (centre + 0.7). A
                        // jump is requested only when that upper test is clear, Z is the dominant
                        // direction, and the cell above the neighbour is not walkable.
                        rayCenterZ.Position.Y += reduce + epsilon;
                        collideCenterZ = t.Pick(rayCenterZ, out centerICZ, true, true);

                        bool walkableZ = t.IsWalkable(x, y + 1, (int)(z + nextMovZ.Z));
                        if (mJumpPossible && !collideCenterZ &&
                            Math.Abs(thisMovDir.Z) > Math.Abs(thisMovDir.X) && !walkableZ)
                        {
                            mJumpNeeded = true;
                        }
                    }

                    rayCenterZ.Position = mPosition;
                    // A head-level ray, just under the top of the body, blocks Z movement under
                    // low ceilings.
                    rayCenterZ.Position.Y += halfHeight - epsilon;
                    if (t.Pick(rayCenterZ, out centerICZ, true, true))
                        speed.Z = 0;

                    BoundingBox bbZ 
                        = new BoundingBox(Vector3.One * -0.05f, Vector3.One * 0.05f);

                    // When the low ray was clear, this finds the ground one radius ahead with a
                    // downward ray of full height. It then casts upward from just above that hit
                    // for nearly the body height; a hit means the body would not fit there, so Z
                    // is stopped.
                    if (!collideCenterZ && thisMovDir.Z != 0)
                    {
                        rayCenterZ.Position = mPosition + nextMovZ;
                        rayCenterZ.Direction = Vector3.Down * mHeight;
                        collideCenterZ = t.Pick(rayCenterZ, out centerICZ, true, true);

                        if (collideCenterZ)
                        {
                            rayCenterZ.Position = centerICZ.Position + centerICZ.Direction;
                            rayCenterZ.Position.Y += epsilon;
                            rayCenterZ.Direction = Vector3.Up * (mHeight - mRadius * 0.5f);
                            collideCenterZ = t.Pick(rayCenterZ, out centerICZ, true, true);
                            if (collideCenterZ)
                            {
                                speed.Z = 0;
                            }
                        }
                    }

                    #endregion

                    #region Check X movement
                    // Same sequence as the Z block, applied to the X axis with the jump test
                    // reversed to require X dominance.
                    nextMovX *= mRadius;
                    Ray rayCenterX = new Ray(mPosition, nextMovX);
                    rayCenterX.Position.Y -= reduce;

                    Ray centerIC;
                    Ray centerIF1;

                    bool collideCenterX = t.Pick(rayCenterX, out centerIC, true, true);

                    Ray rayTopX = new Ray(mPosition + nextMovX, Vector3.Up);
                    rayTopX.Position.Y -= reduce;

                    bool collideTopX = t.Pick(rayTopX, out centerIF1, true, true);

                    if (collideCenterX || collideTopX)
                    {
                        speed.X = 0;
                        nextMovX.X = Math.Sign(thisMovDir.X);

                        rayCenterX.Position = mPosition;
                        rayCenterX.Position.Y += reduce + epsilon;
                        collideCenterX = t.Pick(rayCenterX, out centerIC, true, true);

                        if (mJumpPossible && !collideCenterX &&
                            Math.Abs(thisMovDir.X) > Math.Abs(thisMovDir.Z) &&
                            !t.IsWalkable(x + (int)nextMovX.X, y + 1, z))
                        {
                            mJumpNeeded = true;
                        }
                    }

                    rayCenterX.Position = mPosition;
                    rayCenterX.Position.Y += halfHeight - epsilon;
                    if (t.Pick(rayCenterX, out centerIC, true, true))
                        speed.X = 0;

                    if (!collideCenterX && thisMovDir.X != 0)
                    {
                        rayCenterX.Position = mPosition + nextMovX;
                        rayCenterX.Direction = Vector3.Down * mHeight;
                        collideCenterX = t.Pick(rayCenterX, out centerIC, true, true);

                        if (collideCenterX)
                        {
                            rayCenterX.Position = centerIC.Position + centerIC.Direction;
                            rayCenterX.Position.Y += epsilon;
                            rayCenterX.Direction = Vector3.Up * (mHeight - mRadius * 0.5f);
                            collideCenterX = t.Pick(rayCenterX, out centerIC, true, true);
                            if (collideCenterX)
                                speed.X = 0;
                        }
                    }
                    #endregion

                    if (nextMovY.Y < 0)
                    {
                        // Downward motion: a hit within half a height of the centre stops the
                        // fall. It snaps the centre to half a height minus epsilon above the end
                        // of the returned ray, so the feet rest on the surface.
                        Ray centerICY = new Ray(mPosition, nextMovY * halfHeight);

                        bool down = t.Pick(centerICY, out centerIF, true, true);

                        if (down)
                        {
                            mVelocity.Y = 0;
                            speed.Y = 0;
                            if (centerIF.Direction.Length() < 0.95f)
                            {
                                speed.Y = 0;
                            }
                            Vector3 newPos = centerIF.Position + centerIF.Direction;
                            newPos.Y += halfHeight - epsilon;

                            centerICY = new Ray(newPos, Vector3.Up * halfHeight);
                            bool up = t.Pick(centerICY, out centerIF1, true, true);
                            mPosition = newPos;
                        }
                    }

                    #region Check Y movement
                    if (nextMovY.Y > 0)
                    {
                        // Upward motion: a hit within half a height zeroes vertical motion and
                        // moves the centre to the start of the returned ray.
                        Ray centerICY = new Ray(mPosition, nextMovY * halfHeight);

                        if (t.Pick(centerICY, out centerIF, true, true))
                        {
                            mVelocity.Y = 0;
                            speed.Y = 0;
                            mPosition = centerIF.Position;
                        }
                    }
                    #endregion
                }

                #region Bound check

                // Chunk index of the target position. The int cast truncates toward zero, so a
                // target half a chunk below zero becomes 0, and the decrement below turns it into
                // −1.
                int x1 = (int)((mPosition.X + speed.X) / Terrain.ChunkSize);
                int z1 = (int)((mPosition.Z + speed.Z) / Terrain.ChunkSize);

                if (mPosition.X + speed.X < 0)
                    x1--;
                if (mPosition.Z + speed.Z < 0)
                    z1--;

                int dr = Game1.Instance.DrawRange;
                int wHalf = Game1.Instance.Terrain.MaxWorldChunkCountPerDimensionHalf;

                // The move is refused when the draw range around the target chunk would cross the
                // world edge. For example, with wHalf = 64 and dr = 8, x1 = 56 gives 56 + 8 = 64 ≥
                // 64, so the position rolls back.
                if((x1 - dr < -wHalf) ||
                    (x1 + dr >= (wHalf)) ||
                    (z1 - dr < -wHalf) || (z1 + dr >= (wHalf)))
                {
                    mPosition = mLastPosition;
                    speed.X = 0;
                    speed.Z = 0;
                }

                #endregion

                // Speed is applied after the bound check; a rollback has already cleared its
                // horizontal part, so only vertical motion remains.
                mPosition += speed;
            }
        }

        public Vector3 GetPositionInt()
        {
            // Uses Floor instead of a cast so negative coordinates map to the lower cell (−0.5 →
            // −1); the result holds whole numbers.
            return new Vector3((int)Math.Floor(mPosition.X),
                (int)Math.Floor(mPosition.Y), (int)Math.Floor(mPosition.Z));
        }

        protected void CheckRotationConstraintsAndUpdateMatrix()
        {
            // Pitch, passed as mRotation.Y, is kept 0.1 inside ±π/2 so the forward vector never
            // points straight up or down.
            float tol = 0.1f;

            if(mRotation.Y > MathHelper.PiOver2 - tol)
                mRotation.Y = MathHelper.PiOver2 - tol;

            if (mRotation.Y < -MathHelper.PiOver2 + tol)
                mRotation.Y = -MathHelper.PiOver2 + tol;

            // mRotation.X is yaw and mRotation.Z is roll; mDirection follows the rebuilt matrix's
            // Forward vector.
            Matrix.CreateFromYawPitchRoll(mRotation.X,
                mRotation.Y, mRotation.Z, out mDirMatrix);

            mDirection = mDirMatrix.Forward;
        }

        public void Draw()
        {
            // The debug box spans one radius horizontally and half the height vertically around
            // the centre.
            Vector3 diff = new Vector3(mRadius, mHeight * 0.5f, mRadius);
            Game1.Instance.mDebugBBs.Add(
                new Discovery.DebugCode.DebugBox(mPosition - diff, mPosition + diff, Color.LightBlue));
        }
    }
}
