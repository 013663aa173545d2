/*
 * Loads game assets through an XNA ContentManager, keyed by the file name with its directory and
 * extension removed. Textures go straight to the ContentManager on each call. Sound effects are
 * also kept in a local dictionary, and load failures are turned into a null result.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.IO;



namespace Discovery
{
    public class GameResourceManager
    {
        private Dictionary<string, Texture2D> mCachedTextures;
        private Dictionary<string, Effect> mCachedEffects;
        private Dictionary<string, SoundEffect> mCachedSounds;
        private Dictionary<string, Song> mCachedSongs;
        private ContentManager mContentManager;
        string mResourcePath = "../../../../meinkraftContent/";

        public GameResourceManager(ContentManager cm)
        {
            mContentManager = cm;
            mCachedTextures = new Dictionary<string, Texture2D>();
            mCachedEffects = new Dictionary<string, Effect>();
            mCachedSounds = new Dictionary<string, SoundEffect>();
            mCachedSongs = new Dictionary<string, Song>();            
        }

        /// <summary>
        /// "gfx/grass.png" and "grass" both load the asset named "grass". No local dictionary is
        /// consulted.
        /// </summary>
        public Texture2D GetTexture(string filename)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            return mContentManager.Load<Texture2D>(name);
        }

        /// <summary>
        /// Keys ignore folders, so "a/hit.wav" and "b/hit.xnb" share one cache entry and return the
        /// same sound.
        /// </summary>
        public SoundEffect GetSoundEffect(string filename)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            try
            {
	            SoundEffect ret = null;
	            if (mCachedSounds.ContainsKey(name))
	            {
	                ret = mCachedSounds[name];
	
	            }
	            else
	            {
	                // The sound is stored only after Load returns. A failed load caches nothing,
	                // so a later call tries again.
	                ret = mContentManager.Load<SoundEffect>(name);
	                mCachedSounds[name] = ret;
	
	            }
	            return ret;
            }
            catch (Exception e)
            {
                // Any failure, including a missing asset, comes back as null rather than an
                // exception, so callers must check for null.
                return null;
            }       
        }
    }
    
}
