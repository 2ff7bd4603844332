using Plugin.MediaManager.Abstractions.Enums;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Plugin.MediaManager.Abstractions.Implementations
{
    /// <summary>
    /// The current track is held by reference; removing it makes the next (or first) current.
    /// </summary>
    public class MediaQueue : ObservableCollection<IMediaFile>, IMediaQueue
    {
        /// <summary>
        /// The order before shuffle; NowPlayingData reads it by reflection.
        /// </summary>
        private List<IMediaFile> unshuffledQueue;
        private IMediaFile current;
        private RepeatType repeat = RepeatType.RepeatAll;

        public int Index => current == null ? -1 : IndexOf(current);

        public IMediaFile Current => current;

        public bool IsShuffled
        {
            get => unshuffledQueue != null;
            set
            {
                if (value == IsShuffled) return;

                List<IMediaFile> order;
                if (value)
                {
                    unshuffledQueue = this.ToList();
                    // The current track leads the shuffled order; the rest follow at random.
                    order = this.Where(k => k != current).OrderBy(k => Random.Shared.Next()).ToList();
                    if (current != null) order.Insert(0, current);
                }
                else
                {
                    order = unshuffledQueue;
                    unshuffledQueue = null;
                }

                Items.Clear();
                foreach (var item in order) Items.Add(item);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsShuffled)));
            }
        }

        public RepeatType Repeat
        {
            get => repeat;
            set
            {
                if (value == repeat) return;
                repeat = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Repeat)));
            }
        }

        public void AddRange(IEnumerable<IMediaFile> items)
        {
            foreach (var item in items) Add(item);
        }

        public void SetIndexAsCurrent(int index) => current = this[index];

        public void SetTrackAsCurrent(IMediaFile item) => current = item;

        /// <summary>
        /// Inserts in order, in the queue and in the original order.
        /// </summary>
        public void InsertInOrder(IMediaFile item, bool descending, IComparer<IMediaFile> comparer)
        {
            Insert(OrderedIndex(this, item, descending, comparer), item);
            if (unshuffledQueue != null)
            {
                unshuffledQueue.Remove(item);
                unshuffledQueue.Insert(OrderedIndex(unshuffledQueue, item, descending, comparer), item);
            }
        }

        private static int OrderedIndex(IList<IMediaFile> list, IMediaFile item, bool descending, IComparer<IMediaFile> comparer)
        {
            int index = 0;
            while (index < list.Count && (descending ? -1 : 1) * comparer.Compare(list[index], item) <= 0) index++;
            return index;
        }

        protected override void InsertItem(int index, IMediaFile item)
        {
            // While shuffled, an item goes into the original order after the item it follows here.
            unshuffledQueue?.Insert(index == 0 ? 0 : unshuffledQueue.IndexOf(this[index - 1]) + 1, item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            unshuffledQueue?.Remove(item);
            base.RemoveItem(index);
            if (item == current)
            {
                current = Count == 0 ? null : this[index < Count ? index : 0];
            }
        }

        /// <summary>
        /// Clearing also leaves shuffle, so the next songs start in their own order.
        /// </summary>
        protected override void ClearItems()
        {
            current = null;
            base.ClearItems();
            if (unshuffledQueue != null)
            {
                unshuffledQueue = null;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsShuffled)));
            }
        }
    }
}
