/*
 * Builds fixed lookup tables, indexed by a block type ID from 0 to 1023, that give each block type
 * a texture coordinate pair per face, a sound effect, a transparency flag, a collider flag and a
 * BlockBase behaviour object. The constructor fills every table once. It loads sounds through
 * Game1.Instance.ResourceManager, writes the face coordinates, and then sets transparency, block
 * info and collider entries, so the game's resource manager must exist before an instance is
 * created. After construction the private arrays are not written again, and the lookup methods at
 * the end of the class only read them. Those lookups treat IDs outside 0 to 1023 differently:
 * block info masks the ID, transparency and collider use a remainder, texture coordinates fall
 * back to fixed values, and sounds index directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Discovery.SpecialBlocks;

namespace Discovery
{
    /// <summary>
    /// One instance holds all per-type data. Every array is 1024 long so that any ID in 0 to 1023
    /// indexes it directly, and entries never assigned keep the default of their element type:
    /// null, false or a zero Vector2.
    /// </summary>
    public class BlockTypeDefinitions
    {
        /// <summary>
        /// Loaded from the "dig" sound in AssignSounds and kept apart from the per-type sound
        /// table, so it is not tied to any block ID.
        /// </summary>
        private SoundEffect mGrassSound;

        /// <summary>
        /// Read-only access to the sound loaded during construction; nothing else assigns the
        /// field, so it stays whatever GetSoundEffect returned then.
        /// </summary>
        public SoundEffect GrassSound
        {
            get { return mGrassSound; }
        }

        /// <summary>
        /// Texture coordinate pair for the left face of each block type, filled in AssignGraphics.
        /// Types never assigned keep Vector2.Zero, so GetTexCoordsForBlockType returns 0, 0 for
        /// them rather than failing.
        /// </summary>
        private Vector2[] mLeft = new Vector2[1024];
        /// <summary>
        /// The right, top, bottom, front and back tables use the same layout as mLeft, and
        /// AssignGraphics sets all six entries of a block together.
        /// </summary>
        private Vector2[] mRight = new Vector2[1024];
        private Vector2[] mTop = new Vector2[1024];
        private Vector2[] mBottom = new Vector2[1024];
        private Vector2[] mFront = new Vector2[1024];
        private Vector2[] mBack = new Vector2[1024];
        /// <summary>
        /// Sound per block type, filled by AssignSounds; IDs not listed there stay null, and
        /// GetSoundForBlockType hands that null back unchanged.
        /// </summary>
        private SoundEffect[] mSounds = new SoundEffect[1024];
        /// <summary>
        /// Read through HasBlockTypeTransparancy; set only in the constructor and false for every
        /// ID not named there.
        /// </summary>
        private bool[] mHasTransparency = new bool[1024];
        /// <summary>
        /// BlockBase object per type. IDs 0 to 511 start out holding one shared DefaultBlock
        /// instance, so all plain blocks receive the same object, while 512 to 1023 stay null
        /// unless the constructor names them explicitly.
        /// </summary>
        private BlockBase[] mBlockInfo = new BlockBase[1024];
        /// <summary>
        /// Grouped in rows rather than sorted, so a caller that needs ascending order has to sort
        /// it. Because it is a public field, callers can modify its contents or replace it.
        /// </summary>
        public int[] mDefinedIDs = new int[]
        {
            1, 2, 3, 4, 5, 7, 9, 12, 17, 18, 20, 21, 24, 45, 52,
            47, 48, 49, 50, 64, 71, 79, 80, 81, 82, 85, 87, 88, 89, 46,
            275, 555, 556, 557,
            113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 123, 124, 125, 126, 127,
            53, 67, 108, 109, 158,
            128, 129, 130, 131, 132,
        };
        /// <summary>
        /// Collider flag per block type, read by IsBlockTypeCollider. The constructor sets 0 to 511
        /// true and then clears a few. Entries from 512 to 1023 remain false, so the billboard
        /// types at 518 and above are non-colliders without an explicit entry.
        /// </summary>
        private bool[] mIsCollider = new bool[1024];

        /// <summary>
        /// Field initialisers have already allocated every array before this body runs. Entries
        /// written later in the body for the same ID replace earlier ones, which is how the
        /// explicit assignments after each fill loop override the loop's value.
        /// </summary>
        public BlockTypeDefinitions()
        {
            // Neither helper reads the other's tables, so swapping these two calls changes
            // nothing. Only AssignSounds depends on Game1.Instance being available.
            AssignSounds();
            AssignGraphics();


            //Has transparency.
            mHasTransparency[0] = true;
            // These flags cover the types that receive transparent or billboard BlockBase objects
            // below. The special blocks further down set their own flag next to their BlockBase
            // assignment, keeping the two tables paired per ID.
            mHasTransparency[9] = true;
            mHasTransparency[18] = true;
            mHasTransparency[20] = true;
            mHasTransparency[21] = true;
            mHasTransparency[518] = true;
            mHasTransparency[543] = true;
            mHasTransparency[544] = true;
            mHasTransparency[555] = true;
            mHasTransparency[556] = true;
            mHasTransparency[557] = true;

            //Block info.
            BlockBase defaultInfo = new DefaultBlock();

            //Initialise all blocks to default.
            for (int i = 0; i < 512; i++)
                mBlockInfo[i] = defaultInfo;

            //Defaults.
            mBlockInfo[0] = new DefaultTransparentBlock(1f);
            // The loop above put the shared DefaultBlock in slots 0 to 511. These lines replace
            // single slots with their own objects, and 518 and up are the only slots beyond 511
            // that receive any value. The numeric arguments are passed to those constructors as
            // written.
            mBlockInfo[9] = new Water(0.4f);
            mBlockInfo[18] = new DefaultTransparentBlock(0.6f);
            mBlockInfo[20] = new DefaultTransparentBlock(1f);
            mBlockInfo[21] = new DefaultTransparentBlock(1f);

            // Each billboard takes three float arguments. 518 and 544 share the same values, as do
            // 555 and 556, yet each slot still gets its own instance.
            mBlockInfo[518] = new DefaultCrossBillboard(0.5f, 0.35f, 0.75f);
            mBlockInfo[543] = new DefaultCrossBillboard(0.5f, 0.50f, 0.50f);
            mBlockInfo[544] = new DefaultCrossBillboard(0.5f, 0.35f, 0.75f);
            mBlockInfo[555] = new DefaultCrossBillboard(0.5f, 0.25f, 0.75f);
            mBlockInfo[556] = new DefaultCrossBillboard(0.5f, 0.25f, 0.75f);
            mBlockInfo[557] = new DefaultCrossBillboard(0.5f, 0.25f, 0.65f);

            // Torch, cactus and glowstone each pair a dedicated BlockBase with a transparency
            // flag; removing the flag while keeping the object would make HasBlockTypeTransparancy
            // report false for that type.
            mBlockInfo[50] = new Torch();
            mHasTransparency[50] = true;

            mBlockInfo[81] = new Cactus();
            mHasTransparency[81] = true;

            mBlockInfo[89] = new GlowStone();
            mHasTransparency[89] = true;

            // Five slope IDs, each with its own Slope instance rather than a shared one, and all
            // five flagged transparent.
            mBlockInfo[128] = new Slope();
            mHasTransparency[128] = true;
            mBlockInfo[129] = new Slope();
            mHasTransparency[129] = true;
            mBlockInfo[130] = new Slope();
            mHasTransparency[130] = true;
            mBlockInfo[131] = new Slope();
            mHasTransparency[131] = true;
            mBlockInfo[132] = new Slope();
            mHasTransparency[132] = true;

            // Stairs occupy five IDs, including 158 which lies above the 128 to 132 slope range;
            // each gets a separate Stair instance and a transparency flag.
            mBlockInfo[53] = new Stair();
            mHasTransparency[53] = true;
            mBlockInfo[67] = new Stair();
            mHasTransparency[67] = true;
            mBlockInfo[108] = new Stair();
            mHasTransparency[108] = true;
            mBlockInfo[109] = new Stair();
            mHasTransparency[109] = true;
            mBlockInfo[158] = new Stair();
            mHasTransparency[158] = true;

            // Two door IDs, 64 and 71, each with its own Door object.
            mBlockInfo[64] = new Door();
            mHasTransparency[64] = true;
            mBlockInfo[71] = new Door();
            mHasTransparency[71] = true;

            // Fence at 85, flagged transparent like the other shaped blocks above.
            mBlockInfo[85] = new Fence();
            mHasTransparency[85] = true;

            //A list of IDs not considered colliders by default.
            for (int i = 0; i < 512; i++)
                mIsCollider[i] = true;

            // The loop above marked 0 to 511 as colliders and only 0, 9 and 50 are cleared here,
            // so every other ID in that range still reports true, including transparent or shaped
            // types such as 18, 64 and 85. IDs 512 to 1023 were never set and report false.
            mIsCollider[0] = false;
            mIsCollider[9] = false;
            mIsCollider[50] = false;
        }

        /// <summary>
        /// Fills mSounds by name through the game's resource manager, with one GetSoundEffect call
        /// per ID even where several IDs request the same name. No sound is assigned for 0, 274,
        /// 275 or any ID above 511, so GetSoundForBlockType returns null for those.
        /// </summary>
        private void AssignSounds()
        {
            // Stored in its own field rather than in mSounds, and exposed through GrassSound.
            mGrassSound = Game1.Instance.ResourceManager.GetSoundEffect("dig");
            
            mSounds[1] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[2] = Game1.Instance.ResourceManager.GetSoundEffect(
                "grass1");
            mSounds[3] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[4] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[5] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");
            mSounds[7] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            // Type 9, which receives a Water object in the constructor, is the only entry mapped
            // to "swim".
            mSounds[9] = Game1.Instance.ResourceManager.GetSoundEffect(
                "swim");
            // 158 appears out of numerical order. Position in this method has no effect because no
            // index is written twice here.
            mSounds[158] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[12] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[17] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");
            mSounds[18] = Game1.Instance.ResourceManager.GetSoundEffect(
                "grass1");
            mSounds[20] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[21] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[24] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[45] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[46] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[47] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[48] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[49] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[50] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[52] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");
            mSounds[53] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");
            mSounds[64] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");
            mSounds[71] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[67] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[79] = Game1.Instance.ResourceManager.GetSoundEffect(
                "snow1");
            mSounds[80] = Game1.Instance.ResourceManager.GetSoundEffect(
                "snow1");
            mSounds[81] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");
            mSounds[82] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[85] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");
            mSounds[87] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[88] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[89] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[108] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[109] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");


            // IDs 113 through 127 all use "sand1"; they are the same run whose texture coordinates
            // step one row at a time in AssignGraphics.
            mSounds[113] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[114] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[115] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[116] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[117] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[118] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[119] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[120] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[121] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[122] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[123] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[124] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[125] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[126] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");
            mSounds[127] = Game1.Instance.ResourceManager.GetSoundEffect(
                "sand1");


            // Of the slope IDs 128 to 132, only 128 gets "wood1"; 129 to 132 get "stone1".
            mSounds[128] = Game1.Instance.ResourceManager.GetSoundEffect(
                "wood1");

            mSounds[129] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[130] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[131] = Game1.Instance.ResourceManager.GetSoundEffect(
                "stone1");
            mSounds[132] = Game1.Instance.ResourceManager.GetSoundEffect(
               "stone1");

        }

        /// <summary>
        /// Writes one whole-number coordinate pair per face for each listed block type. Most types
        /// use the same pair on all six faces, while some give top and bottom their own pair: type
        /// 2 has sides 3, 0, top 0, 0 and bottom 2, 0. GetTexCoordsForBlockType returns these
        /// values unchanged, so any scaling into texture space happens in its callers.
        /// </summary>
        private void AssignGraphics()
        {
            mLeft[1] = new Vector2(3.0f, 1.0f);
            mRight[1] = new Vector2(3.0f, 1.0f);
            mFront[1] = new Vector2(3.0f, 1.0f);
            mBack[1] = new Vector2(3.0f, 1.0f);
            mBottom[1] = new Vector2(3.0f, 1.0f);
            mTop[1] = new Vector2(3.0f, 1.0f);

            // Type 2: the four side faces share one pair while top and bottom each get a different
            // one.
            mLeft[2] = new Vector2(3.0f, 0.0f);
            mRight[2] = new Vector2(3.0f, 0.0f);
            mFront[2] = new Vector2(3.0f, 0.0f);
            mBack[2] = new Vector2(3.0f, 0.0f);
            mTop[2] = new Vector2(0.0f, 0.0f);
            mBottom[2] = new Vector2(2.0f, 0.0f);

            mLeft[3] = new Vector2(2.0f, 0.0f);
            mRight[3] = new Vector2(2.0f, 0.0f);
            mFront[3] = new Vector2(2.0f, 0.0f);
            mBack[3] = new Vector2(2.0f, 0.0f);
            mBottom[3] = new Vector2(2.0f, 0.0f);
            mTop[3] = new Vector2(2.0f, 0.0f);

            mLeft[4] = new Vector2(1.0f, 0.0f);
            mRight[4] = new Vector2(1.0f, 0.0f);
            mFront[4] = new Vector2(1.0f, 0.0f);
            mBack[4] = new Vector2(1.0f, 0.0f);
            mBottom[4] = new Vector2(1.0f, 0.0f);
            mTop[4] = new Vector2(1.0f, 0.0f);

            mLeft[5] = new Vector2(4.0f, 0.0f);
            mRight[5] = new Vector2(4.0f, 0.0f);
            mFront[5] = new Vector2(4.0f, 0.0f);
            mBack[5] = new Vector2(4.0f, 0.0f);
            mBottom[5] = new Vector2(4.0f, 0.0f);
            mTop[5] = new Vector2(4.0f, 0.0f);

            mLeft[7] = new Vector2(1.0f, 1.0f);
            mRight[7] = new Vector2(1.0f, 1.0f);
            mFront[7] = new Vector2(1.0f, 1.0f);
            mBack[7] = new Vector2(1.0f, 1.0f);
            mBottom[7] = new Vector2(1.0f, 1.0f);
            mTop[7] = new Vector2(1.0f, 1.0f);

            mLeft[9] = new Vector2(13.0f, 12.0f);
            mRight[9] = new Vector2(13.0f, 12.0f);
            mFront[9] = new Vector2(13.0f, 12.0f);
            mBack[9] = new Vector2(13.0f, 12.0f);
            mBottom[9] = new Vector2(13.0f, 12.0f);
            mTop[9] = new Vector2(13.0f, 12.0f);

            // Types 158 and 132 reuse type 7's pair 1, 1 on every face.
            mLeft[158] = new Vector2(1.0f, 1.0f);
            mRight[158] = new Vector2(1.0f, 1.0f);
            mFront[158] = new Vector2(1.0f, 1.0f);
            mBack[158] = new Vector2(1.0f, 1.0f);
            mBottom[158] = new Vector2(1.0f, 1.0f);
            mTop[158] = new Vector2(1.0f, 1.0f);

            mLeft[132] = new Vector2(1.0f, 1.0f);
            mRight[132] = new Vector2(1.0f, 1.0f);
            mFront[132] = new Vector2(1.0f, 1.0f);
            mBack[132] = new Vector2(1.0f, 1.0f);
            mBottom[132] = new Vector2(1.0f, 1.0f);
            mTop[132] = new Vector2(1.0f, 1.0f);

            mLeft[12] = new Vector2(2.0f, 1.0f);
            mRight[12] = new Vector2(2.0f, 1.0f);
            mFront[12] = new Vector2(2.0f, 1.0f);
            mBack[12] = new Vector2(2.0f, 1.0f);
            mBottom[12] = new Vector2(2.0f, 1.0f);
            mTop[12] = new Vector2(2.0f, 1.0f);

            // Type 17 uses one pair on the sides and a second pair shared by top and bottom.
            mLeft[17] = new Vector2(4.0f, 1.0f);
            mRight[17] = new Vector2(4.0f, 1.0f);
            mFront[17] = new Vector2(4.0f, 1.0f);
            mBack[17] = new Vector2(4.0f, 1.0f);
            mTop[17] = new Vector2(5.0f, 1.0f);
            mBottom[17] = new Vector2(5.0f, 1.0f);

            mLeft[18] = new Vector2(4.0f, 3.0f);
            mRight[18] = new Vector2(4.0f, 3.0f);
            mFront[18] = new Vector2(4.0f, 3.0f);
            mBack[18] = new Vector2(4.0f, 3.0f);
            mBottom[18] = new Vector2(4.0f, 3.0f);
            mTop[18] = new Vector2(4.0f, 3.0f);

            mLeft[20] = new Vector2(1.0f, 3.0f);
            mRight[20] = new Vector2(1.0f, 3.0f);
            mFront[20] = new Vector2(1.0f, 3.0f);
            mBack[20] = new Vector2(1.0f, 3.0f);
            mBottom[20] = new Vector2(1.0f, 3.0f);
            mTop[20] = new Vector2(1.0f, 3.0f);

            mLeft[21] = new Vector2(8.0f, 3.0f);
            mRight[21] = new Vector2(8.0f, 3.0f);
            mFront[21] = new Vector2(8.0f, 3.0f);
            mBack[21] = new Vector2(8.0f, 3.0f);
            mBottom[21] = new Vector2(8.0f, 3.0f);
            mTop[21] = new Vector2(8.0f, 3.0f);

            // Type 24 follows the same split as type 17, with the sides at Y 12 and top and bottom
            // at Y 13.
            mLeft[24] = new Vector2(0.0f, 12.0f);
            mRight[24] = new Vector2(0.0f, 12.0f);
            mFront[24] = new Vector2(0.0f, 12.0f);
            mBack[24] = new Vector2(0.0f, 12.0f);
            mTop[24] = new Vector2(0.0f, 13.0f);
            mBottom[24] = new Vector2(0.0f, 13.0f);

            mLeft[45] = new Vector2(7.0f, 0.0f);
            mRight[45] = new Vector2(7.0f, 0.0f);
            mFront[45] = new Vector2(7.0f, 0.0f);
            mBack[45] = new Vector2(7.0f, 0.0f);
            mTop[45] = new Vector2(7.0f, 0.0f);
            mBottom[45] = new Vector2(7.0f, 0.0f);

            // Type 46 uses three pairs: sides 8, 0, top 9, 0 and bottom 10, 0.
            mLeft[46] = new Vector2(8.0f, 0.0f);
            mRight[46] = new Vector2(8.0f, 0.0f);
            mFront[46] = new Vector2(8.0f, 0.0f);
            mBack[46] = new Vector2(8.0f, 0.0f);
            mTop[46] = new Vector2(9.0f, 0.0f);
            mBottom[46] = new Vector2(10.0f, 0.0f);

            mLeft[47] = new Vector2(0.0f, 1.0f);
            mRight[47] = new Vector2(0.0f, 1.0f);
            mFront[47] = new Vector2(0.0f, 1.0f);
            mBack[47] = new Vector2(0.0f, 1.0f);
            mBottom[47] = new Vector2(0.0f, 1.0f);
            mTop[47] = new Vector2(0.0f, 1.0f);

            mLeft[48] = new Vector2(4.0f, 2.0f);
            mRight[48] = new Vector2(4.0f, 2.0f);
            mFront[48] = new Vector2(4.0f, 2.0f);
            mBack[48] = new Vector2(4.0f, 2.0f);
            mBottom[48] = new Vector2(4.0f, 2.0f);
            mTop[48] = new Vector2(4.0f, 2.0f);

            mLeft[49] = new Vector2(5.0f, 2.0f);
            mRight[49] = new Vector2(5.0f, 2.0f);
            mFront[49] = new Vector2(5.0f, 2.0f);
            mBack[49] = new Vector2(5.0f, 2.0f);
            mBottom[49] = new Vector2(5.0f, 2.0f);
            mTop[49] = new Vector2(5.0f, 2.0f);

            mLeft[50] = new Vector2(0.0f, 5.0f);
            mRight[50] = new Vector2(0.0f, 5.0f);
            mFront[50] = new Vector2(0.0f, 5.0f);
            mBack[50] = new Vector2(0.0f, 5.0f);
            mBottom[50] = new Vector2(0.0f, 5.0f);
            mTop[50] = new Vector2(0.0f, 5.0f);

            // Type 52's top and bottom reuse 4, 0, the pair type 5 uses on every face.
            mLeft[52] = new Vector2(3.0f, 2.0f);
            mRight[52] = new Vector2(3.0f, 2.0f);
            mFront[52] = new Vector2(3.0f, 2.0f);
            mBack[52] = new Vector2(3.0f, 2.0f);
            mTop[52] = new Vector2(4.0f, 0.0f);
            mBottom[52] = new Vector2(4.0f, 0.0f);

            // Stair, slope and fence entries copy full-block pairs: 53, 85 and 128 reuse type 5's
            // 4, 0; 67 and 129 reuse type 4's 1, 0; 108 and 130 reuse type 45's 7, 0; 109 and 131
            // reuse type 47's 0, 1.
            mLeft[53] = new Vector2(4.0f, 0.0f);
            mRight[53] = new Vector2(4.0f, 0.0f);
            mFront[53] = new Vector2(4.0f, 0.0f);
            mBack[53] = new Vector2(4.0f, 0.0f);
            mBottom[53] = new Vector2(4.0f, 0.0f);
            mTop[53] = new Vector2(4.0f, 0.0f);

            mLeft[64] = new Vector2(1.0f, 6.0f);
            mRight[64] = new Vector2(1.0f, 6.0f);
            mFront[64] = new Vector2(1.0f, 6.0f);
            mBack[64] = new Vector2(1.0f, 6.0f);
            mBottom[64] = new Vector2(1.0f, 6.0f);
            mTop[64] = new Vector2(1.0f, 6.0f);

            mLeft[71] = new Vector2(2.0f, 6.0f);
            mRight[71] = new Vector2(2.0f, 6.0f);
            mFront[71] = new Vector2(2.0f, 6.0f);
            mBack[71] = new Vector2(2.0f, 6.0f);
            mBottom[71] = new Vector2(2.0f, 6.0f);
            mTop[71] = new Vector2(2.0f, 6.0f);

            mLeft[67] = new Vector2(1.0f, 0.0f);
            mRight[67] = new Vector2(1.0f, 0.0f);
            mFront[67] = new Vector2(1.0f, 0.0f);
            mBack[67] = new Vector2(1.0f, 0.0f);
            mBottom[67] = new Vector2(1.0f, 0.0f);
            mTop[67] = new Vector2(1.0f, 0.0f);

            mLeft[79] = new Vector2(4.0f, 4.0f);
            mRight[79] = new Vector2(4.0f, 4.0f);
            mFront[79] = new Vector2(4.0f, 4.0f);
            mBack[79] = new Vector2(4.0f, 4.0f);
            mTop[79] = new Vector2(2.0f, 4.0f);
            // Type 79's bottom pair 2, 0 differs in Y from its other faces and equals type 2's
            // bottom pair.
            mBottom[79] = new Vector2(2.0f, 0.0f);

            mLeft[80] = new Vector2(2.0f, 4.0f);
            mRight[80] = new Vector2(2.0f, 4.0f);
            mFront[80] = new Vector2(2.0f, 4.0f);
            mBack[80] = new Vector2(2.0f, 4.0f);
            mTop[80] = new Vector2(2.0f, 4.0f);
            mBottom[80] = new Vector2(2.0f, 4.0f);

            mLeft[81] = new Vector2(6.0f, 4.0f);
            mRight[81] = new Vector2(6.0f, 4.0f);
            mFront[81] = new Vector2(6.0f, 4.0f);
            mBack[81] = new Vector2(6.0f, 4.0f);
            mTop[81] = new Vector2(7.0f, 4.0f);
            mBottom[81] = new Vector2(7.0f, 4.0f);

            mLeft[82] = new Vector2(8.0f, 4.0f);
            mRight[82] = new Vector2(8.0f, 4.0f);
            mFront[82] = new Vector2(8.0f, 4.0f);
            mBack[82] = new Vector2(8.0f, 4.0f);
            mTop[82] = new Vector2(8.0f, 4.0f);
            mBottom[82] = new Vector2(8.0f, 4.0f);

            mLeft[85] = new Vector2(4.0f, 0.0f);
            mRight[85] = new Vector2(4.0f, 0.0f);
            mFront[85] = new Vector2(4.0f, 0.0f);
            mBack[85] = new Vector2(4.0f, 0.0f);
            mTop[85] = new Vector2(4.0f, 0.0f);
            mBottom[85] = new Vector2(4.0f, 0.0f);

            mLeft[87] = new Vector2(7.0f, 6.0f);
            mRight[87] = new Vector2(7.0f, 6.0f);
            mFront[87] = new Vector2(7.0f, 6.0f);
            mBack[87] = new Vector2(7.0f, 6.0f);
            mTop[87] = new Vector2(7.0f, 6.0f);
            mBottom[87] = new Vector2(7.0f, 6.0f);

            mLeft[88] = new Vector2(8.0f, 6.0f);
            mRight[88] = new Vector2(8.0f, 6.0f);
            mFront[88] = new Vector2(8.0f, 6.0f);
            mBack[88] = new Vector2(8.0f, 6.0f);
            mTop[88] = new Vector2(8.0f, 6.0f);
            mBottom[88] = new Vector2(8.0f, 6.0f);

            mLeft[89] = new Vector2(9.0f, 6.0f);
            mRight[89] = new Vector2(9.0f, 6.0f);
            mFront[89] = new Vector2(9.0f, 6.0f);
            mBack[89] = new Vector2(9.0f, 6.0f);
            mTop[89] = new Vector2(9.0f, 6.0f);
            mBottom[89] = new Vector2(9.0f, 6.0f);

            mLeft[108] = new Vector2(7.0f, 0.0f);
            mRight[108] = new Vector2(7.0f, 0.0f);
            mFront[108] = new Vector2(7.0f, 0.0f);
            mBack[108] = new Vector2(7.0f, 0.0f);
            mTop[108] = new Vector2(7.0f, 0.0f);
            mBottom[108] = new Vector2(7.0f, 0.0f);

            mLeft[109] = new Vector2(0.0f, 1.0f);
            mRight[109] = new Vector2(0.0f, 1.0f);
            mFront[109] = new Vector2(0.0f, 1.0f);
            mBack[109] = new Vector2(0.0f, 1.0f);
            mTop[109] = new Vector2(0.0f, 1.0f);
            mBottom[109] = new Vector2(0.0f, 1.0f);

            // IDs 113 to 119 step Y down from 13 to 7 with X fixed at 2, and 120 to 127 step Y
            // from 14 to 7 with X at 1. Each ID still uses one pair on all six faces.
            mLeft[113] = new Vector2(2.0f, 13.0f);
            mRight[113] = new Vector2(2.0f, 13.0f);
            mFront[113] = new Vector2(2.0f, 13.0f);
            mBack[113] = new Vector2(2.0f, 13.0f);
            mTop[113] = new Vector2(2.0f, 13.0f);
            mBottom[113] = new Vector2(2.0f, 13.0f);

            mLeft[114] = new Vector2(2.0f, 12.0f);
            mRight[114] = new Vector2(2.0f, 12.0f);
            mFront[114] = new Vector2(2.0f, 12.0f);
            mBack[114] = new Vector2(2.0f, 12.0f);
            mTop[114] = new Vector2(2.0f, 12.0f);
            mBottom[114] = new Vector2(2.0f, 12.0f);

            mLeft[115] = new Vector2(2.0f, 11.0f);
            mRight[115] = new Vector2(2.0f, 11.0f);
            mFront[115] = new Vector2(2.0f, 11.0f);
            mBack[115] = new Vector2(2.0f, 11.0f);
            mTop[115] = new Vector2(2.0f, 11.0f);
            mBottom[115] = new Vector2(2.0f, 11.0f);

            mLeft[116] = new Vector2(2.0f, 10.0f);
            mRight[116] = new Vector2(2.0f, 10.0f);
            mFront[116] = new Vector2(2.0f, 10.0f);
            mBack[116] = new Vector2(2.0f, 10.0f);
            mTop[116] = new Vector2(2.0f, 10.0f);
            mBottom[116] = new Vector2(2.0f, 10.0f);

            mLeft[117] = new Vector2(2.0f, 9.0f);
            mRight[117] = new Vector2(2.0f, 9.0f);
            mFront[117] = new Vector2(2.0f, 9.0f);
            mBack[117] = new Vector2(2.0f, 9.0f);
            mTop[117] = new Vector2(2.0f, 9.0f);
            mBottom[117] = new Vector2(2.0f, 9.0f);

            mLeft[118] = new Vector2(2.0f, 8.0f);
            mRight[118] = new Vector2(2.0f, 8.0f);
            mFront[118] = new Vector2(2.0f, 8.0f);
            mBack[118] = new Vector2(2.0f, 8.0f);
            mTop[118] = new Vector2(2.0f, 8.0f);
            mBottom[118] = new Vector2(2.0f, 8.0f);

            mLeft[119] = new Vector2(2.0f, 7.0f);
            mRight[119] = new Vector2(2.0f, 7.0f);
            mFront[119] = new Vector2(2.0f, 7.0f);
            mBack[119] = new Vector2(2.0f, 7.0f);
            mTop[119] = new Vector2(2.0f, 7.0f);
            mBottom[119] = new Vector2(2.0f, 7.0f);

            mLeft[120] = new Vector2(1.0f, 14.0f);
            mRight[120] = new Vector2(1.0f, 14.0f);
            mFront[120] = new Vector2(1.0f, 14.0f);
            mBack[120] = new Vector2(1.0f, 14.0f);
            mTop[120] = new Vector2(1.0f, 14.0f);
            mBottom[120] = new Vector2(1.0f, 14.0f);

            mLeft[121] = new Vector2(1.0f, 13.0f);
            mRight[121] = new Vector2(1.0f, 13.0f);
            mFront[121] = new Vector2(1.0f, 13.0f);
            mBack[121] = new Vector2(1.0f, 13.0f);
            mTop[121] = new Vector2(1.0f, 13.0f);
            mBottom[121] = new Vector2(1.0f, 13.0f);

            mLeft[122] = new Vector2(1.0f, 12.0f);
            mRight[122] = new Vector2(1.0f, 12.0f);
            mFront[122] = new Vector2(1.0f, 12.0f);
            mBack[122] = new Vector2(1.0f, 12.0f);
            mTop[122] = new Vector2(1.0f, 12.0f);
            mBottom[122] = new Vector2(1.0f, 12.0f);

            mLeft[123] = new Vector2(1.0f, 11.0f);
            mRight[123] = new Vector2(1.0f, 11.0f);
            mFront[123] = new Vector2(1.0f, 11.0f);
            mBack[123] = new Vector2(1.0f, 11.0f);
            mTop[123] = new Vector2(1.0f, 11.0f);
            mBottom[123] = new Vector2(1.0f, 11.0f);

            mLeft[124] = new Vector2(1.0f, 10.0f);
            mRight[124] = new Vector2(1.0f, 10.0f);
            mFront[124] = new Vector2(1.0f, 10.0f);
            mBack[124] = new Vector2(1.0f, 10.0f);
            mTop[124] = new Vector2(1.0f, 10.0f);
            mBottom[124] = new Vector2(1.0f, 10.0f);

            mLeft[125] = new Vector2(1.0f, 9.0f);
            mRight[125] = new Vector2(1.0f, 9.0f);
            mFront[125] = new Vector2(1.0f, 9.0f);
            mBack[125] = new Vector2(1.0f, 9.0f);
            mTop[125] = new Vector2(1.0f, 9.0f);
            mBottom[125] = new Vector2(1.0f, 9.0f);

            mLeft[126] = new Vector2(1.0f, 8.0f);
            mRight[126] = new Vector2(1.0f, 8.0f);
            mFront[126] = new Vector2(1.0f, 8.0f);
            mBack[126] = new Vector2(1.0f, 8.0f);
            mTop[126] = new Vector2(1.0f, 8.0f);
            mBottom[126] = new Vector2(1.0f, 8.0f);

            mLeft[127] = new Vector2(1.0f, 7.0f);
            mRight[127] = new Vector2(1.0f, 7.0f);
            mFront[127] = new Vector2(1.0f, 7.0f);
            mBack[127] = new Vector2(1.0f, 7.0f);
            mTop[127] = new Vector2(1.0f, 7.0f);
            mBottom[127] = new Vector2(1.0f, 7.0f);

            // 274 gets coordinates even though the constructor gives it no sound, transparency
            // flag or dedicated BlockBase. As an ID below 512 it still receives the shared
            // DefaultBlock and collider true.
            mLeft[274] = new Vector2(1.0f, 6.0f);
            mRight[274] = new Vector2(1.0f, 6.0f);
            mFront[274] = new Vector2(1.0f, 6.0f);
            mBack[274] = new Vector2(1.0f, 6.0f);
            mTop[274] = new Vector2(1.0f, 6.0f);
            mBottom[274] = new Vector2(1.0f, 6.0f);

            mLeft[275] = new Vector2(5.0f, 5.0f);
            mRight[275] = new Vector2(5.0f, 5.0f);
            mFront[275] = new Vector2(5.0f, 5.0f);
            mBack[275] = new Vector2(5.0f, 5.0f);
            mTop[275] = new Vector2(5.0f, 5.0f);
            mBottom[275] = new Vector2(5.0f, 5.0f);

            // These IDs above 511 hold the billboard types; all six faces share one pair even
            // though a billboard may not draw every face.
            mLeft[518] = new Vector2(15.0f, 0.0f);
            mRight[518] = new Vector2(15.0f, 0.0f);
            mFront[518] = new Vector2(15.0f, 0.0f);
            mBack[518] = new Vector2(15.0f, 0.0f);
            mTop[518] = new Vector2(15.0f, 0.0f);
            mBottom[518] = new Vector2(15.0f, 0.0f);

            mLeft[543] = new Vector2(13.0f, 5.0f);
            mRight[543] = new Vector2(13.0f, 5.0f);
            mFront[543] = new Vector2(13.0f, 5.0f);
            mBack[543] = new Vector2(13.0f, 5.0f);
            mTop[543] = new Vector2(13.0f, 5.0f);
            mBottom[543] = new Vector2(13.0f, 5.0f);

            mLeft[544] = new Vector2(7.0f, 3.0f);
            mRight[544] = new Vector2(7.0f, 3.0f);
            mFront[544] = new Vector2(7.0f, 3.0f);
            mBack[544] = new Vector2(7.0f, 3.0f);
            mTop[544] = new Vector2(7.0f, 3.0f);
            mBottom[544] = new Vector2(7.0f, 3.0f);

            mLeft[555] = new Vector2(13.0f, 0.0f);
            mRight[555] = new Vector2(13.0f, 0.0f);
            mFront[555] = new Vector2(13.0f, 0.0f);
            mBack[555] = new Vector2(13.0f, 0.0f);
            mTop[555] = new Vector2(13.0f, 0.0f);
            mBottom[555] = new Vector2(13.0f, 0.0f);

            mLeft[556] = new Vector2(12.0f, 0.0f);
            mRight[556] = new Vector2(12.0f, 0.0f);
            mFront[556] = new Vector2(12.0f, 0.0f);
            mBack[556] = new Vector2(12.0f, 0.0f);
            mTop[556] = new Vector2(12.0f, 0.0f);
            mBottom[556] = new Vector2(12.0f, 0.0f);

            mLeft[557] = new Vector2(14.0f, 0.0f);
            mRight[557] = new Vector2(14.0f, 0.0f);
            mFront[557] = new Vector2(14.0f, 0.0f);
            mBack[557] = new Vector2(14.0f, 0.0f);
            mTop[557] = new Vector2(14.0f, 0.0f);
            mBottom[557] = new Vector2(14.0f, 0.0f);

            mLeft[128] = new Vector2(4.0f, 0.0f);
            mRight[128] = new Vector2(4.0f, 0.0f);
            mFront[128] = new Vector2(4.0f, 0.0f);
            mBack[128] = new Vector2(4.0f, 0.0f);
            mTop[128] = new Vector2(4.0f, 0.0f);
            mBottom[128] = new Vector2(4.0f, 0.0f);

            mLeft[129] = new Vector2(1.0f, 0.0f);
            mRight[129] = new Vector2(1.0f, 0.0f);
            mFront[129] = new Vector2(1.0f, 0.0f);
            mBack[129] = new Vector2(1.0f, 0.0f);
            mTop[129] = new Vector2(1.0f, 0.0f);
            mBottom[129] = new Vector2(1.0f, 0.0f);

            mLeft[130] = new Vector2(7.0f, 0.0f);
            mRight[130] = new Vector2(7.0f, 0.0f);
            mFront[130] = new Vector2(7.0f, 0.0f);
            mBack[130] = new Vector2(7.0f, 0.0f);
            mTop[130] = new Vector2(7.0f, 0.0f);
            mBottom[130] = new Vector2(7.0f, 0.0f);

            mLeft[131] = new Vector2(0.0f, 1.0f);
            mRight[131] = new Vector2(0.0f, 1.0f);
            mFront[131] = new Vector2(0.0f, 1.0f);
            mBack[131] = new Vector2(0.0f, 1.0f);
            mTop[131] = new Vector2(0.0f, 1.0f);
            mBottom[131] = new Vector2(0.0f, 1.0f);

        }

        /// <summary>
        /// Return whether this block has transparent materials.
        /// </summary>
        /// <param name="blockType"></param>
        /// <returns></returns>
        public bool HasBlockTypeTransparancy(int blockType)
        {
            // Uses the remainder, so 1030 reads slot 6. A negative ID gives a negative remainder
            // in C#, for example -1 % 1024 is -1, and the array access then throws
            // IndexOutOfRangeException.
            return mHasTransparency[blockType % 1024];
        }

        /// <summary>
        /// Returns the shared DefaultBlock for any plain ID below 512, a dedicated object for the
        /// special IDs, and null for unset IDs from 512 to 1023.
        /// </summary>
        public BlockBase GetBlockInfo(int blockType)
        {
            // The mask keeps only the low ten bits, so every int maps into 0 to 1023 without
            // throwing: 1030 & 1023 is 6, and -1 & 1023 is 1023, whose slot holds null.
            return mBlockInfo[blockType & 1023];
        }

        public bool IsBlockTypeCollider(int blockType)
        {
            // Same remainder wrapping as the transparency lookup: 1030 reads slot 6 and negative
            // IDs throw. Returns false for 512 and above, and true for 0 to 511 except 0, 9 and
            // 50.
            return mIsCollider[blockType % 1024];
        }

        /// <summary>
        /// Returns the six stored face pairs as separate X and Y floats. Unlike the other lookups,
        /// it neither wraps nor throws for an ID outside the arrays.
        /// </summary>
        public void GetTexCoordsForBlockType(int blockType, out float leftX, out float leftY, out float rightX, out float rightY, out float frontX, out float frontY, out float backX, out float backY, out float topX, out float topY, out float bottomX, out float bottomY)
        {
            // IDs below 0 or above 1023 get the fixed pair 2, 0 on every face instead of being
            // wrapped, so 1030 does not read slot 6 here as it would in GetBlockInfo.
            if ((blockType < 0) || (blockType > 1023))
            {
                leftX = rightX = frontX = backX = topX = bottomX = 2;
                leftY = rightY = frontY = backY = topY = bottomY = 0;
                return;
            }

            // IDs in range but never set in AssignGraphics yield 0, 0 for every face, the Vector2
            // default.
            leftX = mLeft[blockType].X;
            leftY = mLeft[blockType].Y;

            rightX = mRight[blockType].X;
            rightY = mRight[blockType].Y;

            frontX = mFront[blockType].X;
            frontY = mFront[blockType].Y;

            backX = mBack[blockType].X;
            backY = mBack[blockType].Y;

            topX = mTop[blockType].X;
            topY = mTop[blockType].Y;

            bottomX = mBottom[blockType].X;
            bottomY = mBottom[blockType].Y;
        }

        /// <summary>
        /// Return the sound effect that should be played for this block type if it is
        /// being destroyed.
        /// </summary>
        /// <param name="blockType"></param>
        /// <returns></returns>
        public SoundEffect GetSoundForBlockType(int blockType)
        {
            // No range handling: IDs outside 0 to 1023 throw IndexOutOfRangeException, and IDs
            // with no assigned sound return null, so a caller that plays the result directly has
            // to check for null first.
            return mSounds[blockType];
        }
    }
}
