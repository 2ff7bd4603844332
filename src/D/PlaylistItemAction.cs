namespace Music.D
{
    /// <summary>
    /// A tap opens the playlist's songs; the play action plays the playlist from its first song.
    /// </summary>
    public class PlaylistItemAction : ItemActionBase<PlaylistItem>
    {
        public override void InvokeClickAction(PlaylistItem item)
        {
            InvokeItemAction(item, (int)PlaylistItemActionType.Click);
        }

        public override void InvokeItemAction(PlaylistItem item, int actionIndex)
        {
            if ((PlaylistItemActionType)actionIndex == PlaylistItemActionType.Click)
            {
                ActivityMyLibrary.Start(item);
            }
            else if ((PlaylistItemActionType)actionIndex == PlaylistItemActionType.PlayClick)
            {
                var songs = item.Songs.ToArray();
                CommonUtilities.FireAndForget(NowPlayingData.Store.Instance.Reload_Save_Notify(songs, 0, songs.FirstOrDefault()?.IsPodcast == true, item.Name));
            }
        }
    }
}
