/*
 * Declares the contracts the app plays media through: a file carrying the uri to open, an
 * observable play queue with a current position and shuffle and repeat modes, a playback manager
 * that starts a file, and a notification manager fed the file and player status. The enums name
 * player states and repeat modes, and the event argument classes carry playback progress, or a
 * failure together with its file.
 */
using Plugin.MediaManager.Abstractions.Enums;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Plugin.MediaManager.Abstractions
{
    public interface IMediaFile
    {
        /// <summary>
        /// The uri the player opens; set by the before-play step.
        /// </summary>
        string Url { get; set; }
    }

    /// <summary>
    /// The play queue. Index is -1 and Current null when no track is current.
    /// </summary>
    public interface IMediaQueue : IList<IMediaFile>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        int Index { get; }
        IMediaFile Current { get; }
        bool IsShuffled { get; set; }
        RepeatType Repeat { get; set; }

        void AddRange(IEnumerable<IMediaFile> items);
        void SetIndexAsCurrent(int index);
        void SetTrackAsCurrent(IMediaFile item);
        void InsertInOrder(IMediaFile item, bool descending, IComparer<IMediaFile> comparer);
        void Move(int oldIndex, int newIndex);
    }

    public interface IPlaybackManager
    {
        /// <summary>
        /// Makes the file current and starts it after the before-play step.
        /// </summary>
        Task Play(bool fromUser, IMediaFile mediaFile);
    }

    public interface IMediaNotificationManager
    {
        void StopNotifications();
        void UpdateNotifications(IMediaFile mediaFile, MediaPlayerStatus status);
    }
}

namespace Plugin.MediaManager.Abstractions.Enums
{
    public enum MediaPlayerStatus
    {
        Stopped,
        Paused,
        Playing,
        Loading,
    }

    public enum RepeatType
    {
        None,
        RepeatOne,
        RepeatAll,
    }
}

namespace Plugin.MediaManager.Abstractions.EventArguments
{
    public class PlayingEventArgs : EventArgs
    {
        /// <summary>
        /// One shared instance with position, duration and buffered all zero, so resetting progress
        /// needs no new object; the properties are get-only, so no handler can change the values
        /// another handler sees.
        /// </summary>
        public static readonly PlayingEventArgs Zero = new PlayingEventArgs(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero);

        public PlayingEventArgs(TimeSpan position, TimeSpan duration, TimeSpan buffered)
        {
            Position = position;
            Duration = duration;
            Buffered = buffered;
        }

        public TimeSpan Position { get; }
        public TimeSpan Duration { get; }
        public TimeSpan Buffered { get; }
    }

    /// <summary>
    /// Exception and File are kept exactly as given, and the constructor checks neither for null.
    /// </summary>
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(Exception exception, IMediaFile file)
        {
            Exception = exception;
            File = file;
        }

        public Exception Exception { get; }
        public IMediaFile File { get; }
    }
}
