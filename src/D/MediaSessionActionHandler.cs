/*
 * Turns notification buttons and media-session callbacks into calls on the now-playing store.
 * Every session callback except seeking goes through HandleNotificationActions, so both routes
 * behave the same. Play and pause act only when the state differs, and for podcasts next and
 * previous seek instead of changing track.
 */
using Android.Support.V4.Media.Session;

namespace Music.D
{
    public sealed class MediaSessionActionHandler : MediaSessionCompat.Callback
    {
        public static readonly MediaSessionActionHandler Instance = new MediaSessionActionHandler();

        /// <summary>
        /// Every request made here is reported as coming from the user through the notification.
        /// </summary>
        private const RequestFrom From = RequestFrom.FromUser_Notification;

        /// <summary>
        /// For a podcast, previous and next seek back 10 s and forward 30 s.
        /// </summary>
        public static void HandleNotificationActions(string action)
        {
            var data = NowPlayingData.Store.Instance;
            // With no current track this is false, and the song path is taken.
            var isPodcast = data.CurrentTrack?.IsPodcast == true;
            // An action not listed here is ignored.
            switch (action)
            {
                case MediaNotificationManager.ActionPlay:
                    // Acts only when the state differs, so a stale button does not toggle.
                    if (!data.IsPlayingState)
                        CommonUtilities.FireAndForget(data.PlayPause(From));
                    break;
                case MediaNotificationManager.ActionPause:
                    if (data.IsPlayingState)
                        CommonUtilities.FireAndForget(data.PlayPause(From));
                    break;
                case MediaNotificationManager.ActionNext:
                    if (isPodcast)
                        data.Forward30();
                    else
                        CommonUtilities.FireAndForget(data.PlayNext(From));
                    break;
                case MediaNotificationManager.ActionPrevious:
                    if (isPodcast)
                        data.Backward10();
                    else
                        CommonUtilities.FireAndForget(data.PlayPrevious(From));
                    break;
                case MediaNotificationManager.ActionToggleFavorite:
                    ToggleFavorite(data.CurrentTrack);
                    break;
                case MediaNotificationManager.ActionStop:
                    data.Stop();
                    break;
            }
        }

        /// <summary>
        /// A song goes in or out of the favourites; a podcast's feed is subscribed or unsubscribed.
        /// </summary>
        private static void ToggleFavorite(NowPlayingSongItem item)
        {
            if (item == null)
                return;

            // Keyed by the feed URL, so every episode of a feed toggles the same subscription.
            if (item.IsPodcast)
                CommonUtilities.FireAndForget(PodcastData.Store.Instance.ToggleSubscribe_Save(item.PodcastFeedUrl));
            else
                CommonUtilities.FireAndForget(CollectionData.Store.Instance.ToggleFavorite_Save(item));
        }

        public override void OnPlay() => HandleNotificationActions(MediaNotificationManager.ActionPlay);

        public override void OnPause() => HandleNotificationActions(MediaNotificationManager.ActionPause);

        public override void OnSkipToNext() => HandleNotificationActions(MediaNotificationManager.ActionNext);

        public override void OnSkipToPrevious() => HandleNotificationActions(MediaNotificationManager.ActionPrevious);

        public override void OnStop() => HandleNotificationActions(MediaNotificationManager.ActionStop);

        /// <summary>
        /// The session gives milliseconds; integer division keeps whole seconds, so 95,700 ms seeks
        /// to 95 s.
        /// </summary>
        public override void OnSeekTo(long pos) => NowPlayingData.Store.Instance.SeekTo((int)(pos / 1000));
    }
}
