/*
 * Plays a bundled error sound through one reused MediaPlayer field: each call releases the
 * previous player, builds a new one from the "error.wav" asset and starts it, logging instead of
 * throwing on any failure.
 */
using System;

using Android.Media;

using Java.IO;

using Plugin.MediaManager;

namespace Music.D
{
    public class SoundHelper
    {
        public static readonly SoundHelper Instance = new SoundHelper();

        private MediaPlayer mediaPlayer;

        public void PlayErrorSound()
        {
            try
            {
                // Releasing first means only one native player is held at a time, and a sound
                // still playing is cut off by the next call.
                this.mediaPlayer?.Release();
                this.mediaPlayer = new MediaPlayer();
                using (Android.Content.Res.AssetManager assetManager = App.Instance.AppContext.Assets)
                {
                    using (Android.Content.Res.AssetFileDescriptor assetDescriptor = assetManager.OpenFd("error.wav"))
                    {
                        // The asset is read through its descriptor with start offset and length,
                        // because assets sit inside the package rather than as separate files.
                        this.mediaPlayer.SetDataSource(
                            assetDescriptor.FileDescriptor,
                            assetDescriptor.StartOffset,
                            assetDescriptor.Length);
                        this.mediaPlayer.Prepare();
                        this.mediaPlayer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
