/*
 * Holds the state of one picker wheel: fling scroller, velocity tracker, scroll offsets, row
 * holders, view caches and the bound item collection with its selection. Setting Items cancels
 * Cancellation, resets the selection to -1 and moves the collection-changed handler to the new
 * collection. When that collection changes, the selection is clamped into range, every holder is
 * marked pending and ItemsChanged runs. Layout and the ItemAlign setter both recompute TextX, and
 * Dispose cancels, recycles the tracker and unsubscribes.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using Valvonix.WheelPickerCore;

namespace WheelPickerSupport
{
    internal sealed class WheelPickerState : IDisposable
    {
        public int WheelIndex;
        // 惯性滚动工具
        public readonly OverScroller Scroller;
        // 手指滑动速度测量
        public readonly VelocityTracker Velocity;

        /// <summary>
        /// Must be assigned before a bound observable collection changes, because
        /// ItemsOnCollectionChanged invokes it without a null check.
        /// </summary>
        public Action ItemsChanged;

        public CancellationTokenSource Cancellation = new CancellationTokenSource();

        public int MinOffset;
        public int MaxOffset;

        public float ScrollOffset;
        public float ItemHeight;
        public bool HasOwnItemHeight;
        public Valvonix.WheelPicker.ItemHolder[] WheelItems { get; private set; }

        private WheelItemAlign _itemAlign;
        public WheelItemAlign ItemAlign
        {
            get => _itemAlign;
            set
            {
                _itemAlign = value;
                SetItemAlign();
            }
        }
        public WheelItemAlign ContentAlign { get; set; }
        private int selectedIndex;

        private IReadOnlyCollection<object> items;
        public Dictionary<int, View> ActiveViews { get; } = new Dictionary<int, View>();
        public Stack<View> RecycledViews { get; } = new Stack<View>();


        public Rect ViewBounds { get; } = new Rect();
        public Rect ContentBounds { get; } = new Rect();

        public float TextX { get; private set; }
        public float CenterX { get; private set; }
        public bool IsCircular { get; set; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Clamps into [0, Count-1]: with 10 items, 12 becomes 9 and -3 becomes 0. With an
                // empty collection, Min gives -1 and Max then gives 0. Items must be set first,
                // because a null collection throws here.
                var index = Math.Min(value, items.Count - 1);
                index = Math.Max(index, 0);

                selectedIndex = index;
                LastSelectedIndex = index;
            } 
        }

        public int LastSelectedIndex { get; private set; }
        public IReadOnlyCollection<object> Items
        {
            get => items;
            set => SetItems(value);
        }
        /// <summary>
        /// Reads as 0 while no collection is bound.
        /// </summary>
        public int Count => Items?.Count ?? 0;

        public WheelPickerState(Context context, int itemCount)
        {
            Scroller = new OverScroller(context);
            // The tracker comes from a pool, so Dispose returns it with Recycle and the object
            // must not be used afterwards.
            Velocity = VelocityTracker.Obtain();
            CreateWheelItems(itemCount);
        }

        public void CreateWheelItems(int count)
        {
            // Replaces the whole array with fresh holders, so any state held by the previous
            // holders is dropped.
            WheelItems = new Valvonix.WheelPicker.ItemHolder[count];
            for (var i = 0; i < count; i++)
                WheelItems[i] = new Valvonix.WheelPicker.ItemHolder();

        }

        public bool IsValidIndex(int index)
        {
            return items != null && index >= 0 && index < items.Count;
        }

        public void Dispose()
        {
            Cancellation.Cancel();
            Velocity.Recycle();
            if (items is INotifyCollectionChanged notifyCollectionChanged)
                notifyCollectionChanged.CollectionChanged -= ItemsOnCollectionChanged;
        }

        private void SetItems(IReadOnlyCollection<object> newItems)
        {
            // The check is by reference: assigning the same collection again keeps the current
            // selection and subscription.
            if (items == newItems)
                return;

            Cancellation.Cancel();

            // A selection of -1 means nothing is selected until a caller sets SelectedIndex or the
            // collection raises a change.
            LastSelectedIndex = -1;
            selectedIndex = -1;
            if (items is INotifyCollectionChanged oldNotifyCollectionChanged)
                oldNotifyCollectionChanged.CollectionChanged -= ItemsOnCollectionChanged;

            items = newItems;

            if (items is INotifyCollectionChanged newNotifyCollectionChanged)
                newNotifyCollectionChanged.CollectionChanged += ItemsOnCollectionChanged;
        }

        private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores events from a collection that is no longer bound.
            if (sender != items)
                return;

            var newCount = items?.Count ?? 0;
            // If LastSelectedIndex is 7 and the list shrinks to 5 items, the selection becomes 4.
            // If the list is emptied, the target is -1, which the setter clamps to 0. A -1 left by
            // SetItems is also raised to 0 here.
            if (LastSelectedIndex >= newCount)
            {
                LastSelectedIndex = newCount - 1;
                SelectedIndex = LastSelectedIndex;
            }
            else
            {
                SelectedIndex = LastSelectedIndex;    
            }

            // Rows are laid out again at the next draw, since an item in view may have changed.
            foreach (var holder in WheelItems)
                holder.SetPending(true);

            ItemsChanged();
        }

        /// <summary>
        /// Layout must run before alignment matters, since TextX is derived from ViewBounds and
        /// CenterX.
        /// </summary>
        public void Layout(Rect viewBounds, Rect contentBounds)
        {
            ViewBounds.Set(viewBounds);
            // CenterX must be set before SetItemAlign, since the centred case copies it.
            CenterX = ViewBounds.CenterX();

            ContentBounds.Set(contentBounds);
            SetItemAlign();
        }

        /// <summary>
        /// Left and Right alignment anchor TextX to the matching edge of ViewBounds, and every
        /// other value centres it.
        /// </summary>
        private void SetItemAlign()
        {
            switch (_itemAlign)
            {
                case WheelItemAlign.Left:
                    TextX = ViewBounds.Left;
                    break;
                case WheelItemAlign.Right:
                    TextX = ViewBounds.Right;
                    break;
                default:
                    TextX = CenterX;
                    break;
            }
        }
    }
}
