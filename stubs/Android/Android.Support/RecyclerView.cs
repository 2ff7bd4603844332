// Plain stand-in of the Android API (Android.Support.V7.Widget: RecyclerView, CardView) for this build.
using System;
using System.Collections.Generic;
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
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        Adapter adapter;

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

        public void SetLayoutManager(LayoutManager layout) { }
        public void ScrollToPosition(int position) { }

        internal void Rebuild()
        {
            foreach (var holder in holders)
            {
                RemoveView(holder.ItemView);
                holder.Position = -1;
            }
            holders.Clear();
            for (int i = 0; adapter != null && i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, 0);
                holder.Position = i;
                holders.Add(holder);
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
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
            internal int Position = -1;
            public int AdapterPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> RecyclerViews = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }

            void Each(Action<RecyclerView> change)
            {
                foreach (var view in RecyclerViews.ToArray())
                    view.Notify(change);
            }

            public void NotifyDataSetChanged() => Each(v => v.Rebuild());

            public void NotifyItemChanged(int position) => Each(v =>
            {
                if (position < v.holders.Count)
                    v.adapter.OnBindViewHolder(v.holders[position], position);
            });
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
    }
}
