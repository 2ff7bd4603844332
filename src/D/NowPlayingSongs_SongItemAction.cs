/*
 * Handles taps and actions on now-playing queue rows. A tap goes to the now-playing store without
 * being awaited, and action 0 removes the song from the queue.
 */
using Plugin.MediaManager.Abstractions;

namespace Music.D
{
    public class NowPlayingSongs_SongItemAction : ItemActionBase<IMediaFile>
    {
        public const int RemoveActionIndex = 0;

        public override void InvokeClickAction(IMediaFile item)
        {
            CommonUtilities.FireAndForget(NowPlayingData.Store.Instance.OnTrackClicked(item));
        }

        public override void InvokeItemAction(IMediaFile item, int actionIndex)
        {
            if (actionIndex == RemoveActionIndex)
            {
                // The row item must be a NowPlayingSongItem, or the cast throws.
                NowPlayingData.Store.Instance.Remove_Save_Undo_Notify(new[] { (NowPlayingSongItem)item }, false);
            }
        }
    }
}
