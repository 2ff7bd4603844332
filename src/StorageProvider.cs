namespace Music
{
    public abstract class StorageProvider : IPlayableProvider
    {
        /// <summary>
        /// The provider a song names in StorageProviderName; null for songs no storage provider keeps.
        /// </summary>
        public static StorageProvider Get(string storageProviderName)
        {
            return storageProviderName == nameof(DeviceStorageProvider) ? DeviceStorageProvider.Instance : null;
        }

        public abstract string GetSongUniqueId(string uriRetrieverKey);

        /// <summary>
        /// Updates the library; the set holds the UniqueIds it has from this provider.
        /// </summary>
        public abstract Task Fetch(bool fromUser, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds);

        public abstract Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download);

        public abstract Task Delete(string uriRetrieverKey, bool fromUser);

        /// <summary>
        /// Removes from the library, without saving, the known songs the provider no longer has.
        /// </summary>
        protected static bool DeleteTheNoLongerThere(OrdinalIgnoreCaseStringSet known, OrdinalIgnoreCaseStringSet current)
        {
            return CollectionData.Store.Instance.DeleteFromCollection_Notify_NotSave(known.Where(k => !current.Contains(k))).Count > 0;
        }
    }
}
