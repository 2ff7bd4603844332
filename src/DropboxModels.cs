/*
 * Plain data shapes for deserializing Dropbox account, team, sharing-policy and search JSON with
 * Newtonsoft.Json. Property names are written in snake_case to match the JSON keys directly, so
 * the only mapping attribute needed is for the ".tag" key, which isn't a legal C# identifier.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Music
{
    #region AccountType
    public class AccountType
    {
        /// <summary>
        /// Maps the ".tag" key that says which variant a tagged JSON value holds; the same
        /// attribute recurs on every tag property below.
        /// </summary>
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }
    #endregion

    #region RootInfo
    public class RootInfo
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
        public string root_namespace_id { get; set; }
        public string home_namespace_id { get; set; }
    }
    #endregion

    #region SharingPolicies
    public class SharedFolderMemberPolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class SharedFolderJoinPolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class SharedLinkCreatePolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class SharingPolicies
    {
        public SharedFolderMemberPolicy shared_folder_member_policy { get; set; }
        public SharedFolderJoinPolicy shared_folder_join_policy { get; set; }
        public SharedLinkCreatePolicy shared_link_create_policy { get; set; }
    }

    #endregion

    #region Team

    public class OfficeAddinPolicy
    {
        [JsonProperty(".tag")]
        public string tag { get; set; }
    }

    public class Team
    {
        public string id { get; set; }
        public string name { get; set; }
        public SharingPolicies sharing_policies { get; set; }
        public OfficeAddinPolicy office_addin_policy { get; set; }
    }
    #endregion

    #region Search

    public class Match
    {
        /// <summary>
        /// Each search match's metadata object is read into a DropboxSong.
        /// </summary>
        public DropboxSong metadata { get; set; }
    }

    #endregion
}
