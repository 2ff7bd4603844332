/*
 * Keeps one object of type T per StorageInstance, loaded from an XML file in the app's files
 * directory the first time Instance is read and written back whole by SaveAsync. Loading is
 * guarded by a lock, and saving by a one-slot semaphore so saves run one at a time. A missing or
 * unreadable file yields a new T.
 */
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// One persisted object, loaded from its XML file on first use; then onLoaded runs.
    /// </summary>
    public class StorageInstance<T> where T : class, new()
    {
        /// <summary>
        /// One serializer for each T, shared by all instances and built on first use.
        /// </summary>
        private static readonly Lazy<XmlSerializer> serializer = new Lazy<XmlSerializer>(() => new XmlSerializer(typeof(T)));

        private readonly object loadLock = new object();
        private readonly SemaphoreSlim saveLock = new SemaphoreSlim(1, 1);
        private readonly Action<T> onLoaded;
        private readonly string fileName;
        private T instance;

        /// <param name="fileName">Null for the default, the type's name plus ".xml".</param>
        public StorageInstance(Action<T> onLoaded, string fileName = null)
        {
            this.onLoaded = onLoaded;
            this.fileName = fileName ?? typeof(T).Name + ".xml";
        }

        private string FilePath => Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, fileName);

        public T Instance
        {
            get
            {
                lock (loadLock)
                {
                    // Load never returns null, so onLoaded runs at most once per StorageInstance.
                    if (instance == null)
                    {
                        // Set before onLoaded, so onLoaded may reach Instance again.
                        instance = Load();
                        onLoaded?.Invoke(instance);
                    }

                    return instance;
                }
            }
        }

        public Task<T> GetInstanceAsync()
        {
            // The task is already completed, so any first load runs synchronously on the caller's
            // thread.
            return Task.FromResult(Instance);
        }

        /// <summary>
        /// Written to a temporary file first, so a failed write keeps the old one.
        /// </summary>
        public async Task SaveAsync()
        {
            var xml = new MemoryStream();
            // The object is serialized before the wait, so the saved content is its state when
            // SaveAsync was called.
            serializer.Value.Serialize(xml, Instance);
            string path = FilePath;
            await saveLock.WaitAsync().ConfigureAwait(false);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await File.WriteAllBytesAsync(path + ".tmp", xml.ToArray()).ConfigureAwait(false);
                // The true argument overwrites the previous file.
                File.Move(path + ".tmp", path, true);
            }
            finally
            {
                saveLock.Release();
            }
        }

        private T Load()
        {
            string path = FilePath;
            try
            {
                if (File.Exists(path))
                {
                    using (var stream = File.OpenRead(path))
                    {
                        return (T)serializer.Value.Deserialize(stream);
                    }
                }
            }
            catch (Exception e)
            {
                // A corrupt file is logged and falls through to a fresh T.
                Logger.LogException(e);
            }

            return new T();
        }
    }
}
