/*
 * Immutable pair of a query string and whether the user typed it, set only through the
 * constructor.
 */
using System.Xml.Serialization;

namespace Music
{
    public struct Query
    {
        public Query(string value, bool fromUser)
        {
            Value = value;
            FromUser = fromUser;
        }

        public string Value { get; }

        // whether user has typed the query
        public bool FromUser { get; }
    }
}
