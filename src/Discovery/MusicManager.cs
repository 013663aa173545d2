/*
 * Plays background music on a timeline. PlayList maps start times to indices into Songs, and each
 * assignment to MSec looks up the entry for that time and starts its song through the SollaRio
 * player when the index changes. CompilePlayList runs after the start entries are added and
 * appends an end marker of -1 after each song. Pause and Resume work on the XNA MediaPlayer and
 * remember its state across the pair, and Update only forwards elapsed time to the player.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using SollaRio.container;

namespace Discovery
{
    public class MusicManager
    {
        private float mMSec;
        private MediaState mLastMediaState;
        private MediaState mActiveMediaState;
        private BinaryArray<float, int> mPlayList;
        private List<Song> mSongs;
        private float mVolume;
        private SollaRio.MusicPlayer mMusicPlayer;

        /// <summary>
        /// -1 means no song has been started; the MSec setter compares against it so a song starts
        /// only when the looked-up index changes.
        /// </summary>
        private int mLastSongID = -1;

        public float MSec
        {
            get { return mMSec; }
            set
            {
                mMSec = value;
                if(!SollaRio.MusicPlayer.IsAllowed)
                {
                    return;
                }
                // Resume runs on every time update, so music paused while it was playing continues
                // once time is set again.
                Resume();
                if(MusicPlayer.IsStopping)
                {
                    return;
                }

                int songIndex = mPlayList.Search(mMSec);
                // A -1 result, the value the end markers from CompilePlayList carry, plays nothing
                // but is still recorded, so the next song's index counts as a change and starts
                // it.
                if (mLastSongID != songIndex)
                {
                    if (songIndex != -1)
                    {
                        Song song = mSongs[songIndex];
                        mMusicPlayer.PlaySongCheck(song, mVolume, 1.0f);
                        mActiveMediaState = MediaState.Playing;
                        MediaPlayer.IsRepeating = false;
                    }
                    mLastSongID = songIndex;
                }
            }
        }

        public void Pause()
        {
            if (!SollaRio.MusicPlayer.IsAllowed)
                return;
            if (MediaPlayer.State == MediaState.Paused)
                return;

            // The state before pausing is kept so Resume only resumes music that was playing when
            // Pause ran.
            mLastMediaState = MediaPlayer.State;
            if (MediaPlayer.State == MediaState.Playing)
            {
                MediaPlayer.Pause();
                mActiveMediaState = MediaState.Paused;
            }
        }

        public void Resume()
        {
            if (!SollaRio.MusicPlayer.IsAllowed)
                return;
            if (mActiveMediaState == MediaState.Playing)
                return;
            if (mLastMediaState == MediaState.Stopped)
                return;

            if (mLastMediaState == MediaState.Playing)
            {
                MediaPlayer.Resume();
                mActiveMediaState = MediaState.Playing;
            }
        }

        public void Reset()
        {
            // Clearing the last index makes the next MSec assignment start its song, even when it
            // is the same index as before.
            mLastSongID = -1;
        }

        public BinaryArray<float, int> PlayList
        {
            get { return mPlayList; }
        }

        public List<Song> Songs
        {
            get { return mSongs; }
        }

        public void CompilePlayList(float timeDivider)
        {
            mPlayList.Build();
            int i = 0;
            float[] keys = mPlayList.KeyArray;
            int[] values = mPlayList.ValueArray;
            foreach (int valueID in values)
            {
                Song song = mSongs[valueID];
                float begin = keys[i];
                // Each song lasts 180 divided by timeDivider on the key scale: a song keyed at 30
                // with a divider of 2 gets an end marker at 120.
                float end = begin + 180.0f / timeDivider;
                i++;
                mPlayList.Add(end, -1);
            }
            // Build runs again so the appended end markers are part of the list, as it ran before
            // the key and value arrays were read.
            mPlayList.Build();
        }

        public float Volume
        {
            get { return mVolume; }
            set
            {
                mVolume = value;
                mMusicPlayer.SetVolume(mVolume);
            }
        }

        public SollaRio.MusicPlayer MusicPlayer { get { return mMusicPlayer; } }

        public MusicManager()
        {
            
            mMusicPlayer = new SollaRio.MusicPlayer();
            mPlayList = new BinaryArray<float, int>();
            mSongs = new List<Song>();
            mMSec = 0.0f;
        }

        public void Update(float msec)
        {
            this.MusicPlayer.Update(msec);
        }
    }
}
