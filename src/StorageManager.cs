namespace Music
{
    /// <summary>
    /// Checks and deletes the device's files, named by a path or a file uri.
    /// </summary>
    public sealed class StorageManager
    {
        public static StorageManager Instance { get; } = new StorageManager();

        public Task<ResultCode> ContentExists(string uri)
        {
            return Task.FromResult(File.Exists(new Uri(uri).LocalPath) ? ResultCode.Success : ResultCode.DeviceStorageFileNotFound);
        }

        public Task ContentDelete(string uri)
        {
            File.Delete(new Uri(uri).LocalPath);
            return Task.CompletedTask;
        }
    }
}
