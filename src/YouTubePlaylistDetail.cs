/*
 * Plain deserialization classes for JSON responses, with lowercase or snake_case property names
 * that match the JSON keys. The nullable booleans in SharingInfo keep an absent key
 * distinguishable from false.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Music
{
    public class MatchType
    {
        /// <summary>
        /// Maps the JSON key ".tag", which is not a valid C# identifier, onto tag.
        /// </summary>
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class Field
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class PropertyGroup
    {
        public string template_id { get; set; }
        public List<Field> fields { get; set; }
    }

    public class SharingInfo
    {
        public bool read_only { get; set; }
        public string parent_shared_folder_id { get; set; }
        public string modified_by { get; set; }
        public bool? traverse_only { get; set; }
        public bool? no_access { get; set; }
    }

    public class PageInfo
    {
        public int totalResults { get; set; }
        public int resultsPerPage { get; set; }
    }

    public class Localized
    {
        public string title { get; set; }
        public string description { get; set; }
    }

    public class YouTubePlaylistDetailContentDetails
    {
        public string videoId { get; set; }
        public string videoPublishedAt { get; set; }
    }

}
