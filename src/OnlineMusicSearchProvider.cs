/*
 * Base for online song search providers, plus the static entry point that runs a query across the
 * enabled ones. PerformSearch keeps the providers whose class name appears in the configured
 * SearchProviders list. It runs their searches concurrently and merges the results into one array.
 * Any success makes the merged result Success; failing that, any NoConnectivity is returned in
 * place of Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppSettingsData;

namespace Music
{
    public abstract class OnlineMusicSearchProvider : IPlayableProvider
    {
        public static readonly OnlineMusicSearchProvider[] AllProviders = new OnlineMusicSearchProvider[]
        {
            new SoundCloudProvider(),
            new JamendoProvider(),
        };

        public abstract string GetSongUniqueId(string uriRetrieverKey);

        public abstract Task<OperationResult<List<DiscoveredSongItem>>> Search(string query);

        public abstract Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser);

        /// <summary>
        /// The download flag is ignored; this overload forwards to the two-argument one.
        /// </summary>
        public Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download) => GetPlayUri(uriRetrieverKey, fromUser);

        public static async Task<OperationResult<DiscoveredSongItem[]>> PerformSearch(string query)
        {
            ResultCode resultCode = ResultCode.Error;
            DiscoveredSongItem[] songs = Array.Empty<DiscoveredSongItem>();
            var providers = AllProviders.Where(k =>
            {
                string name = k.GetType().Name; // HAX !!! this is so wrong, but not much else...
                return AppSettingsData.Store.Instance.AppConfig.SearchProviders.ContainsIgnoreCase(name);
            });

            // With no enabled provider, the result is Error with an empty array.
            if (providers.Any())
            {
                var operationSearches = await Task.WhenAll(providers.Select(k => k.Search(query))).ConfigureAwait(false);
                if (operationSearches.Any(k => k.Code == ResultCode.Success)) resultCode = ResultCode.Success;
                else if (operationSearches.Any(k => k.Code == ResultCode.NoConnectivity)) resultCode = ResultCode.NoConnectivity;

                // Max throws on an empty sequence; the Any() check above ensures at least one
                // search result here.
                int maxCount = operationSearches.Select(k =>
                {
                    return k.Result.Count;
                }).Max();

                // ResetOrderingKey is called round-robin across providers. For results A with 2
                // songs and B with 3 songs, the calls go A0, B0, A1, B1, B2.
                for (int i = 0; i < maxCount; i++)
                {
                    foreach (var search in operationSearches)
                    {
                        if (i < search.Result.Count)
                        {
                            search.Result[i].ResetOrderingKey();
                        }
                    }
                }

                songs = operationSearches.SelectMany(k => k.Result).ToArray();
            }

            return new OperationResult<DiscoveredSongItem[]>(resultCode, songs);
        }
    }
}
