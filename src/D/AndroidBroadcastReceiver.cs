using Android.Content;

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

        // exported does not matter to the system's broadcasts.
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

        // A repeated call does nothing.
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
