using Plugin.MediaManager.Abstractions;

namespace Music.D
{
    /// <summary>
    /// A tap on a queue row plays that track (or restarts the current one); its remove action
    /// removes it from the queue with undo.
    /// </summary>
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
                NowPlayingData.Store.Instance.Remove_Save_Undo_Notify(new[] { (NowPlayingSongItem)item }, false);
            }
        }
    }
}
