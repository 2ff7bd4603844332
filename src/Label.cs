/*
 * Plain data holder whose lowercase properties mirror a serialized record with an id, a kind, a
 * username, permalinks and URL fields.
 */
namespace Music
{
    public class Label
    {
        public int id { get; set; }
        public string kind { get; set; }
        public string permalink { get; set; }
        public string username { get; set; }
        public string last_modified { get; set; }
        public string uri { get; set; }
        public string permalink_url { get; set; }
        public string avatar_url { get; set; }
    }
}
