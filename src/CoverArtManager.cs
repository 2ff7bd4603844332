/*
 * Finds a cover image address for a song query by going through Wikipedia in two HTTP steps.
 * GetCoverArtUri calls GetWikiImage, which first runs an opensearch for the query plus a " song"
 * suffix to get the top article link. It then downloads that article page and pulls the Open Graph
 * image address out of its HTML. The outcome is wrapped in an OperationResult and logged under
 * this class's name.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Music
{
    public class CoverArtManager
    {
        /// <summary>
        /// Single placeholder for the escaped search text; limit=1 asks for at most one match, and
        /// the same string is passed to HttpHelper as urlFormat.
        /// </summary>
        private const string FormatUrlWiki = "https://en.wikipedia.org/w/api.php?action=opensearch&search={0}&limit=1&namespace=0";

        private const string SuffixKeywordWiki = " song";

        /// <summary>
        /// Shared instance; the class keeps only constants, so one instance can serve every caller.
        /// </summary>
        public static readonly CoverArtManager Instance = new CoverArtManager();

        public static void LogEvent(string source)
        {
            Logger.LogDebug(nameof(CoverArtManager), source);
        }

        /// <summary>
        /// Success only when a non-empty address came back; any failure becomes Error with an empty
        /// string, so callers can't tell a network failure from a missing match.
        /// </summary>
        public async Task<OperationResult<string>> GetCoverArtUri(string requestedQuery)
        {
            string wikiUri = await this.GetWikiImage(requestedQuery).ConfigureAwait(false);

            if (!string.IsNullOrEmpty(wikiUri))
            {
                LogEvent("Wiki");

                return new OperationResult<string>(ResultCode.Success, wikiUri);
            }

            LogEvent("None");

            return new OperationResult<string>(ResultCode.Error, string.Empty);
        }

        private async Task<string> GetWikiImage(string requestedQuery)
        {
            string result = string.Empty;

            string url = string.Empty;
            // Example: query "Yesterday" becomes "Yesterday song" and is escaped to
            // "Yesterday%20song"; the suffix is appended before escaping so its space is encoded
            // too.
            OperationResult<string> operationResult = await HttpHelper.HttpGet(
                                                            string.Format(
                                                                FormatUrlWiki,
                                                                Uri.EscapeDataString(requestedQuery + SuffixKeywordWiki)),
                                                            source: nameof(CoverArtManager),
                                                            urlFormat: FormatUrlWiki)
                                                       .ConfigureAwait(false);

            if (operationResult.Code == ResultCode.Success)
            {
                JArray jsonArray = CommonUtilities.DeserializeJsonArray(operationResult.Result);

                // Opensearch returns a four-element array of query, titles, descriptions and
                // links; any other shape is ignored and leaves url empty.
                if (jsonArray != null && jsonArray.Count == 4)
                {
                    // Takes the first entry of the links element; null-conditional access and
                    // FirstOrDefault make an empty link list yield null instead of throwing.
                    JToken firstTokenLinks = jsonArray[3]?.FirstOrDefault();

                    // The pattern accepts only a string value, so a null or non-string token
                    // leaves url empty.
                    if ((firstTokenLinks as JValue)?.Value is string link && !string.IsNullOrEmpty(link))
                    {
                        url = link;
                    }
                }
            }

            if (!string.IsNullOrEmpty(url))
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                operationResult = await HttpHelper.HttpGet(
                        request,
                        source: nameof(CoverArtManager),
                        host: request.RequestUri.Host)
                    .ConfigureAwait(false);

                if (operationResult.Code == ResultCode.Success)
                {
                    string content = operationResult.Result;

                    if (!string.IsNullOrEmpty(content))
                    {
                        // Case-insensitive match on the exact prefix with property before content;
                        // a tag with the attributes reversed or single-quoted isn't found and the
                        // result stays empty.
                        int coverIndex = content.IndexOf(@"<meta property=""og:image"" content=""", StringComparison.OrdinalIgnoreCase);
                        if (coverIndex >= 0)
                        {
                            // Cuts the page just past the prefix so the image address starts at
                            // index 0.
                            content = content.Substring(coverIndex + @"<meta property=""og:image"" content=""".Length);

                            // The next double quote closes the content attribute; if none exists
                            // nothing is returned. Example: remaining text x.jpg" /> gives index 5
                            // and result "x.jpg".
                            coverIndex = content.IndexOf('"');
                            if (coverIndex >= 0)
                            {
                                result = content.Substring(0, coverIndex);
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
