/*
 * Runs playback as an Android foreground media service that other code reaches by binding rather
 * than starting. BindService returns an IServiceGetter whose task completes with the service
 * instance once Android connects the binding. Callers then use StartForeground_Wake_Wifi and
 * StopForeground_Wake_Wifi to enter and leave the foreground state. While in the foreground, the
 * service holds a partial wake lock, an optional screen-dim wake lock and a Wi-Fi lock, and it
 * listens for the audio-becoming-noisy broadcast so it can pause. Notification button taps arrive
 * as start commands and are handed to MediaSessionActionHandler.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using System;
using System.Threading.Tasks;

namespace Music.D
{
    [Service(Exported = false, ForegroundServiceType = ForegroundService.TypeMediaPlayback, Name = "named.AudioService")]
    [IntentFilter(new[] { MediaNotificationManager.ActionPlay,
                              MediaNotificationManager.ActionPause, MediaNotificationManager.ActionNext,
                              MediaNotificationManager.ActionPrevious,
                              MediaNotificationManager.ActionToggleFavorite,
                              MediaNotificationManager.ActionStop })]
    public class AudioService : Service
    {
        // Turns Android's callback-based binding into a Task. GetService hands out the task of
        // whichever completion source is current, and that task completes on the first
        // OnServiceConnected.
        private class ServiceConnection : Java.Lang.Object, IServiceConnection, IServiceGetter
        {
            public Task<AudioService> GetService() => tcs.Task;

            public void OnServiceConnected(ComponentName name, IBinder binder)
            {
                // OnBind always returns a ServiceBinder, so within this in-process binding the
                // cast yields the service object itself.
                var audioService = ((ServiceBinder)binder).Service;
                // TrySetResult is used so that a second connection callback on an already
                // completed source does not throw.
                tcs.TrySetResult(audioService);
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                Logger.LogDebugUnexpectedError(nameof(AudioService), nameof(OnServiceDisconnected));

                // Replacing the source makes later GetService calls wait for the next
                // reconnection. Callers that already hold the old task keep its completed result.
                tcs = new TaskCompletionSource<AudioService>();
            }

            private TaskCompletionSource<AudioService> tcs = new TaskCompletionSource<AudioService>();
        }


        // Carries the service instance to the bound client, so clients call its methods directly
        // instead of going through IPC.
        private class ServiceBinder : Binder
        {
            public ServiceBinder(AudioService service) => Service = service;

            public AudioService Service { get; }
        }

        // These locks are created on first acquire, stored in these fields and reused afterwards.
        // Each stays null until its first acquire.
        private PowerManager.WakeLock partialWakeLock;
        private PowerManager.WakeLock screenDimWakeLock;
        private WifiManager.WifiLock wifiLock;

        // Created on the first foreground start and kept for the life of the service. Each start
        // registers it and each stop unregisters it.
        private AndroidBroadcastReceiver audioNoisyReceiver;

        // Set right after StartForeground and cleared right after StopForeground.
        // MediaNotificationManager reads it through MediaSessionManager to decide whether to show
        // the stop button and whether a Stopped status may post a notification.
        public bool ServiceForegroundActive { get; private set; }

        // Each call creates a new connection and a new binding. Bind.AutoCreate creates the
        // service if it is not running. MediaSessionManager caches the returned getter, so in
        // practice this is bound once.
        public static IServiceGetter BindService()
        {
            var context = App.Instance.AppContext;
            var intent = new Intent(context, typeof(AudioService));
            var connection = new ServiceConnection();

            context.BindService(
                intent,
                connection,
                Bind.AutoCreate);

            return connection;
        }

        public override IBinder OnBind(Intent intent) => new ServiceBinder(this);

        public override void OnDestroy()
        {
            Logger.LogDebugUnexpectedError(nameof(AudioService), nameof(OnDestroy));

            // The locks are released and the receiver unregistered here because the service can be
            // destroyed while still foreground, without passing through StopForeground_Wake_Wifi.
            ToggleWakeAndWifi(false, false, false);
            audioNoisyReceiver?.Unregister();
            audioNoisyReceiver = null;

            base.OnDestroy();
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            // Notification actions reach the service here because CreateAction builds
            // PendingIntent.GetService intents aimed at this service. The intent can be null, so
            // the action passed on may be null.
            MediaSessionActionHandler.HandleNotificationActions(intent?.Action);

            return base.OnStartCommand(intent, flags, startId);
        }

        // Acquires the locks first, then enters the foreground, sets the flag and registers the
        // noisy-audio receiver.
        public void StartForeground_Wake_Wifi(int id, Notification notification, bool acquireScreenDim)
        {
            // The partial and Wi-Fi locks are always requested. Passing false for screen-dim
            // releases a screen-dim lock left over from an earlier call.
            ToggleWakeAndWifi(true, acquireScreenDim, true);

            StartForeground(id, notification);
            ServiceForegroundActive = true;

            if (audioNoisyReceiver == null)
            {
                audioNoisyReceiver = new AndroidBroadcastReceiver(
                    new[] { Android.Media.AudioManager.ActionAudioBecomingNoisy },
                    App.Instance.AppContext,
                    false);

                // When audio output is about to become noisy, for example because headphones were
                // unplugged, playback is paused through the NowPlayingData store.
                audioNoisyReceiver.Received += (s, e) => NowPlayingData.Store.Instance.Pause(true, true, "AudioBecomingNoisy");
            }

            audioNoisyReceiver.Register();
        }

        public void StopForeground_Wake_Wifi(bool removeNotification)
        {
            ToggleWakeAndWifi(false, false, false);

            // StopNotifications passes true, which removes the notification. With false, the
            // notification stays visible but no longer keeps the service in the foreground.
            StopForeground(removeNotification);
            ServiceForegroundActive = false;

            audioNoisyReceiver?.Unregister();
        }

        // Each flag independently acquires or releases its own lock. A call with all three false
        // therefore releases every held lock.
        private void ToggleWakeAndWifi(bool partial, bool screenDim, bool wifi)
        {
            if (partial)
            {
                // If we don't put the CPU to sleep, it will be in a fully
                // awake state and battery will be quickly drained.

                // So we use a partial wake lock to keep the CPU going, while
                // the screen itself can turn off:
                AcquireWakeLock(ref partialWakeLock, WakeLockFlags.Partial);
            }
            else
                ReleaseWakeLock(ref partialWakeLock);

            if (screenDim)
            {
                // If we don't keep the screen on, everything gets deactivated
                // and the CPU goes to sleep even in Partial mode.

                // So we override that behavior by keeping the screen on, but
                // dimming it.
                AcquireWakeLock(ref screenDimWakeLock, WakeLockFlags.ScreenDim);
            }
            else
                ReleaseWakeLock(ref screenDimWakeLock);

            // We need to keep the Wifi alive if we are doing any sort of networking during
            // sleep to ensure the process isn't terminated during sleep:
            if (wifi)
                AcquireWifiLock();
            else
                ReleaseWifiLock();
        }

        // Takes the lock by ref so that a lock created lazily here is stored back into the
        // caller's field. The IsHeld check means repeated starts acquire the lock only once.
        private static void AcquireWakeLock(ref PowerManager.WakeLock wakeLock, WakeLockFlags flags)
        {
            try
            {
                if (wakeLock == null)
                {
                    var powerManager = App.Instance.GetService<PowerManager>(Context.PowerService);

                    wakeLock = powerManager.NewWakeLock(flags, nameof(MediaNotificationManager));
                }

                if (!wakeLock.IsHeld)
                    wakeLock.Acquire();
            }
            catch (Java.Lang.RuntimeException ex)
            {
                // Java runtime failures are logged and swallowed, so playback continues without
                // the lock.
                Logger.LogException(ex);
            }
        }

        private static void ReleaseWakeLock(ref PowerManager.WakeLock wakeLock)
        {
            try
            {
                // A null lock was never created, so there is nothing to release.
                if (wakeLock?.IsHeld == true)
                    wakeLock.Release();
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }

        private void AcquireWifiLock()
        {
            try
            {
                if (wifiLock == null)
                {
                    var wifiManager = App.Instance.GetService<WifiManager>(Context.WifiService);

                    // Uses a full-mode Wi-Fi lock with the same tag as the wake locks. It is
                    // created once and reused.
                    wifiLock = wifiManager.CreateWifiLock(WifiMode.Full, nameof(MediaNotificationManager));
                }

                if (!wifiLock.IsHeld)
                    wifiLock.Acquire();
            }
            catch (Java.Lang.RuntimeException ex)
            {
                // As with the wake locks, a failure is logged and playback continues without the
                // Wi-Fi lock.
                Logger.LogException(ex);
            }
        }

        private void ReleaseWifiLock()
        {
            try
            {
                if (wifiLock?.IsHeld == true)
                    wifiLock.Release();
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
