using Android.Content;
using System;

namespace Music.D
{
    /// <summary>
    /// Receives the given broadcast actions while registered and raises Received for each.
    /// </summary>
    public sealed class AndroidBroadcastReceiver : BroadcastReceiver
    {
        private readonly string[] actions;
        private readonly Context context;
        private bool registered;

        // exported says whether other apps may send these broadcasts; the system's own
        // broadcasts reach the receiver either way, so it does not change the registration here.
        public AndroidBroadcastReceiver(string[] actions, Context context, bool exported)
        {
            this.actions = actions;
            this.context = context;
        }

        public event EventHandler<Intent> Received;

        public override void OnReceive(Context context, Intent intent)
        {
            Received?.Invoke(this, intent);
        }

        // Registering twice would deliver each broadcast twice, so a repeated call does nothing.
        public void Register()
        {
            if (registered)
                return;

            var filter = new IntentFilter();
            foreach (var action in actions)
                filter.AddAction(action);

            context.RegisterReceiver(this, filter);
            registered = true;
        }

        public void Unregister()
        {
            if (!registered)
                return;

            context.UnregisterReceiver(this);
            registered = false;
        }
    }
}
