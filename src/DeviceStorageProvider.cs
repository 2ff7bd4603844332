/*
 * Lists songs stored on the device and keeps the collection in step with them, through one shared
 * instance built by Create. Fetch asks the subclass for device songs, adds those whose ids are
 * new, deletes known ids no longer found, and saves only on change. Each song's id is its
 * retriever key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Uri = Android.Net.Uri;
using Android.OS;
using Java.Util;

namespace Music
{
    public abstract class DeviceStorageProvider : StorageProvider
    {
        public static readonly DeviceStorageProvider Instance = Create();

        public static new DeviceStorageProvider Create()
        {
            return new Music.D.AndroidDeviceStorageProvider();
        }

        public abstract bool ReadPermissionGranted { get; }
        public abstract Task<bool> RequestWritePermission(string uriRetriverKey, bool fromUser);

        protected DeviceStorageProvider() : base()
        {
        }

        public override string GetSongUniqueId(string uriRetrieverKey)
        {
            return uriRetrieverKey;
        }

        public override async Task Fetch(bool fromUser, OrdinalIgnoreCaseStringSet storageProviderSongUniqueIds)
        {
            var discoveredSongItems = await QueryDeviceSongs();

            // With no known ids the flag passed when adding is false. Example: known {a,b}, found
            // {b,c}: c is added, a deleted, then a save runs.
            var isVeryFirstScan = storageProviderSongUniqueIds.Count == 0;

            var weAdded = await CollectionData.Store.Instance.AddToCollection_Notify_NotSave_NotSync(discoveredSongItems.Where(k => !storageProviderSongUniqueIds.Contains(k.UniqueId)).ToArray(), !isVeryFirstScan);

            var weRemoved = StorageProvider.DeleteTheNoLongerThere(storageProviderSongUniqueIds, new OrdinalIgnoreCaseStringSet(discoveredSongItems.Select(k => k.UniqueId)));

            if (weAdded || weRemoved)
            {
                await CollectionData.Save(true, false);
            }
        }

        protected abstract Task<ICollection<SongItem>> QueryDeviceSongs();

        public override async Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download)
        {
            var resultCode = await StorageManager.Instance.ContentExists(uriRetrieverKey);
            // Any non-success code yields an empty URI, but the code itself is still returned to
            // the caller.
            var uri = resultCode == ResultCode.Success ? uriRetrieverKey : string.Empty;
            return new OperationResult<string>(resultCode, uri, string.Empty);
        }

        public override Task Delete(string uriRetriverKey, bool fromUser)
        {
            return StorageManager.Instance.ContentDelete(uriRetriverKey);
        }
    }
}
