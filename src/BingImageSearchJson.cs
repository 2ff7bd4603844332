/*
 * Deserialization shape holding a list of values, each with only a contentUrl string.
 */
using System.Collections.Generic;

namespace Music
{
    public class BingImageSearchJson
    {
        public List<Value> value { get; set; }
    }

    public class Value
    {
        public string contentUrl { get; set; }
    }
}
