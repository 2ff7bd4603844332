/*
 * Keeps a playlist's display texts and its song collection for data binding; every text setter
 * goes through Set, which raises PropertyChanged only on a real change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Music
{
    public class PlaylistItem : INotifyPropertyChanged
    {
        string name, description, songExample, coverArtUri;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get => name; set => Set(ref name, value); }

        public string Description { get => description; set => Set(ref description, value); }

        public string SongExample { get => songExample; set => Set(ref songExample, value); }

        public string CoverArtUri { get => coverArtUri; set => Set(ref coverArtUri, value); }

        public ObservableCollection<SongItem> Songs { get; } = new();

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property, so setting Name reports
        /// "Name"; assigning an equal string raises nothing, because strings compare by value.
        /// </summary>
        void Set(ref string field, string value, [CallerMemberName] string propertyName = null)
        {
            if (field != value)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
