/*
 * Empty base class shared by the terrain generators.
 */
using Microsoft.Xna.Framework;

namespace Discovery.TerrainGenerators
{
    public class TerrainGenBase
    {
        public TerrainGenBase()
        {

        }
    }
}
