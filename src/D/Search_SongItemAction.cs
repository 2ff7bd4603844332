namespace Music.D
{
    /// <summary>
    /// Tapping a search result plays it now, inserted into the play queue at the current track.
    /// </summary>
    public class Search_SongItemAction<T> : ItemActionBase<T> where T : SongItem
    {
        public override void InvokeClickAction(T item)
        {
            CommonUtilities.FireAndForget(NowPlayingData.Store.Instance.AddToNowPlaying_Save_Notify(new SongItem[] { item }, false, true));
        }
    }
}
