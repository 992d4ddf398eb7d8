// Stands in for AndroidX.RecyclerView.Widget: a list that, when its adapter is set or notified, creates and
// binds a holder for every item at once, so each row exists as a child view (nothing is recycled).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    [Register("androidx.recyclerview.widget.RecyclerView")]
    public partial class RecyclerView : ViewGroup
    {
        private Adapter adapter;
        private LayoutManager layoutManager;
        private bool binding;
        private bool again;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Views.Remove(this);
            this.adapter = adapter;
            adapter?.Views.Add(this);
            Bind();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
        }

        public LayoutManager GetLayoutManager()
        {
            return layoutManager;
        }

        internal override ViewGroup.LayoutParams NewParams(ViewGroup.LayoutParams source)
        {
            return new LayoutParams(source);
        }

        internal override bool Fits(ViewGroup.LayoutParams p)
        {
            return p is LayoutParams;
        }

        /// <summary>Rebuilds every row: off the UI thread this is queued there, and a notify during binding binds again after.</summary>
        internal void Bind()
        {
            if (!StandIn.Runtime.IsUiThread)
            {
                StandIn.Runtime.Post(Bind);
                return;
            }
            if (binding)
            {
                again = true;
                return;
            }
            binding = true;
            try
            {
                do
                {
                    again = false;
                    RemoveAllViews();
                    for (int i = 0; adapter != null && i < adapter.ItemCount; i++)
                    {
                        var holder = adapter.OnCreateViewHolder(this, 0);
                        adapter.OnBindViewHolder(holder, i);
                        AddView(holder.ItemView);
                    }
                }
                while (again);
            }
            finally
            {
                binding = false;
            }
        }

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Views = new List<RecyclerView>();

            protected Adapter()
            {
            }

            public abstract int ItemCount { get; }

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public void NotifyDataSetChanged()
            {
                foreach (var view in Views.ToArray())
                {
                    view.Bind();
                }
            }

            /// <summary>
            /// Unlike RecyclerView, which rebinds only the changed, inserted or removed rows, each
            /// of these notifications rebuilds every row through NotifyDataSetChanged.
            /// </summary>
            public void NotifyItemChanged(int position)
            {
                NotifyDataSetChanged();
            }

            public void NotifyItemRangeInserted(int positionStart, int itemCount)
            {
                NotifyDataSetChanged();
            }

            public void NotifyItemRemoved(int position)
            {
                NotifyDataSetChanged();
            }
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView), "itemView may not be null");
            }

            public View ItemView { get; }
        }

        public abstract partial class LayoutManager : Java.Lang.Object
        {
            /// <summary>
            /// Scrolling does nothing in this stub, whereas a real LinearLayoutManager brings the
            /// item at the position into view.
            /// </summary>
            public virtual void ScrollToPosition(int position)
            {
            }
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }
        }
    }

    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        /// <summary>
        /// Orientation and reverseLayout are ignored here, whereas the library lays rows out
        /// horizontally or in reverse when asked.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
        }
    }

    public partial class GridLayoutManager : LinearLayoutManager
    {
        /// <summary>
        /// spanCount is ignored, so rows are not arranged in columns as GridLayoutManager arranges
        /// them.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
        }
    }
}
