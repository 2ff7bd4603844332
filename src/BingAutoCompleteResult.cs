/*
 * Plain property classes that mirror the JSON shape of a Bing suggestions response and are filled
 * by deserialization. Property names are lowercase to match the JSON keys.
 */
using System.Collections.Generic;

namespace Music
{
    public class BingAutoCompleteResult
    {
        public string _type { get; set; }
        public Instrumentation instrumentation { get; set; }
        public QueryContext queryContext { get; set; }
        /// <summary>
        /// The autocomplete provider reads only the first group's searchSuggestions, and from each
        /// suggestion only its query.
        /// </summary>
        public List<SuggestionGroup> suggestionGroups { get; set; }
    }

    public class Instrumentation
    {
        public string pingUrlBase { get; set; }
        public string pageLoadPingUrl { get; set; }
    }

    public class QueryContext
    {
        public string originalQuery { get; set; }
    }

    public class SearchSuggestion
    {
        public string url { get; set; }
        public string urlPingSuffix { get; set; }
        public string displayText { get; set; }
        public string query { get; set; }
        public string searchKind { get; set; }
    }

    public class SuggestionGroup
    {
        public string name { get; set; }
        public List<SearchSuggestion> searchSuggestions { get; set; }
    }
}
