// Plain stand-in of the Android API (Android.Support.V7.Widget: RecyclerView, CardView) for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
    }

    /// <summary>Keeps one bound ViewHolder per row as its children (no recycling), rebinding on the adapter's Notify* calls.</summary>
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        Adapter adapter;
        LayoutManager layoutManager;

        public RecyclerView(Context context) : base(context) { }

        /// <summary>Stand-in extra: the bound rows in order.</summary>
        public IReadOnlyList<ViewHolder> Rows => holders;
        public Adapter GetAdapter() => adapter;

        public void SetAdapter(Adapter newAdapter)
        {
            if (adapter != null)
            {
                adapter.RecyclerViews.Remove(this);
                adapter.OnDetachedFromRecyclerView(this);
            }
            adapter = newAdapter;
            if (adapter != null)
            {
                adapter.RecyclerViews.Add(this);
                adapter.OnAttachedToRecyclerView(this);
            }
            Rebuild();
        }

        public LayoutManager GetLayoutManager() => layoutManager;
        public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;
        public void ScrollToPosition(int position) { }
        public void SmoothScrollToPosition(int position) { }

        internal void Rebuild()
        {
            foreach (var holder in holders.ToArray())
                Drop(holder);
            for (int i = 0; adapter != null && i < adapter.ItemCount; i++)
                Insert(i);
        }

        void Insert(int position)
        {
            var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
            holder.ItemViewType = adapter.GetItemViewType(position);
            holders.Insert(position, holder);
            Renumber();
            adapter.OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            AddView(holder.ItemView, position);
        }

        void Drop(ViewHolder holder)
        {
            holders.Remove(holder);
            RemoveView(holder.ItemView);
            holder.Position = NoPosition;
            Renumber();
        }

        void Renumber()
        {
            for (int i = 0; i < holders.Count; i++)
                holders[i].Position = i;
        }

        internal void Changed(int start, int count, Java.Lang.Object payload)
        {
            for (int i = start; i < start + count && i < holders.Count; i++)
            {
                if (holders[i].ItemViewType != adapter.GetItemViewType(i))
                {
                    Drop(holders[i]);
                    Insert(i);
                }
                else
                {
                    adapter.OnBindViewHolder(holders[i], i, payload == null ? new List<Java.Lang.Object>() : new List<Java.Lang.Object> { payload });
                }
            }
        }

        internal void Inserted(int start, int count)
        {
            for (int i = start; i < start + count; i++)
                Insert(i);
        }

        internal void Removed(int start, int count)
        {
            foreach (var holder in holders.Skip(start).Take(count).ToArray())
                Drop(holder);
        }

        internal void Moved(int from, int to)
        {
            var holder = holders[from];
            holders.RemoveAt(from);
            holders.Insert(to, holder);
            RemoveView(holder.ItemView);
            AddView(holder.ItemView, to);
            Renumber();
        }

        /// <summary>Runs a notify on the main thread and rebuilds all rows when the counts disagree (or when notified from another thread).</summary>
        internal void Notify(Action<RecyclerView> change)
        {
            if (!Looper.MainLooper.IsCurrentThread)
            {
                Looper.MainLooper.Post(Rebuild);
                return;
            }
            try
            {
                change(this);
            }
            catch (ArgumentOutOfRangeException) { }
            if (adapter != null && holders.Count != adapter.ItemCount)
                Rebuild();
        }

        /// <summary>Stand-in extra: the adapter side of a drag and drop (the host's move command calls it).</summary>
        public interface IDragDropAdapter
        {
            bool OnItemMove(int from, int to);
        }

        /// <summary>Not abstract here (the real one is), so a plain holder can be created for a row.</summary>
        public class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }
            internal int Position = NoPosition;
            public int AdapterPosition => Position;
            public int LayoutPosition => Position;
            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> RecyclerViews = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }

            void Each(Action<RecyclerView> change)
            {
                foreach (var view in RecyclerViews.ToArray())
                    view.Notify(change);
            }

            public void NotifyDataSetChanged() => Each(v => v.Rebuild());
            public void NotifyItemChanged(int position) => Each(v => v.Changed(position, 1, null));
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Each(v => v.Changed(position, 1, payload));
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Each(v => v.Changed(positionStart, itemCount, null));
            public void NotifyItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload) => Each(v => v.Changed(positionStart, itemCount, payload));
            public void NotifyItemInserted(int position) => Each(v => v.Inserted(position, 1));
            public void NotifyItemRemoved(int position) => Each(v => v.Removed(position, 1));
            public void NotifyItemMoved(int fromPosition, int toPosition) => Each(v => v.Moved(fromPosition, toPosition));
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}
