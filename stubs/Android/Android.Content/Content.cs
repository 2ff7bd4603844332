// Plain stand-in of the Android API (Android.Content, Android.Content.PM, Android.Content.Res) for this build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    /// <summary>One process, one device: every context shares the folders, services, receivers and activity stack.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string WifiService = "wifi";
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

        /// <summary>The app's files folder: env ANDROID_FILES_DIR, default &lt;temp&gt;/music-app/files.</summary>
        public Java.IO.File FilesDir => Android.OS.Environment.Folder("ANDROID_FILES_DIR", "files");

        public Res.AssetManager Assets => new Res.AssetManager();
        public ContentResolver ContentResolver => new ContentResolver();

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        NotificationService => new NotificationManager(),
                        PowerService => new PowerManager(),
                        WifiService => new Android.Net.Wifi.WifiManager(),
                        _ => null,
                    };
                    systemServices[name] = service;
                }
                return service;
            }
        }

        /// <summary>The colour of a Resource.Color id as ARGB, read from values/colors.xml.</summary>
        public int GetColor(int id)
        {
            string name = Res.ResourceTable.GetName("Color", id);
            var doc = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "colors.xml"));
            // A name with no matching colour entry makes First throw InvalidOperationException in
            // this stub, where Android throws Resources.NotFoundException for an unknown colour
            // id.
            var value = doc.Root.Elements("color").First(e => (string)e.Attribute("name") == name).Value.Trim().TrimStart('#');
            return (int)Convert.ToUInt32(value.Length == 6 ? "FF" + value : value, 16);
        }

        public void StartActivity(Intent intent) => ActivityStack.Start(intent);
        public void StartService(Intent service) => ServiceRegistry.Start(service);
        /// <summary>
        /// The flags are ignored and nothing is returned in this stub, while Android's bindService
        /// returns whether the binding could be made.
        /// </summary>
        public void BindService(Intent service, IServiceConnection conn, Bind flags) => ServiceRegistry.Bind(service, conn);

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add((receiver, filter));
            }
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        /// <summary>Delivers OnReceive on the main thread to each receiver whose filter has the action.</summary>
        public void SendBroadcast(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                BroadcastReceiver[] targets;
                lock (receivers)
                {
                    // Only the action is compared in this stub, whereas an Android filter also
                    // tests an intent's categories, data and type before it matches.
                    targets = receivers.Where(r => r.Filter.actions.Contains(intent.Action)).Select(r => r.Receiver).Distinct().ToArray();
                }
                foreach (var receiver in targets)
                    receiver.OnReceive(this, intent);
            });
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        readonly Dictionary<string, int> extras = new Dictionary<string, int>();
        public Intent() { }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }

        /// <summary>Stand-in extra: the class the intent names.</summary>
        public Type ComponentType { get; }

        public void SetAction(string action) => Action = action;
        public void AddFlags(ActivityFlags flags) => Flags |= flags;
        public void SetFlags(ActivityFlags flags) => Flags = flags;
        public void PutExtra(string name, int value) => extras[name] = value;

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) ? v : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> actions = new List<string>();
        public void AddAction(string action) => actions.Add(action);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
    }

    public enum Bind
    {
        AutoCreate = 1,
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Answers MediaStore audio queries from the files of the device music folder.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Every argument is ignored in this stub: the uri, projection, selection and sort order do
        /// not narrow or order the rows, as they do on Android.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => Android.Provider.MediaStore.Audio.Media.QueryMusicFolder();
    }
}

namespace Android.Content.PM
{
    public enum ForegroundService
    {
        TypeMediaPlayback = 2,
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads the files of src/Assets, copied to the output folder as Assets/.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var info = new FileInfo(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
            if (!info.Exists)
                throw new Java.IO.FileNotFoundException(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(info.FullName), info.Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fd, long length)
        {
            FileDescriptor = fd;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// Always 0 in this stub because each asset is a separate file, whereas on Android the
        /// offset locates the asset inside the packaged app file.
        /// </summary>
        public long StartOffset => 0;
        public long Length { get; }
    }

    /// <summary>Stand-in extra: names and values of the ResourceConstant fields.</summary>
    public static class ResourceTable
    {
        static readonly Dictionary<(string, string), int> byName = new Dictionary<(string, string), int>();
        static readonly Dictionary<(string, int), string> byValue = new Dictionary<(string, int), string>();

        static ResourceTable()
        {
            foreach (var kind in typeof(_Microsoft.Android.Resource.Designer.ResourceConstant).GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    int value = (int)field.GetRawConstantValue();
                    byName[(kind.Name, field.Name)] = value;
                    byValue[(kind.Name, value)] = field.Name;
                }
            }
        }

        public static string GetName(string kind, int value) => byValue.TryGetValue((kind, value), out var name) ? name : null;
        public static int GetValue(string kind, string name) => byName[(kind, name)];
    }
}
