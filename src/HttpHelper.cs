/*
 * Performs GET requests and folds every outcome into an OperationResult with the body as text, so
 * callers branch on a code instead of catching exceptions. Each failure logs the host and status
 * under the given source and returns an empty body.
 */
using System.Net;

namespace Music
{
    public static class HttpHelper
    {
        public static Task<OperationResult<string>> HttpGet(string url, string source = null, string urlFormat = null)
        {
            // Sends no If-Modified-Since header. The source argument is passed on for logging
            // only.
            return HttpGet((HttpWebRequest)WebRequest.Create(url), null, source);
        }

        /// <summary>
        /// A 304 is Success with ""; unreachable host: NoConnectivity; 401, 404: their codes; else Error.
        /// </summary>
        public static async Task<OperationResult<string>> HttpGet(HttpWebRequest request, DateTimeOffset? ifModifiedSince = null, string source = null, string host = null)
        {
            if (ifModifiedSince != null)
            {
                // A caller that sends this date must read an empty Success body as unchanged.
                request.IfModifiedSince = ifModifiedSince.Value.UtcDateTime;
            }

            try
            {
                // Continuations here may run on any thread, and nothing in this method touches the
                // UI.
                using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return new OperationResult<string>(ResultCode.Success, await reader.ReadToEndAsync().ConfigureAwait(false));
                }
            }
            catch (WebException e)
            {
                // A failure with no HTTP response, such as a timeout or a DNS error, gives a null
                // status and falls past the switch.
                var status = (e.Response as HttpWebResponse)?.StatusCode;
                Logger.LogDebug(source ?? nameof(HttpHelper), $"{request.RequestUri.Host}: {e.Status} {status}");
                // Only the status code is used, so the error response is disposed here.
                e.Response?.Dispose();
                switch (status)
                {
                    case HttpStatusCode.NotModified:
                        return new OperationResult<string>(ResultCode.Success, string.Empty);
                    case HttpStatusCode.Unauthorized:
                        return new OperationResult<string>(ResultCode.Unauthorized_401, string.Empty);
                    case HttpStatusCode.NotFound:
                        return new OperationResult<string>(ResultCode.NotFound_404, string.Empty);
                }

                // The host counts as unreachable if either the WebException status or an inner
                // HttpRequestException's error kind says so. Anything else, such as a 500, becomes
                // Error.
                bool unreachable = e.Status == WebExceptionStatus.NameResolutionFailure || e.Status == WebExceptionStatus.ConnectFailure
                    || e.InnerException is HttpRequestException { HttpRequestError: HttpRequestError.NameResolutionError or HttpRequestError.ConnectionError };
                return new OperationResult<string>(unreachable ? ResultCode.NoConnectivity : ResultCode.Error, string.Empty);
            }
            catch (Exception e)
            {
                // Any other exception is logged in full and reported as Error.
                Logger.LogException(e);
                return new OperationResult<string>(ResultCode.Error, string.Empty);
            }
        }
    }
}
