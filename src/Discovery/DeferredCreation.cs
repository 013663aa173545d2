using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discovery
{
    // This is used to create blocks keeping a tree structure for example
    // intact. As the trees are generated from the corner of the chunk it
    // might happen that "parts of the tree" are generated between some
    // blocks that are already properly placed. This class is used to store
    // a request to generate a block at a defered point in time
    class DeferredCreation
    {
        /// <summary>
        /// World block coordinates and placement data kept until the block can be created.
        /// </summary>
        public int x;
        public int y;
        public int z;
        /// <summary>
        /// material and the two extra values are passed as given; this class does not check them.
        /// </summary>
        public int material;
        public int additional1;
        public int additional2;

        public DeferredCreation(int x_, int y_, int z_, int material_, int additional1_, int additional2_)
        {
            x = x_;
            y = y_;
            z = z_;
            material = material_;
            additional1 = additional1_;
            additional2 = additional2_;
        }
    }
}
