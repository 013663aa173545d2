/*
 * Plays one repeating game song through the XNA MediaPlayer and fades it out when stopped. A
 * static flag shared by all instances blocks every play and fade once the player refuses the
 * permission prompt. PlaySongCheck starts or keeps a song, and StopSong only marks it as stopping.
 * The caller's regular Update calls then lower MediaPlayer.Volume until it reaches zero and stop
 * the player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Discovery;

namespace SollaRio
{
    public class MusicPlayer
    {
        public static bool IsAllowed { get { return mIsAllowed; } }
        public bool Playing { get { return mPlaying; } }

        private bool mPlaying;
        private float mVolume = 0;
        /// <summary>
        /// Starts true. In this class it only ever becomes false, in MessageBoxEnd, and then stays
        /// false for the rest of the run.
        /// </summary>
        static bool mIsAllowed = true;
        private Song mSong;


        public MusicPlayer()
        {

        }

        /// <summary>
        /// Callback for the prompt's async box. Choice 0 is the first button, "Yes", and stops the
        /// player's own music. "No", or a null result from a dismissed box, disables game music.
        /// </summary>
        private static void MessageBoxEnd(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);
            if (choice == 0)
            {
                MediaPlayer.Stop();
            }
            else
            {
                mIsAllowed = false;
            }

        }
        /// <summary>
        /// When the player's own music is playing, asks whether the game's music may replace it
        /// and returns true while that box is shown.
        /// </summary>
        public static bool CheckPlayPermission()
        {
            bool gameHasControl = MediaPlayer.GameHasControl;
            if (!gameHasControl)
            {
                Guide.BeginShowMessageBox("Music", "Stop your music and play the game's music?",
                    new string[] { "Yes", "No" }, 0, MessageBoxEnd, null);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Only clears mPlaying and changes no volume. The fade happens in later Update calls, and
        /// only while mVolume is above zero.
        /// </summary>
        public void StopSong(float fadeTime)
        {
            if (!mPlaying)
            {
                return;
            }
            try
            {
                mPlaying = false;
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message);
            }

        }

        /// <summary>
        /// True from StopSong until Update has brought the volume to zero. Starts false because
        /// mVolume begins at 0.
        /// </summary>
        public bool IsStopping
        {
            get
            {
                return (!mPlaying && mVolume > 0);
            }
        }


        /// <summary>
        /// msec is subtracted directly from a volume in the 0–1 range. For example, volume 0.8 with
        /// msec 0.3 steps to 0.5, then 0.2, then clamps to 0.
        /// </summary>
        public void Update(float msec)
        {
            if (!mIsAllowed)
            {
                return;
            }
            try
            {
                if (IsStopping)
                {
                    // Reads the live player volume, so a SetVolume call made during the fade is
                    // picked up.
                    mVolume = MediaPlayer.Volume;

                    float newVolume = mVolume - msec;
                    if (newVolume < 0)
                    {
                        newVolume = 0;
                    }


                    MediaPlayer.Volume = newVolume;

                    // Stops only on the tick that reaches zero. Setting mVolume to 0 below ends
                    // IsStopping, so later ticks do nothing.
                    if (newVolume == 0 && mVolume > 0)
                    {
                        if (MediaPlayer.State == MediaState.Playing ||
                            MediaPlayer.State == MediaState.Paused)
                        {
                            MediaPlayer.Stop();
                        }
                    }

                    mVolume = newVolume;
                }
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message);
            }
        }

        /// <summary>
        /// Can be called every frame: the same song that is already playing is not restarted, but
        /// its volume is reapplied.
        /// </summary>
        public void PlaySongCheck(Song song, float volume, float fadeTime)
        {
            if (!mIsAllowed)
            {
                return;
            }

            try
            {
                MediaPlayer.IsRepeating = true;
                MediaPlayer.Volume = volume;
                // A new song, or any call after StopSong, restarts playback from the beginning.
                if (mSong != song || !mPlaying)
                {
                    mSong = song;
                    MediaPlayer.Play(mSong);
                }

                mVolume = volume;

                mPlaying = true;
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message);
            }
        }

        /// <summary>
        /// Does not check IsAllowed and does not update mVolume.
        /// </summary>
        public void SetVolume(float volume)
        {
            MediaPlayer.Volume = volume;
        }
    }
}
