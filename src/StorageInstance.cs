using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// Holds one persisted object: loaded from its XML file in the app's files folder on first use
    /// (a new object when there is no file or it cannot be read), after which onLoaded runs once.
    /// </summary>
    public class StorageInstance<T> where T : class, new()
    {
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
            return Task.FromResult(Instance);
        }

        /// <summary>
        /// The object is serialised at the call, then written to a temporary file that replaces the
        /// old one, so a failed write leaves the previous file.
        /// </summary>
        public async Task SaveAsync()
        {
            var xml = new MemoryStream();
            serializer.Value.Serialize(xml, Instance);
            string path = FilePath;
            await saveLock.WaitAsync().ConfigureAwait(false);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await File.WriteAllBytesAsync(path + ".tmp", xml.ToArray()).ConfigureAwait(false);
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
                Logger.LogException(e);
            }

            return new T();
        }
    }
}
