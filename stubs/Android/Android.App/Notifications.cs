// Plain stand-in of the Android API (Android.App notifications and pending intents) for this build.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public enum NotificationImportance
    {
        Low = 2,
    }

    public enum NotificationVisibility
    {
        Public = 1,
    }

    public class Notification : Java.Lang.Object
    {
        public AndroidX.Core.App.NotificationCompat.Action[] Actions { get; internal set; }

        /// <summary>Stand-in extra: the title and text the real notification keeps in its extras.</summary>
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        internal PendingIntent ContentIntent { get; set; }
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }

        public void SetShowBadge(bool showBadge) { }
    }

    /// <summary>Keeps the posted notifications by id; each is shown on the host's screen as an overlay.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, (Notification Notification, View View)> posted = new Dictionary<int, (Notification, View)>();

        internal NotificationManager()
        {
        }

        /// <summary>Stand-in extra: the notification posted under the id, or null.</summary>
        public Notification GetPosted(int id)
        {
            lock (posted)
                return posted.TryGetValue(id, out var p) ? p.Notification : null;
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
                return channels.TryGetValue(channelId, out var c) ? c : null;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
                channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            var view = ServiceOverlays.Panel(ServiceOverlays.Text(notification.ContentTitle), ServiceOverlays.Text(notification.ContentText));
            // A tap on the notification (its title or text) sends its content intent.
            if (notification.ContentIntent is PendingIntent content)
                view.Click += (s, e) => content.Send();
            foreach (var action in notification.Actions)
                view.AddView(ServiceOverlays.Button(action.Title, () => action.ActionIntent?.Send()));
            lock (posted)
            {
                Cancel(id);
                posted[id] = (notification, view);
                HostScreen.AddOverlay(view);
            }
        }

        public void Cancel(int id)
        {
            lock (posted)
            {
                if (posted.Remove(id, out var p))
                    HostScreen.RemoveOverlay(p.View);
            }
        }
    }

    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    /// <summary>Sending it starts the service with its intent or starts the activity.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly System.Action send;

        PendingIntent(System.Action send)
        {
            this.send = send;
        }

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(() => context.StartService(intent));

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(() => context.StartActivity(intent));

        public void Send() => ServiceOverlays.OnMain(send);
    }
}
