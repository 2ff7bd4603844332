/*
 * Fetches search suggestions from the Bing suggestions endpoint for a typed query and wraps them
 * in an OperationResult. The access key comes from the shared app settings. With no key, no
 * request is made and the result stays Error with an empty list. After a successful HTTP GET, the
 * JSON body is deserialized and only the queries from the first suggestion group are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Music
{
    public class BingAutoCompleteProvider : OnlineAutoCompleteProvider
    {
        const string FormatUrl = "https://api.cognitive.microsoft.com/bing/v7.0/suggestions/?q={0}";

        protected override async Task<OperationResult<ICollection<string>>> GetSuggestions(string requestedQuery)
        {
            ICollection<string> result = Array.Empty<string>();
            ResultCode code = ResultCode.Error;

            string accessKey = AppSettingsData.Store.Instance.AppConfig.BingAutosuggestAccessKey;
            if (!String.IsNullOrEmpty(accessKey))
            {
                var url = String.Format(FormatUrl, Uri.EscapeDataString(requestedQuery));
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Headers["Ocp-Apim-Subscription-Key"] = accessKey;

                var operation = await HttpHelper.HttpGet(req).ConfigureAwait(false);
                if (operation.Code != ResultCode.Success)
                {
                    code = operation.Code;
                }
                else
                {
                    var acResult = CommonUtilities.ReadToObject<BingAutoCompleteResult>(operation.Result);
                    // A body that parses but has no groups or no suggestions leaves the code at
                    // Error with an empty list.
                    var searches = acResult?.suggestionGroups?.FirstOrDefault()?.searchSuggestions;
                    if (searches != null)
                    {
                        result = searches.Select(k => k.query).ToList();
                        code = ResultCode.Success;
                    }
                }
            }

            return new OperationResult<ICollection<string>>(code, result);
        }
    }
}
