// Plain stand-in of the AndroidX API (AndroidX.Core.App.NotificationCompat, AndroidX.Media.App.NotificationCompat) for this build.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    /// <summary>
    /// Builds notifications that keep only the title, text, content intent and actions. In this
    /// stub the icon, style, visibility, alert and timestamp setters return the builder and drop
    /// their argument, unlike AndroidX, which stores each of them in the notification.
    /// </summary>
    public class NotificationCompat : Java.Lang.Object
    {
        public const int VisibilityPublic = 1;

        public abstract class Style : Java.Lang.Object
        {
        }

        public class Action : Java.Lang.Object
        {
            Action(string title, PendingIntent intent)
            {
                Title = title;
                ActionIntent = intent;
            }

            public string Title { get; }
            public PendingIntent ActionIntent { get; }

            public class Builder : Java.Lang.Object
            {
                readonly Action action;

                public Builder(int icon, string title, PendingIntent intent)
                {
                    action = new Action(title, intent);
                }

                public Action Build() => action;
            }
        }

        public class Builder : Java.Lang.Object
        {
            string title, text;
            PendingIntent contentIntent;

            public Builder(Context context, string channelId)
            {
            }

            public IList<Action> MActions { get; } = new List<Action>();

            public Builder AddAction(Action action) { MActions.Add(action); return this; }
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetVisibility(int visibility) => this;

            public Notification Build() => new Notification
            {
                ContentTitle = title,
                ContentText = text,
                ContentIntent = contentIntent,
                Actions = MActions.ToArray(),
            };
        }
    }
}

namespace AndroidX.Media.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class MediaStyle : AndroidX.Core.App.NotificationCompat.Style
        {
            public MediaStyle SetMediaSession(Android.Support.V4.Media.Session.MediaSessionCompat.Token token) => this;
            public MediaStyle SetShowActionsInCompactView(params int[] actions) => this;
        }
    }
}
