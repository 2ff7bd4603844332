/*
 * Base for search-box suggestions, with one shared instance, Current, that is a
 * BingAutoCompleteProvider. Suggest handles blank input itself and trims the rest before the
 * subclass's GetSuggestions runs.
 */
namespace Music
{
    public abstract class OnlineAutoCompleteProvider
    {
        public static readonly OnlineAutoCompleteProvider Current = new BingAutoCompleteProvider();

        /// <summary>
        /// A blank query gives no suggestions and no request.
        /// </summary>
        public Task<OperationResult<ICollection<string>>> Suggest(string query)
        {
            if (String.IsNullOrWhiteSpace(query))
            {
                return Task.FromResult(new OperationResult<ICollection<string>>(ResultCode.Success, Array.Empty<string>()));
            }

            // For example, "  rock " reaches GetSuggestions as "rock".
            return GetSuggestions(query.Trim());
        }

        protected abstract Task<OperationResult<ICollection<string>>> GetSuggestions(string requestedQuery);
    }
}
