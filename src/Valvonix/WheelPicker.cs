/*
 * Shows one or more vertical wheels side by side and lets the user spin each one to pick a value.
 * Each wheel has a WheelPickerState holding its items, selected index, scroll offset, scroller and
 * view caches. ItemsSourceMulti builds those states, either from an array resource at construction
 * or from the ItemsSource setters. OnLayout splits the content width among the wheels and derives
 * the item height. OnDraw turns each wheel's scroll offset into loop indices, lays out its row
 * holders (on a cylinder when curved) and draws every item twice, clipped outside and inside the
 * selection band. On release, a touch starts a fling or snap on the touched wheel's Scroller and
 * runs StartScrolling on a worker thread. That loop animates the offset, snaps to an item, stores
 * the selection and posts the change event and command to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using WheelPickerSupport;
using Valvonix.WheelPickerCore;

namespace Valvonix {
	/// <summary>WheelPicker, also known as WheelView, is able to display a list of data in a spinning wheel style.</summary>
	[Register("valvonix.WheelPicker"), DesignTimeVisible(true)]
	public class WheelPicker : View, INotifyPropertyChanged {
		public const string LogTag = "WheelPicker";

		/// <summary>
		/// When true, the layout and scrolling steps write debug logs, and DrawText outlines each
		/// item's bounds and centre line over the drawn views.
		/// </summary>
		[BrowsableAttribute(true)]
		public bool EnableTrace { get; set; }

		/// <summary>
		/// A space-separated list read in OnLayout. Plain numbers are widths in dp. Tokens ending
		/// with the DimensionText.p() suffix are weights. The DimensionText.P() token means the
		/// width of the wheel's widest text. Null or blank splits the width evenly.
		/// </summary>
		[BrowsableAttribute(true)]
		public string? ItemWidths { get; set; }

		#region events
		/// <summary>
		/// Event raised when SelectedItemIndex or SelectedItemsIndex is changed
		/// </summary>
		public event EventHandler<WheelChangedEventArgs>? SelectedItemIndexChanged;

		/// <summary>
		/// Raised only from the SelectedItemIndex and SelectedItemsIndex setters, and only when a
		/// value actually changes. Selections made by touch or Spin raise SelectedItemIndexChanged
		/// instead.
		/// </summary>
		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Command to be executed whenever SelectedItemsIndex or SelectedItemIndex is changed
		/// Parameter is a Tuple&lt;int wheelIndex, int newIndex, IList&lt;int> selectedItemsIndex>
		/// </summary>
		[BrowsableAttribute(true)]
		public ICommand? SelectedItemIndexChangedCommand { get; set; }
		#endregion

		#region Private

		/// <summary>
		/// _itemIndexArray holds one spare row above and one below the visible rows, so OnDraw can
		/// look up visibleItemCount + 2 loop indices per wheel.
		/// </summary>
		private const int SpareRowCount = 2;
		/// <summary>
		/// Circular wheels put item 0 at this loop index, so scrolling either way stays far from
		/// loop index 0. The upper scroll limit of a circular wheel uses loop index 20000, twice
		/// this value.
		/// </summary>
		private const int MiddleLoopIndex = 10000;
		/// <summary>
		/// Threshold that StartScrolling compares against before it recentres a circular wheel on
		/// the loop at MiddleLoopIndex.
		/// </summary>
		private const int HalfLoopIndex = 5000;
		/// <summary>
		/// LayoutItem clamps the curve angle to ±HalfPi radians, so rows never rotate past edge-on.
		/// </summary>
		private const double HalfPi = Math.PI / 2;

		/// <summary>
		/// One state per column, in left-to-right order. The position in this list is the wheel
		/// index used by the templates, the events and the per-wheel settings.
		/// </summary>
		private readonly List<WheelPickerState> Wheels = new List<WheelPickerState>();

		/// <summary>
		/// Scratch array refilled by OnDraw for each wheel, holding the item index of each row or
		/// -1. IsRecyclable also reads it. The VisibleItemCount setter reallocates it.
		/// </summary>
		private int[] _itemIndexArray = new int[0];

		/// <summary>Gets the wheel count</summary>
		public int WheelsCount => Wheels.Count;

		/// <summary>
		/// Holds the item font and size. It is used for font metrics and text measurement, and it
		/// is copied into _paintTest at the start of every draw.
		/// </summary>
		private readonly Paint _paintText = new Paint(PaintFlags.AntiAlias | PaintFlags.Dither | PaintFlags.LinearText);
		/// <summary>
		/// Scratch paint for selection lines, the rotated label and trace overlays. It is reset
		/// from _paintText after the label changes it.
		/// </summary>
		private readonly Paint _paintTest = new Paint();
		/// <summary>
		/// The camera and the two matrices build the curve transform in LayoutItem. _matrixRotate
		/// ends up holding the combined rotation and depth transform.
		/// </summary>
		private readonly Camera _camera = new Camera();
		private readonly Matrix _matrixRotate = new Matrix();
		private readonly Matrix _matrixDepth = new Matrix();
		/// <summary>
		/// Set by CalculateDrawnSelectionLines. _rectCurrentItemArea spans from the top line's top
		/// to the bottom line's bottom and is the selection band used to clip items.
		/// </summary>
		private readonly RectF _rectSelectionTop = new RectF();
		private readonly RectF _rectSelectionBottom = new RectF();
		private readonly RectF _rectCurrentItemArea = new RectF();
		private readonly RectF _rectTestForVisibility = new RectF();
		/// <summary>
		/// The view's local bounds minus padding, set in OnLayout. All wheel slots lie inside it.
		/// </summary>
		private readonly Rect _contentRect = new Rect();
		private readonly RectF _tempRectF = new RectF();
		/// <summary>
		/// Receives the inverse of the canvas matrix in DrawText, so the selection band can be
		/// mapped into an item view's local coordinates.
		/// </summary>
		private readonly Matrix _matrixT = new Matrix();

		/// <summary>
		/// Font height, Bottom minus Top of the font metrics. OnMeasure starts from this as the row
		/// height.
		/// </summary>
		private float _itemTextHeightComputedFromFont;
		/// <summary>
		/// Shared row height for wheels without their own height. OnMeasure sets it from the font,
		/// then MustComputeRectStuff replaces it with content height divided by the visible count.
		/// </summary>
		private float _itemHeight;
		/// <summary>
		/// Half the content height, and the y of the content centre where the selected row sits.
		/// Both are set in OnLayout.
		/// </summary>
		private float _halfHeight;
		private float _halfRectTop;

		/// <summary>
		/// Placeholder defaults. Initialize replaces them with the platform's scaled values.
		/// </summary>
		private int _minimumFlingVelocity = 50;
		private int _maximumFlingVelocity = 8000;

		/// <summary>
		/// Placeholder; Initialize sets it to half the platform's scaled touch slop.
		/// </summary>
		private int _touchSlop = 4;

		/// <summary>
		/// Placement of each wheel's content inside its slot, set through Gravity and copied to
		/// wheels created later. OnLayout applies it with Android Gravity.Apply only when
		/// ItemWidths is given.
		/// </summary>
		private WheelItemAlign _contentAlign;
		/// <summary>
		/// Alignment of item views inside a wheel, used when ItemAligns has no entry for that
		/// wheel.
		/// </summary>
		private WheelItemAlign defaultAlignment = WheelItemAlign.Center;

		private readonly Rect _clipBounds = new Rect();
		/// <summary>
		/// Colour of the rotated text label drawn at the end of OnDraw.
		/// </summary>
		private readonly Color _watermarkColor = new Color(0x4433EE33);

		/// <summary>
		/// Clears no paint flags and sets anti-aliasing and subpixel text on every paint used while
		/// a wheel's items are drawn.
		/// </summary>
		private readonly PaintFlagsDrawFilter _drawFilter = new PaintFlagsDrawFilter(
			PaintFlags.None
			, PaintFlags.AntiAlias | PaintFlags.SubpixelText
		);

		/// <summary>
		/// Per-item scratch rects used by LayoutItem: the wheel's bounds and the item view's final
		/// bounds.
		/// </summary>
		private readonly Rect _rectDrawn = new Rect();
		private readonly Rect _rectItem = new Rect();

		/// <summary>
		/// Optional item view factory per wheel index. GetView falls back to a TextView when the
		/// wheel has no factory or the factory returns null.
		/// </summary>
		[BrowsableAttribute(false)]
		public IList<ItemFactoryDelegate>? ItemsSimpleTemplates;
		#endregion



		#region Life cycle

		/// <summary>
		/// Used when the runtime wraps an existing Java object. Initialize is not called here, so
		/// styles, paint settings and the touch handler are not set up by this path.
		/// </summary>
		[Preserve(Conditional = true)]
		public WheelPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {
		}

		[Preserve(Conditional = true)]
		public WheelPicker(Context context)
			: base(context) {

			Initialize(context);
		}

		[Preserve(Conditional = true)]
		public WheelPicker(Context context, IAttributeSet? attrs)
			: base(context, attrs) {

			Initialize(context, attrs);
		}

		[Preserve(Conditional = true)]
		public WheelPicker(Context context, IAttributeSet? attrs, int defStyleAttr)
			: base(context, attrs, defStyleAttr) {

			Initialize(context, attrs, defStyleAttr);
		}

		[Preserve(Conditional = true)]
		public WheelPicker(Context context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes)
			: base(context, attrs, defStyleAttr, defStyleRes) {

			Initialize(context, attrs, defStyleAttr, defStyleRes);
		}

		/// <summary>
		/// Order matters here. Text size and VisibleItemCount are set before the items so new
		/// wheels get the right row count and font height. Heights, aligns and gravity are stored
		/// before the items because ItemsSourceMulti reads them when it creates wheels. The
		/// selection comes last, because its setter acts only once wheels exist.
		/// </summary>
		private void Initialize(Context context, IAttributeSet? attrs = null, int defStyleAttr = 0, int defStyleRes = 0) {
			_paintText.SetStyle(Paint.Style.Fill);
			_paintText.SubpixelText = true;

			// The default style is expected to supply the colour attributes, which are read below
			// with a null-forgiving operator.
			if (defStyleRes == 0)
				defStyleRes = Resource.Style.WheelPickerStyle;

			// With attrs, the XML attributes are merged with the style; without them, only the
			// style resource is read.
			using (var attributes = (attrs != null) ? context.ObtainStyledAttributes(attrs, Resource.Styleable.WheelPicker, defStyleAttr, defStyleRes) : context.ObtainStyledAttributes(defStyleRes, Resource.Styleable.WheelPicker)) {
				EnableTrace = attributes.GetBoolean(Resource.Styleable.WheelPicker_enableTrace, false);
				// The VisibleItemCount setter throws for values below 2, so the attribute or the
				// style must resolve to at least 2.
				VisibleItemCount = attributes.GetInt(Resource.Styleable.WheelPicker_visibleItemCount, 0);
				horizontalSpaceBetweenWheels = attributes.GetDimensionPixelSize(Resource.Styleable.WheelPicker_horizontalSpaceBetweenWheels, 0);
				verticalSpaceBetweenItems = attributes.GetDimensionPixelSize(Resource.Styleable.WheelPicker_verticalSpaceBetweenItems, 0);
				isCurved = attributes.GetBoolean(Resource.Styleable.WheelPicker_isCurved, true);

				itemTextColor = new Color(attributes.GetColorStateList(Resource.Styleable.WheelPicker_wp_itemTextColor)!.DefaultColor);
				itemTextSelectedColor = new Color(attributes.GetColorStateList(Resource.Styleable.WheelPicker_selectedItemTextColor)!.DefaultColor);
				// Stored in dp and converted by the setter as sp. For example, 48 px at density 3
				// gives 16, and SpToPx(16) at font scale 1 gives 48 px again.
				ItemTextSize = PxToDp(attributes.GetDimensionPixelSize(Resource.Styleable.WheelPicker_itemTextSize, 0));

				// Raw attribute integers are cast straight to the enums without range checks.
				ItemAlign = (WheelItemAlign)attributes.GetInt(Resource.Styleable.WheelPicker_itemAlign, 0);
				Gravity = (GravityFlags)attributes.GetInt(Resource.Styleable.WheelPicker_android_gravity, 0);
				ItemWidths = attributes.GetString(Resource.Styleable.WheelPicker_itemWidths);
				ItemAligns = ConvertAligns(attributes.GetString(Resource.Styleable.WheelPicker_itemAligns));
				ItemHeights = ConvertHeights(attributes.GetString(Resource.Styleable.WheelPicker_itemHeights));

				hasFadingItems = attributes.GetBoolean(Resource.Styleable.WheelPicker_fadingItems, true);

				showSelectionLines = attributes.GetBoolean(Resource.Styleable.WheelPicker_showSelectionLines, true);
				_selectionLinesColor = new Color(attributes.GetColorStateList(Resource.Styleable.WheelPicker_selectionLinesColor)!.DefaultColor);
				selectionLinesThickness = attributes.GetDimensionPixelSize(Resource.Styleable.WheelPicker_selectionLinesThickness, 0);


				// An itemsSource of 0 means the attribute is absent, so the built-in
				// wheelDefaultItems2 array is used.
				var items = attributes.GetResourceId(Resource.Styleable.WheelPicker_itemsSource, 0);
				if (items == 0) items = Resource.Array.wheelDefaultItems2;

				// The default items are loaded only when the chosen array could not be read as a
				// typed array nor as a string array.
				if (!TryLoadItemsResource(items)) {
					TryLoadItemsResource(Resource.Array.wheelDefaultItems);
				}

				// Applied after the items are loaded, since the setter changes nothing unless at
				// least one wheel exists.
				SelectedItemIndex = attributes.GetInt(Resource.Styleable.WheelPicker_selectedItem, -1);

				attributes.Recycle();
			}

			var viewConfiguration = ViewConfiguration.Get(Context!);
			_minimumFlingVelocity = viewConfiguration!.ScaledMinimumFlingVelocity;
			_maximumFlingVelocity = viewConfiguration.ScaledMaximumFlingVelocity;
			// The drag threshold is half of the platform's scaled touch slop. A Move shorter than
			// this from the Down point does not start a drag.
			_touchSlop = viewConfiguration.ScaledTouchSlop / 2;

			// Installs the single Touch handler whose closure holds all drag state.
			SetGestureListener();
		}
		#endregion

		#region Visual properties

		/// <summary>
		/// Spacing changes the measured height and the slot positions, so the setter requests a new
		/// layout instead of only a redraw.
		/// </summary>
		private float horizontalSpaceBetweenWheels;
		[BrowsableAttribute(true)]
		public float HorizontalSpaceBetweenWheels {
			get => horizontalSpaceBetweenWheels;
			set {
				horizontalSpaceBetweenWheels = value;
				RequestLayout();
			}
		}

		private float verticalSpaceBetweenItems;
		[BrowsableAttribute(true)]
		public float VerticalSpaceBetweenItems {
			get => verticalSpaceBetweenItems;
			set {
				verticalSpaceBetweenItems = value;
				RequestLayout();
			}
		}

		/// <summary>
		/// Colours are applied to TextView items in GetView, which runs from LayoutItem.
		/// </summary>
		private Color itemTextSelectedColor;
		[BrowsableAttribute(true)]
		public Color ItemTextSelectedColor {
			get => itemTextSelectedColor;
			set {
				itemTextSelectedColor = value;
				Invalidate();
			}
		}

		private Color itemTextColor;
		[BrowsableAttribute(true)]
		public Color ItemTextColor {
			get => itemTextColor;
			set {
				itemTextColor = value;
				Invalidate();
			}
		}

        /// <summary>
        /// The value is in sp. UpdateItemHeight recomputes the font height, and GetView resizes
        /// existing TextViews when their integer pixel size differs from the paint's.
        /// </summary>
        private float itemTextSize;
        [BrowsableAttribute(true)]
        public float ItemTextSize {
			get => itemTextSize;
			set {
				itemTextSize = value;
				_paintText.TextSize = SpToPx(value);
				UpdateItemHeight();
				RequestLayout();
			}
		}

		/// <summary>
		/// Reads and writes the typeface of _paintText, which GetView copies onto TextView items.
		/// </summary>
		[BrowsableAttribute(true)]
		public Typeface? ItemTextTypeface {
			get => _paintText.Typeface;
			set {
				_paintText.SetTypeface(value);
				UpdateItemHeight();
				RequestLayout();
			}
		}

		/// <summary>
		/// Recomputes the selection line rects. CalculateDrawnSelectionLines returns early while
		/// the lines are off.
		/// </summary>
		private bool showSelectionLines;
		[BrowsableAttribute(true)]
		public bool ShowSelectionLines {
			get => showSelectionLines;
			set {
				showSelectionLines = value;
				CalculateDrawnSelectionLines();
				Invalidate();
			}
		}

		private float selectionLinesThickness;
		[BrowsableAttribute(true)]
		public float SelectionLinesThickness {
			get => selectionLinesThickness;
			set {
				selectionLinesThickness = value;
				CalculateDrawnSelectionLines();
				Invalidate();
			}
		}

		private Color _selectionLinesColor;
		[BrowsableAttribute(true)]
		public Color SelectionLinesColor {
			get => _selectionLinesColor;
			set {
				_selectionLinesColor = value;
				Invalidate();
			}
		}

		private bool hasFadingItems;
		[BrowsableAttribute(true)]
		public bool HasFadingItems {
			get => hasFadingItems;
			set {
				hasFadingItems = value;
				Invalidate();
			}
		}

		private bool isCurved;
		[BrowsableAttribute(true)]
		public bool IsCurved {
			get => isCurved;
			set {
				isCurved = value;
				RequestLayout();
			}
		}

		/// <summary>
		/// Write-only. The value is mapped to one alignment applied to all current wheels and
		/// stored for wheels created later.
		/// </summary>
		[BrowsableAttribute(true)]
		public GravityFlags Gravity {
			set {
				// Only exact values match, so Center (both axes) or Right combined with a vertical
				// flag fall through to Left.
				_contentAlign = value switch {
					GravityFlags.CenterHorizontal => WheelItemAlign.Center,
					GravityFlags.Right => WheelItemAlign.Right,
					_ => WheelItemAlign.Left,
				};
				Wheels.ForEach(i => i.ContentAlign = _contentAlign);
				RequestLayout();
			}
		}

		/// <summary>
		/// Write-only. The list must have one entry per wheel, so it has to be set after the items;
		/// null is ignored.
		/// </summary>
		[BrowsableAttribute(true)]
		public IList<GravityFlags>? Gravities {
			set {
				if (value != null) {
					if (value.Count != Wheels.Count)
						throw new ArgumentException(DimensionText.e());
					for (int i = 0; i < Wheels.Count; i++) {
						var gravity = value[i];
						var wheel = Wheels[i];
						wheel.ContentAlign = gravity switch {
							GravityFlags.CenterHorizontal => WheelItemAlign.Center,
							GravityFlags.Right => WheelItemAlign.Right,
							_ => WheelItemAlign.Left,
						};
					}
					RequestLayout();
				}
			}
		}

		/// <summary>
		/// Write-only. A missing entry or a null list means non-circular. The list is kept for
		/// wheels created later, and offsets and limits are recomputed because both depend on
		/// circularity.
		/// </summary>
		private IList<bool>? _isWheelCircular;
		public IList<bool>? IsWheelCircular {
			set {
				_isWheelCircular = value;
				for (int i = 0; i < Wheels.Count; i++)
					Wheels[i].IsCircular = value != null ? value.Skip(i).FirstOrDefault() : false;
				ComputeVisibleItems();
				RequestLayout();
			}
		}

		/// <summary>
		/// Values are in dp per wheel. The list is stored so ItemsSourceMulti can apply it to
		/// wheels created later.
		/// </summary>
		private IList<double>? _itemHeights;
		[BrowsableAttribute(false)]
		public IList<double>? ItemHeights {
			get => _itemHeights;
			set {
				_itemHeights = value;
				for (int i = 0; i < Wheels.Count; i++) {
					var wheel = Wheels[i];
					var itemHeight = value != null ? value.Skip(i).FirstOrDefault() : 0d;
					// Wheels without their own item height follow the shared height.
					wheel.HasOwnItemHeight = itemHeight >= double.Epsilon;
					// For example, an entry of 40 at density 2 gives an own row height of 80 px.
					// Entries of 0 take the shared _itemHeight.
					wheel.ItemHeight = wheel.HasOwnItemHeight ? DpToPx((float)itemHeight) : _itemHeight;
				}
			}
		}

		/// <summary>
		/// Write-only. Sets the slot placement of each wheel; wheels past the end of the list get
		/// the default enum value.
		/// </summary>
		[BrowsableAttribute(true)]
		public IList<WheelItemAlign>? Alignments {
			set {
				if (value != null) {
					for (int i = 0; i < Wheels.Count; i++)
						Wheels[i].ContentAlign = value.Skip(i).FirstOrDefault();
					RequestLayout();
				}
			}
        }

		/// <summary>
		/// Gets or sets default alignment
		/// Only used if less alignments are specified in ItemAligns
		/// </summary>
		[BrowsableAttribute(true)]
		public WheelItemAlign ItemAlign {
			// Applied to every existing wheel and used for new wheels when ItemAligns lacks an
			// entry.
			get => defaultAlignment;
			set {
				defaultAlignment = value;
				Wheels.ForEach(i => i.ItemAlign = value);
				Invalidate();
			}
		}

		/// <summary>
		/// A count mismatch only logs a warning. The first min(wheels, entries) alignments are
		/// applied and the rest are left unchanged.
		/// </summary>
		private IList<WheelItemAlign>? _itemAligns;
		[BrowsableAttribute(true)]
		public IList<WheelItemAlign>? ItemAligns {
			get => _itemAligns;
			set {
				_itemAligns = value;
				if (value != null) {
					if (value.Count != Wheels.Count)
						Log.Warn(DimensionText.F(), string.Format(DimensionText.f(), value.Count, Wheels.Count));
					for (int i = 0; i < Math.Min(Wheels.Count, value.Count); i++)
						Wheels[i].ItemAlign = value[i];
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Rows above and below the centre row, which is half the odd visible count. For example, 5
		/// gives 2.
		/// </summary>
		private int visibleItemCount;
		/// <summary>
		/// Same value, used for the rows above and below the centre.
		/// </summary>
		private int visibleItemMinus1Div2;
		[BrowsableAttribute(true)]
		public int VisibleItemCount {
			get => visibleItemCount;
			set {
				// Throws for values below 2.
				if (value < 2)
					throw new ArithmeticException(DimensionText.G());

				// Even counts are bumped to the next odd number so there is a centre row. For
				// example, 4 becomes 5, which gives an index array of 7 and 2 rows on each side.
				if (value % 2 == 0) value++;
				_itemIndexArray = new int[value + SpareRowCount];

				visibleItemCount = value;
				visibleItemMinus1Div2 = value / 2;
				// Each wheel rebuilds its row holders for the new count.
				foreach (var i in Wheels)
					i.CreateWheelItems(value);
				RequestLayout();
			}
		}

		/// <summary>Gets or sets the selected index of the first wheel</summary>
		[BrowsableAttribute(true)]
		public int SelectedItemIndex {
			// Reads the first wheel; First() throws InvalidOperationException when there are no
			// wheels.
			get => SelectedItemsIndex.First();
			set {
				// The getter returns a new list, so the change goes through the SelectedItemsIndex
				// setter. That setter raises its own notification, and this one adds a
				// notification for the first-wheel property.
				var oldValue = SelectedItemsIndex;
				if (oldValue.Count > 0) {
					var changed = oldValue[0] != value;
					oldValue[0] = value;
					SelectedItemsIndex = oldValue;
					if (changed)
						PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(DimensionText.g()));
				}
			}
		}

		/// <summary>Gets or sets the selected index of each wheel</summary>
		[BrowsableAttribute(true)]
		public IList<int> SelectedItemsIndex {
			get {
				// Builds a new list on each call, so changing the returned list does not move any
				// wheel.
				return Wheels.Select(i => i.SelectedIndex).ToList();
			}
			set {
				if (EnableTrace)
					Log.Debug(DimensionText.F(), string.Format(DimensionText.H(), value));
				// There must be exactly one index per wheel.
				if (value.Count != Wheels.Count)
					throw new ArgumentException(DimensionText.h());
				bool changed = false;
				for (int i = 0; i < value.Count; i++) {
					var wheel = Wheels[i];

					if (wheel.SelectedIndex != value[i])
						changed = true;
					wheel.SelectedIndex = value[i];
					// The wheel jumps straight to the new item without animation.
					// SelectedItemIndexChanged and the command are not raised from here.
					ComputeVisibleItems(wheel);
				}
				Invalidate();

				if (changed)
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(DimensionText.I()));
			}
		}

		#endregion

		#region ItemsSources
		/// <summary>Gets or sets data</summary>
		/// <exception cref="ArgumentException">Must be either IReadOnlyCollection&lt;IReadOnlyCollection&lt;object>>
		/// or IReadOnlyCollection&lt;object></exception>
		/// <exception cref="NotSupportedException">On read</exception>
		[BrowsableAttribute(true)]
		public object? ItemsSource {
			// Write-only. Reading throws NotSupportedException.
			get => throw new NotSupportedException();
			set {
				if (value == null) {
					ItemsSourceMulti = null;
				} else if (value is IReadOnlyCollection<IReadOnlyCollection<object?>> multi) {
					ItemsSourceMulti = multi;
				} else if (value is IReadOnlyCollection<object?> simple) {
					ItemsSourceSimple = simple;
				} else {
					throw new ArgumentException(DimensionText.i());
				}
			}
		}

		/// <summary>
		/// Gets or sets Items for WP single column
		/// </summary>
		/// <exception cref="NotSupportedException">Read</exception>
		public IReadOnlyCollection<object?>? ItemsSourceSimple {
			get => throw new NotSupportedException();
			set {
                if (value != null) {
                    // Wraps the single collection as a one-wheel source.
                    this.ItemsSourceMulti = new List<IReadOnlyCollection<object?>>() { value };
				} else {
                    this.ItemsSourceMulti = null;
				}
            }
        }

        /// <summary>Gets or sets data</summary>
        /// <exception cref="NotSupportedException">On read</exception>
        public IReadOnlyCollection<IReadOnlyCollection<object?>>? ItemsSourceMulti {
			get => throw new NotSupportedException();
			set {
				// The old wheels are removed from the list before they are disposed. New wheels
				// take the pending heights, aligns, circularity, content alignment and visible
				// count.
				var oldWheels = Wheels.ToList();

				Wheels.Clear();
				oldWheels.ForEach(i => i.Dispose());

				if (value != null) {
					int j = 0;
					foreach (var i in value) {
						// Skip with FirstOrDefault yields 0 when the list is shorter, and ?? gives
						// 0 when there is no list, so the wheel follows the shared height.
						var itemHeight = _itemHeights?.Skip(j).FirstOrDefault() ?? 0;

						// WheelIndex = j++ leaves j one ahead, which is why the per-wheel lookups
						// below use j - 1.
						var wheelInfo = new WheelPickerState(Context!, visibleItemCount) {
							WheelIndex = j++
						};
						wheelInfo.Items = i;
						// When a wheel reports changed items, the font height, scroll limits and
						// layout are recomputed.
						wheelInfo.ItemsChanged = UpdateItemHeights;
						wheelInfo.ItemAlign = ItemAligns == null
							? defaultAlignment
							: ItemAligns.Skip(j - 1).FirstOrDefault(defaultAlignment);
						wheelInfo.ContentAlign = _contentAlign;
						wheelInfo.IsCircular = _isWheelCircular?.Skip(j - 1).FirstOrDefault() ?? false;
						wheelInfo.HasOwnItemHeight = itemHeight >= double.Epsilon;
						wheelInfo.ItemHeight = wheelInfo.HasOwnItemHeight ? DpToPx((float)itemHeight) : _itemHeight;
						Wheels.Add(wheelInfo);
					}
				}

				// Runs even when the value is null, leaving no wheels.
				UpdateItemHeights();
			}
		}
		private void UpdateItemHeights() {
			UpdateItemHeight();
			ComputeVisibleItems();
			RequestLayout();
		}
		/// <summary>
		/// Top is negative in font metrics, so the difference is the full line height. For example,
		/// Top -30 and Bottom 8 give 38.
		/// </summary>
		void UpdateItemHeight() {
			Paint.FontMetrics fontMetricsInt = _paintText.GetFontMetrics()!;
			_itemTextHeightComputedFromFont = fontMetricsInt.Bottom - fontMetricsInt.Top;
		}

		#endregion

		#region Life cycle
		/// <summary>
		/// Desired height is rows × row height plus the gaps between rows. For example, 40 × 5 + 4
		/// × 4 = 216. A curved wheel shows that length on a half cylinder whose projected height is
		/// 2/π of it: ceil(432/π) = 138. Padding is then added.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) {
			var widthMode = MeasureSpec.GetMode(widthMeasureSpec);
			var heightMode = MeasureSpec.GetMode(heightMeasureSpec);
			var widthSize = MeasureSpec.GetSize(widthMeasureSpec);
			var heightSize = MeasureSpec.GetSize(heightMeasureSpec);
			_itemHeight = _itemTextHeightComputedFromFont;

			// Rows are as tall as the tallest own height among the wheels, but never shorter than
			// the font height.
			if (Wheels.Any(i => i.HasOwnItemHeight)) {
				var itemHeight = Wheels.Where(i => i.HasOwnItemHeight).Max(i => i.ItemHeight);
				_itemHeight = Math.Max(_itemHeight, itemHeight);
			}

			foreach (var wheel in Wheels.Where(i => !i.HasOwnItemHeight)) wheel.ItemHeight = _itemHeight;

			float height = _itemHeight * VisibleItemCount + VerticalSpaceBetweenItems * (VisibleItemCount - 1);

			if (isCurved) height = (int)Math.Ceiling(2f * height / Math.PI);

			if (EnableTrace)
				Log.Debug(DimensionText.F(), string.Format(DimensionText.J(), VisibleItemCount, widthSize, height));

			height += PaddingTop + PaddingBottom;

			if (EnableTrace)
				Log.Debug(DimensionText.F(), string.Format(DimensionText.j(), widthSize, height));

			// Width has no content-based size: the spec size is used in every mode.
			var width2 = ResolveMeasuredSize(widthMode, widthSize, widthSize);
			var height2 = ResolveMeasuredSize(heightMode, heightSize, (int)Math.Round(height));

			SetMeasuredDimension(width2, height2);
		}

		/// <summary>
		/// Exactly uses the spec size; AtMost caps the desired size, so a spec of 120 with a
		/// desired 138 gives 120; Unspecified uses the desired size.
		/// </summary>
		private int ResolveMeasuredSize(MeasureSpecMode mode, int size, int desired) {
			int final;
			if (mode == MeasureSpecMode.Exactly)
				final = size;
			else {
				final = desired;
				if (mode == MeasureSpecMode.AtMost) final = Math.Min(final, size);
			}

			return final;
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom) {
			base.OnLayout(changed, left, top, right, bottom);
			// Coordinates are local to the view, so the rect starts at the padding, not at
			// left/top.
			_contentRect.Set(PaddingLeft, PaddingTop, right - left - PaddingRight, bottom - top - PaddingBottom);
			if (EnableTrace)
				Log.Debug(DimensionText.F(), string.Format(DimensionText.K(), _contentRect.Width(), _contentRect.Height(), _contentRect.Left, _contentRect.Top));

			// With no wheels, layout ends here and the centre values keep their previous values.
			if (Wheels.Count == 0) return;

			var rect = new Rect();

			#region Compute item rects
			if (string.IsNullOrWhiteSpace(ItemWidths)) {
				// Equal slots: a content width of 300 with 3 wheels and a 6 px gap gives (300 -
				// 12) / 3 = 96, so the slots start at 0, 102 and 204.
				var itemWidth = (_contentRect.Width() - horizontalSpaceBetweenWheels * (Wheels.Count - 1)) / Wheels.Count;

				var left2 = (float)_contentRect.Left;
				foreach (var wheel in Wheels) {
					rect.Set((int)Math.Round(left2), _contentRect.Top, 0, _contentRect.Bottom);
					rect.Right = (int)Math.Round(rect.Left + itemWidth);
					// Without ItemWidths, the same full slot rect is passed as both bounds.
					wheel.Layout(rect, rect);

					left2 += itemWidth + horizontalSpaceBetweenWheels;
				}
			} else {
				// Fixed widths come out positive in pixels, weights negative and placeholders 0,
				// so the three kinds can be told apart below.
				var freeWidth = _contentRect.Width() - horizontalSpaceBetweenWheels * (Wheels.Count - 1);
				var itemWidthStrings = ItemWidths!.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(i => i.Trim()).ToList();
				var itemWidths = itemWidthStrings.Select(ConvertWidth).ToList();

				//replace automatic widths by the width of the widest text of the wheel
				int index;
				// Each placeholder becomes the widest measured text of its wheel, or 0 past the
				// last wheel. Nulling the string lets FindIndex move on to the next placeholder.
				while ((index = itemWidthStrings.FindIndex(IsPlaceholderWidth)) >= 0) {
					if (index < Wheels.Count) {
						float maxWidth = 0f;
						foreach (var text in Wheels[index].Items!.Select(i => i?.ToString()))
							maxWidth = Math.Max(maxWidth, string.IsNullOrEmpty(text) ? 0f : _paintText.MeasureText(text));
						itemWidths[index] = maxWidth;
					} else
						itemWidths[index] = 0;
					itemWidthStrings[index] = null!;
				}

				// Leftover width is shared by weight. For example, a free width of 300 with "100
				// 1* 2*" at density 1 leaves 200, so the weighted wheels get 66.7 and 133.3 and
				// nothing remains.
				var widthSum = itemWidths.Where(i => i >= 0f).Sum();
				var remainingWidth = freeWidth - widthSum;
				if (remainingWidth > 0) {
					var weightSum = -itemWidths.Where(i => i < 0f).Sum();
					if (weightSum > double.Epsilon) {
						float dif = remainingWidth / weightSum;
						for (var i = 0; i < itemWidths.Count; i++) {
							var weight = itemWidths[i];
							if (weight < 0) itemWidths[i] = -weight * dif;
						}

						remainingWidth = 0;
					}
				}

				// Any remainder, left when there are no weights or when fixed widths overflow, is
				// split evenly and may be negative, which shrinks every slot.
				var itemExtraWidth = remainingWidth / Wheels.Count;
				var left2 = (float)_contentRect.Left;

				int j = 0;
				var rect2 = new Rect();
				foreach (var i in Wheels) {
					// Wheels beyond the list get only the extra width.
					var itemWidth = j < itemWidths.Count ? itemWidths[j] : 0;
					rect.Set((int)Math.Round(left2), _contentRect.Top, 0, _contentRect.Bottom);
					rect.Right = (int)Math.Round(rect.Left + itemWidth + itemExtraWidth);

					// rect2 keeps the whole slot, while Gravity.Apply narrows rect to the content
					// width placed by the wheel's ContentAlign.
					rect2.Set(rect);

					var gravity = i.ContentAlign == WheelItemAlign.Left
						? GravityFlags.Left
						: (i.ContentAlign == WheelItemAlign.Center
							? GravityFlags.CenterHorizontal
							: GravityFlags.Right
						);
					Android.Views.Gravity.Apply(gravity, (int)Math.Ceiling(itemWidth), _contentRect.Height(), rect, rect);

					i.Layout(rect, rect2);

					left2 += itemWidth + itemExtraWidth + horizontalSpaceBetweenWheels;
					j++;
				}
			}
			#endregion

			// The selected row is centred on _halfRectTop.
			_halfHeight = _contentRect.Height() / 2f;
			_halfRectTop = _contentRect.Top + _halfHeight;

			// Row height is recomputed from the real content height, which can differ from the
			// measured one.
			MustComputeRectStuff();

			foreach (var wheel in Wheels) {
				int wheelWidth = wheel.ViewBounds.Width();
				int itemHeight = (int)Math.Round(wheel.ItemHeight);

				// Active item views are measured again against the new wheel width and row height.
				foreach (var i in wheel.ActiveViews) i.Value.Measure(
					MeasureSpec.MakeMeasureSpec(wheelWidth, MeasureSpecMode.AtMost),
					MeasureSpec.MakeMeasureSpec(itemHeight, MeasureSpecMode.Unspecified)
				);
			}

			Invalidate();
		}


		/// <summary>
		/// The cast truncates. For example, 10 dp at density 2.625 gives 26.25, which becomes 26.
		/// </summary>
		protected int DpToPx(float dp) {
			return (int)TypedValue.ApplyDimension(
				ComplexUnitType.Dip, dp, Context!.Resources!.DisplayMetrics);
		}

		internal int SpToPx(float sp) {
			return (int)TypedValue.ApplyDimension(
				ComplexUnitType.Sp, sp, Context!.Resources!.DisplayMetrics);
		}

		/// <summary>
		/// A zero density is treated as 1 to avoid dividing by zero.
		/// </summary>
		internal float PxToDp(float px) {
			var density = Context!.Resources!.DisplayMetrics!.Density;
			if (density < float.Epsilon) density = 1;
			return px / density;
		}

		private void MustComputeRectStuff() {
			// For example, 138 px of content with 5 rows gives 27.6 px per row. Gaps are not
			// subtracted here, and own wheel heights can still raise the value.
			_itemHeight = (float)_contentRect.Height() / VisibleItemCount;
			if (Wheels.Any(i => i.HasOwnItemHeight)) {
				var itemHeight = Wheels.Where(i => i.HasOwnItemHeight).Max(i => i.ItemHeight);
				_itemHeight = Math.Max(_itemHeight, itemHeight);
			}
			foreach (var wheel in Wheels) {
				if (!wheel.HasOwnItemHeight) wheel.ItemHeight = _itemHeight;
			}

			CalculateDrawnSelectionLines();
			// The band stretches across the whole content width.
			_rectCurrentItemArea.Set(_contentRect.Left, _rectSelectionTop.Top, _contentRect.Right, _rectSelectionBottom.Bottom);
			// Offsets depend on row height, so every wheel's scroll position and limits are
			// recomputed.
			ComputeVisibleItems();
		}

		void CalculateDrawnSelectionLines() {
			if (!showSelectionLines) return;
			float hThicknessHalf = selectionLinesThickness / 2f;

			// The lines sit half a gap outside the centre row. For example, a centre of 69, a row
			// of 27.6 and a gap of 4 give edges at 53.2 and 84.8; thickness 2 makes the top rect
			// 52.2–54.2.
			var rectSelTop0 = _halfRectTop - _itemHeight / 2f - verticalSpaceBetweenItems / 2f;
			var rectSelBottom0 = _halfRectTop + _itemHeight / 2f + verticalSpaceBetweenItems / 2f;

			_rectSelectionTop.Set(_contentRect.Left, rectSelTop0 - hThicknessHalf, _contentRect.Right, rectSelTop0 + hThicknessHalf);
			_rectSelectionBottom.Set(_contentRect.Left, rectSelBottom0 - hThicknessHalf, _contentRect.Right, rectSelBottom0 + hThicknessHalf);
		}

        /// <summary>
        /// Gets the view displaying a value, using the wheel's template if any, else a TextView.
        /// </summary>
        /// <param name="parent">The context</param>
        /// <param name="wheel"></param>
        /// <param name="holder"></param>
        /// <param name="originalView">A view that can be reused, or null</param>
        /// <param name="selected"></param>
        /// <param name="value"></param>
        /// <returns>May return null</returns>
        private View? GetView(Context parent, WheelPickerState wheel, ItemHolder holder, View? originalView, bool selected, object? value) {
			// A template is tried first. Its callback measures the returned view at the origin
			// and, when asked to, marks the holder pending and posts a redraw, so the next OnDraw
			// lays the row out again.
			View? view = null;
			var template = ItemsSimpleTemplates?.Skip(wheel.WheelIndex).FirstOrDefault();
			if (template != null) {
				view = template(parent
					, wheel.WheelIndex
					, holder.GetItemIndex()
					, originalView
					, selected
					, value
					, wheel.ViewBounds
					, (itemView, invalidate) => {
						if (EnableTrace)
							Log.Debug(DimensionText.F(), string.Format(DimensionText.r(), wheel.WheelIndex, holder.GetItemIndex(), value));
						itemView.Measure(MeasureSpec.MakeMeasureSpec(wheel.ViewBounds.Width(), MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec((int)Math.Round(wheel.ItemHeight), MeasureSpecMode.AtMost));
						itemView.Layout(0, 0, Math.Min(itemView.MeasuredWidth, wheel.ViewBounds.Width()), (int)Math.Floor(Math.Min(itemView.MeasuredHeight, wheel.ItemHeight)));
						if (invalidate) {
							holder.SetPending(true);
							PostInvalidate();
						}
					});
			}

			if (view == null) {
                if (EnableTrace) {
                    Log.Debug(DimensionText.F(), string.Format(DimensionText.k(), wheel.WheelIndex, holder.GetItemIndex(), value));
                }

                // A reused view that is not a TextView cannot serve the fallback, so it is
                // disposed.
                if (originalView != null && !(originalView is TextView)) {
					originalView.Dispose();
					originalView = null;
				}

				var txt = (TextView?)originalView;
				if (txt == null) {
					txt = new TextView(parent) { Gravity = GravityFlags.CenterVertical };
					txt.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				}

				if (txt.Typeface != _paintText.Typeface)
					txt.Typeface = _paintText.Typeface;
				// With an item text size of 0 the TextView keeps its own size. Sizes are compared
				// as integers so small float differences do not reset it.
				if (itemTextSize > 0 && (int)txt.TextSize != (int)_paintText.TextSize)
					txt.SetTextSize(ComplexUnitType.Px, _paintText.TextSize);
				txt.SetTextColor(selected ? itemTextSelectedColor : itemTextColor);

				var text = value?.ToString();
				// Measuring happens only when the text changes. Marking the holder pending makes
				// the next OnDraw lay the row out with the new size.
				if (txt.Text != text) {
					txt.Text = text;
					txt.Measure(MeasureSpec.MakeMeasureSpec(wheel.ViewBounds.Width(), MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec((int)Math.Round(wheel.ItemHeight), MeasureSpecMode.AtMost));
					txt.Layout(0, 0, Math.Min(txt.MeasuredWidth, wheel.ViewBounds.Width()), (int)Math.Floor(Math.Min(txt.MeasuredHeight, wheel.ItemHeight)));
					holder.SetPending(true);
					PostInvalidate();
				}
				view = txt;
			}
			return view;
		}

		/// <summary>Implement this method to draw the data set.</summary>
		/// <param name="canvas">The canvas to draw on.</param>
		protected override void OnDraw(Canvas canvas) {
			// Nothing is drawn unless at least one wheel has items.
			if (Wheels.Count == 0 || Wheels.All(i => i.Items == null || i.Items.Count == 0)) return;
			_paintTest.Set(_paintText);
			canvas.GetClipBounds(_clipBounds);

			foreach (var wheel in Wheels) {
				// Loop index of the top visible row. Loop index L sits at scroll (L + half) ×
				// slot. For example, with a slot of 44, half 2 and a scroll of 240, floor(5.45) -
				// 2 gives centre 3 and top row 1.
				var wheelCurrentIndex = ComputeWheelCurrentIndex(wheel, wheel.ScrollOffset, false, false) - visibleItemMinus1Div2;

				// The part of a slot scrolled past the centre item: 240 - 220 = 20 in the example
				// above.
				var currentItemHeightValue = wheel.ScrollOffset
											 - ComputeWheelValuePosition(wheel, wheelCurrentIndex + visibleItemMinus1Div2);

				var first = wheelCurrentIndex - 1;
				// From one row above to one row below the visible rows, visibleItemCount + 2
				// entries, the length of _itemIndexArray.
				for (var j = first; j < wheelCurrentIndex + visibleItemCount + 1; j++) {
					var itemIndex = GetItemIndex(wheel, j);

					_itemIndexArray[j - first] = wheel.IsValidIndex(itemIndex) ? itemIndex : -1;
				}

				// The list is built first because the dictionary cannot change while it is being
				// enumerated. Each recycled primary view takes its opposite view, stored under
				// -key-1, with it.
				var recyclableViews = wheel.ActiveViews.Where(IsRecyclable).ToList();
				foreach (var item in recyclableViews) {
					wheel.ActiveViews.Remove(item.Key);
					wheel.RecycledViews.Push(item.Value);
					var invertedIndex = -item.Key - 1;
					var invertedView = wheel.ActiveViews[invertedIndex];
					wheel.ActiveViews.Remove(invertedIndex);
					wheel.RecycledViews.Push(invertedView);
				}

				var saveCount = canvas.Save();
				// Each wheel is clipped to its own bounds, so curved rows cannot spill into
				// neighbouring wheels.
				canvas.ClipRect(wheel.ViewBounds);
				canvas.DrawFilter = _drawFilter;

				int position = wheelCurrentIndex;
				// Only visible rows are drawn. i counts from -half relative to the centre row and
				// picks the matching holder.
				for (var i = -visibleItemMinus1Div2; position < wheelCurrentIndex + visibleItemCount; position++, i++) {
					var index = _itemIndexArray[position - first];
					if (index == -1) continue;

					var holder = wheel.WheelItems[i + visibleItemMinus1Div2];
					// A row is laid out again when it is pending, shows another item or was laid
					// out at another offset; the epsilon test catches any change of offset.
					if (holder.IsPending() || holder.GetItemIndex() != index || Math.Abs(holder.GetOffset() - wheel.ScrollOffset) >= float.Epsilon) {
						// Row centre y. For example, a centre of 69, a slot of 44, i = -1 and an
						// offset of 20 give 69 - 44 - 20 = 5.
						float posy = _halfRectTop + i * (wheel.ItemHeight + verticalSpaceBetweenItems) - currentItemHeightValue;

						LayoutItem(holder, wheel, index, posy);
					}

					DrawText(canvas, holder);
				}
				canvas.RestoreToCount(saveCount);
			}

            // draw selection lines
            if (showSelectionLines) {
				// Selection lines are drawn after each wheel's clip is restored, so they cross
				// every wheel and the gaps between them.
				_paintTest.Color = _selectionLinesColor;
				canvas.DrawRect(_rectSelectionTop, _paintTest);
				canvas.DrawRect(_rectSelectionBottom, _paintTest);
			}

			if (WheelPickerSupport.c.A()) {
				// The label is turned a quarter turn. An x of minus half the canvas height centres
				// it along the left edge, and the y places it 15 dp in from that edge.
				canvas.Save();
				_paintTest.Color = _watermarkColor;
				_paintTest.TextSize = DpToPx(10);
				_paintTest.AntiAlias = true;
				_paintTest.TextAlign = Paint.Align.Center;
				canvas.Rotate(-90);
				canvas.DrawText(DimensionText.L(), -canvas.Height / 2, DpToPx(15), _paintTest);
				canvas.Restore();
				_paintTest.Set(_paintText);
			}
		}

		/// <summary>
		/// Computes the position, transformation and views of an item
		/// </summary>
		/// <param name="holder"></param>
		/// <param name="wheel"></param>
		/// <param name="itemIndex">Item index</param>
		/// <param name="posy"></param>
		private void LayoutItem(ItemHolder holder, WheelPickerState wheel, int itemIndex, float posy) {
			// Recording the offset and index here lets OnDraw skip this holder until one of them
			// changes.
			holder.SetPending(false);
			holder.SetOffset(wheel.ScrollOffset);
			holder.SetItemIndex(itemIndex);

			_rectDrawn.Set(wheel.ViewBounds);
			// Rows lying a full row height beyond the wheel bounds are hidden and get no view
			// work.
			if (posy + wheel.ItemHeight < _rectDrawn.Top || posy - wheel.ItemHeight > _rectDrawn.Bottom) {
				holder.SetVisible(false);
				return;
			}
			holder.SetVisible(true);

			// compute with matrixes
			if (isCurved) {
				float tempHeight = _rectDrawn.Height();
				// Fallbacks keep the divisor above zero before the wheel has a size.
				if (tempHeight < float.Epsilon) tempHeight = wheel.ItemHeight;
				if (tempHeight < float.Epsilon) tempHeight = 44;
				// The distance from the centre, in half-heights, is used as an angle in radians.
				// For example, (69 - 5) / 69 ≈ 0.93 rad, about 53°.
				float factor = (_halfRectTop - posy) / (tempHeight / 2f);

				factor = (float)Math.Min(Math.Max(factor, -HalfPi), HalfPi);

				float transY = PerspectiveTransY(factor);
				// The row is moved to where the angle projects on the cylinder. sin(0.93) ≈ 0.80,
				// so transY ≈ 55.3 and posy ≈ 13.7.
				posy = _halfRectTop - transY;

				_camera.Save();
				// The camera is placed farther back along z than its default, which softens the
				// perspective.
				_camera.SetLocation(0, 0, -32);
				_camera.RotateX(float.RadiansToDegrees(factor));
				_camera.GetMatrix(_matrixRotate);

				float x = _contentRect.ExactCenterX();
				var y = (int)posy;
				// The translations make the rotation pivot on the content centre x and the row's y
				// instead of the canvas origin.
				_matrixRotate.PreTranslate(-x, -y);
				_matrixRotate.PostTranslate(x, y);

				_camera.Restore();

				_camera.Save();
				// Rows are pushed back by halfHeight × (1 − cos): about 27.7 px at 0.93 rad and
				// none at the centre.
				_camera.Translate(0, 0, PerspectiveTransZ(factor));
				_camera.GetMatrix(_matrixDepth);

				// The depth pivot is the wheel's own centre x, so rows shrink toward their own
				// column.
				x = wheel.CenterX;
				y = (int)posy;
				_matrixDepth.PreTranslate(-x, -y);
				_matrixDepth.PostTranslate(x, y);
				_camera.Restore();

				_matrixRotate.PostConcat(_matrixDepth);
			}

			holder.GetCurveMatrix().Set(_matrixRotate);
			_rectTestForVisibility.Set(_rectCurrentItemArea);
			_rectTestForVisibility.Left = _rectDrawn.Left;
			_rectTestForVisibility.Right = _rectDrawn.Right;
			// The selection band is narrowed to this wheel and mapped through the row's curve
			// matrix, so the band test below follows the curve.
			_matrixRotate.MapRect(_rectTestForVisibility);

			// A row counts as selected when its centre is below the mapped band top and no more
			// than a third of the band height past its bottom.
			bool inSelectionBand = posy > _rectTestForVisibility.Top && posy - _rectTestForVisibility.Height() / 3f < _rectTestForVisibility.Bottom;

			var text = wheel.Items!.Skip(itemIndex).First();
			var view = GetCachedView(holder, wheel, itemIndex, inSelectionBand, text);

			if (view == null) return;

			holder.SetPrimaryView(view);
			holder.SetPrimaryFirst(inSelectionBand);

			// get opposite view
			holder.SetSecondaryView(GetCachedView(holder, wheel, -itemIndex - 1, !inSelectionBand, text));

			// Centres the view vertically in the row. For example, a row of 40 and a view of 30
			// give diff 5.
			float diff = (wheel.ItemHeight - view.MeasuredHeight) / 2f;
			_rectItem.Set(
				_rectDrawn.Left,
				(int)Math.Floor(posy + diff - wheel.ItemHeight / 2f),
				_rectDrawn.Left + view.MeasuredWidth,
				(int)Math.Ceiling(posy + diff + wheel.ItemHeight / 2f));

			var available = _rectDrawn.Width();
			// Left alignment needs no offset. Centre with 96 px available and a 60 px view shifts
			// the view by 18.
			if (view.MeasuredWidth < available) {
				if (wheel.ItemAlign == WheelItemAlign.Right)
					_rectItem.Offset(available - view.MeasuredWidth, 0);
				else if (wheel.ItemAlign == WheelItemAlign.Center)
					_rectItem.Offset((available - view.MeasuredWidth) / 2, 0);
			}

			if (hasFadingItems) {
				// Fades linearly from 255 at the centre to 0 at half the content height away. For
				// example, 34.5 px from the centre with a half height of 69 gives 127.
				var alpha = (int)Math.Floor(255f * (_halfHeight - Math.Abs(_halfRectTop - posy)) / _halfHeight);
				if (alpha < 0) alpha = 0;
				holder.SetAlpha(alpha);
			} else
				holder.SetAlpha(1);

			holder.GetBounds().Set(_rectItem);

			// Views are laid out only when their bounds change, and the opposite view takes the
			// same rect.
			if (view.Left != _rectItem.Left || view.Top != _rectItem.Top || view.Right != _rectItem.Right || view.Bottom != _rectItem.Bottom) {
				view.Layout(_rectItem.Left, _rectItem.Top, _rectItem.Right, _rectItem.Bottom);
				holder.GetSecondaryView()!.Layout(_rectItem.Left, _rectItem.Top, _rectItem.Right, _rectItem.Bottom);
			}
		}

		/// <summary>
		/// Gets the view of an item from the active views, or from the recycled views
		/// </summary>
		/// <param name="holder"></param>
		/// <param name="wheel"></param>
		/// <param name="key">Item index, or -index-1 for the opposite view</param>
		/// <param name="selected"></param>
		/// <param name="text"></param>
		/// <returns>May return null if view couldn't be found</returns>
		private View? GetCachedView(ItemHolder holder, WheelPickerState wheel, int key, bool selected, object? text) {
			// An active key is refreshed through GetView. Otherwise a recycled view is offered for
			// reuse and the result is registered under the key.
			if (wheel.ActiveViews.TryGetValue(key, out var view)) {
				view = GetView(Context!, wheel, holder, view, selected, text);
			} else {
				View? newView = wheel.RecycledViews.Count != 0 ? wheel.RecycledViews.Pop() : null;
				view = GetView(Context!, wheel, holder, newView, selected, text);
				// A row with no view is hidden and the failure is logged.
				if (view == null) {
					holder.SetVisible(false);
					Log.Warn(DimensionText.F(), string.Format(DimensionText.l(), wheel.WheelIndex, key));
					return null;
				}

				wheel.ActiveViews.Add(key, view);
			}

			return view;
		}

		private void DrawText(Canvas canvas, ItemHolder wheelItemInfo) {
			if (!wheelItemInfo.IsVisible()) return;

			canvas.Save();
			// On Lollipop and later, the row's alpha is applied through an offscreen layer around
			// the whole row.
			if (hasFadingItems && Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
				canvas.SaveLayerAlpha(0, 0, canvas.Width, canvas.Height, wheelItemInfo.GetAlpha());
			if (isCurved) canvas.Concat(wheelItemInfo.GetCurveMatrix());

			// Views draw in their own coordinates, so the canvas is moved to the view's top-left
			// corner.
			canvas.Translate(wheelItemInfo.GetPrimaryView()!.Left, wheelItemInfo.GetPrimaryView()!.Top);

			canvas.Save();
			// Maps the selection band into the view's local space so the clips line up with what
			// is drawn. If the matrix cannot be inverted, the band is used as it is.
			if (canvas.Matrix.Invert(_matrixT))
				_matrixT.MapRect(_tempRectF, _rectCurrentItemArea);
			else _tempRectF.Set(_rectCurrentItemArea);

			// ClipOutRect exists from API 26; older versions use a Difference clip.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
				canvas.ClipOutRect(_tempRectF);
			else
				canvas.ClipRect(_tempRectF, Region.Op.Difference!);

			// outside of the selection area
			if (!wheelItemInfo.GetPrimaryFirst())
				wheelItemInfo.GetPrimaryView()!.Draw(canvas);
			else
				wheelItemInfo.GetSecondaryView()!.Draw(canvas);

			canvas.Restore();
			// After the outside clip is removed, drawing is limited to the band.
			canvas.ClipRect(_tempRectF);

			// inside the selection area
			if (!wheelItemInfo.GetPrimaryFirst())
				wheelItemInfo.GetSecondaryView()!.Draw(canvas);
			else
				wheelItemInfo.GetPrimaryView()!.Draw(canvas);

			canvas.Restore();

			// Trace overlay: a horizontal line through the centre of the item bounds, then the
			// outline of those bounds.
			if (EnableTrace) {
				canvas.Save();
				if (IsCurved)
					canvas.Concat(_matrixRotate);
				_paintTest.Color = new Color(unchecked((int)0xFFEE3333));
				_paintTest.SetStyle(Paint.Style.Fill);
				canvas.DrawLine(wheelItemInfo.GetBounds().Left, wheelItemInfo.GetBounds().ExactCenterY(), wheelItemInfo.GetBounds().Right, wheelItemInfo.GetBounds().ExactCenterY(), _paintTest);

				_paintTest.Color = new Color(unchecked((int)0xFF3333EE));
				_paintTest.SetStyle(Paint.Style.Stroke);
				canvas.DrawRect(wheelItemInfo.GetBounds(), _paintTest);
				canvas.Restore();
			}
		}
		#endregion

		#region Compute

		/// <summary>Gets the item index of a loop index</summary>
		/// <returns>0 &lt;= ret &lt;= itemsCount - 1 for circular wheels</returns>
		private int GetItemIndex(WheelPickerState wheel, int loopIndex) {
			// Circular wheels take the loop index relative to MiddleLoopIndex, modulo the item
			// count. For example, with 7 items, loop 10009 gives 2 and loop 9997 gives (14 - 3) %
			// 7 = 4.
			if (wheel.IsCircular) {
				var count = wheel.Count;
				var offset = loopIndex - MiddleLoopIndex;
				var ret = Math.Abs(offset % count);
				if (offset < 0) ret = (count + count - ret) % count;
				return ret;
			} else
				return loopIndex;
		}

		/// <summary>Gets the loop index of an item index</summary>
		private int GetLoopIndex(WheelPickerState wheel, int index) {
			// Inverse of GetItemIndex for circular wheels. A wheel with no items maps to 0.
			if (wheel.IsCircular) {
				if (wheel.Count == 0) return 0;
				else
					return MiddleLoopIndex + index % wheel.Count;
			} else
				return index;
		}

		private static IList<WheelItemAlign>? ConvertAligns(string? aligns) {
			if (string.IsNullOrWhiteSpace(aligns)) return null;
			var defaultAlign = WheelItemAlign.Left;

			// Tokens are split on commas, semicolons and spaces and parsed case-insensitively.
			// Unknown tokens are dropped, so "left,foo,right" gives [Left, Right] and later
			// entries shift to earlier wheels.
			return aligns!.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(i => new { S = i, I = Enum.TryParse(i, true, out defaultAlign) })
				.Where(i => i.I)
				.Select(i => defaultAlign).ToList();
		}

		private IList<double>? ConvertHeights(string? heights) {
			if (string.IsNullOrWhiteSpace(heights)) return null;
			var parser = new DimensionParser();
			var displayMetrics = Context!.Resources!.DisplayMetrics;
			// As in ConvertAligns, the captured v is read for each token straight after its own
			// conversion.
			double v = 0;
			// Entries that don't convert are dropped. Values are given in dp, as the ItemHeights
			// setter converts them with DpToPx.
			return heights!.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(i => new { S = i, I = parser.TryToPixels(i, displayMetrics, out v) })
				.Where(i => i.I)
				.Select(i => (double)PxToDp((float)v)).ToList();
		}

		/// <summary>
		/// Compared case-insensitively. Entries nulled by OnLayout never match.
		/// </summary>
		private static bool IsPlaceholderWidth(string i) => DimensionText.P().Equals(i, StringComparison.InvariantCultureIgnoreCase);

		/// <summary>
		/// Placeholders give 0, which OnLayout replaces. Other plain numbers are dp turned into
		/// pixels, so 120 at density 2 gives 240. A token that is not a number makes float.Parse
		/// throw a FormatException during layout.
		/// </summary>
		private float ConvertWidth(string width) {
			if (DimensionText.P().Equals(width, StringComparison.InvariantCultureIgnoreCase))
				return 0f;
			if (!width.EndsWith(DimensionText.p()))
				return DpToPx(float.Parse(width, CultureInfo.InvariantCulture));
			// A weight is returned negated. A bare suffix means weight 1, and a "2" before the
			// suffix gives -2.
			var weight = width.Length != 1
				? float.Parse(width.Substring(0, width.Length - 1), CultureInfo.InvariantCulture)
				: 1f;
			return -weight;
		}

		/// <summary>
		/// Only primary keys, which are 0 or above, qualify. Opposite views are recycled together
		/// with their primary in OnDraw.
		/// </summary>
		private bool IsRecyclable(KeyValuePair<int, View> item) => item.Key >= 0 && !_itemIndexArray.Contains(item.Key);

		#endregion

		#region Default Content View creation ("TextView" only)
		private bool TryLoadItemsResource(int resId) {
			var typeName = Resources!.GetResourceTypeName(resId);
			// Only the resource type named by DimensionText.M() is read. If ObtainTypedArray
			// fails, the same resource is read again as a plain string array.
			if (typeName == DimensionText.M()) {
				TypedArray tmpTypedArray;
				try {
					tmpTypedArray = Resources.ObtainTypedArray(resId)!;
				} catch (Exception e) {
					Log.Error(DimensionText.F(), string.Format(DimensionText.m(), resId, e.Message));
					try {
						ItemsSourceMulti = new List<IReadOnlyCollection<object?>>() {
							Resources.GetStringArray(resId)!.Cast<object?>().ToList()
						};
						return true;
					} catch (Exception) {
						Log.Error(DimensionText.F(), DimensionText.N());
					}
					// Only when the string-array fallback fails too is false returned, and the
					// caller loads the defaults next.
					return false;
				}

				using (tmpTypedArray) {
					var count = tmpTypedArray.Length();
					if (count > 0) {
						var itemsValues = new List<IReadOnlyCollection<object?>>(count);
						var tmpArrayId = tmpTypedArray.GetResourceId(0, 0);
						// If the first entry is not a resource reference, the resource is treated
						// as a flat string array and becomes a single wheel.
						if (tmpArrayId == 0) {
							try {
								itemsValues.Add(Resources.GetStringArray(resId)!.Cast<object?>().ToList());
							} catch (Exception) {
								Log.Error(DimensionText.F(), DimensionText.N());
							}
						} else {
							// Otherwise every entry references a string array and becomes one
							// wheel. Entries that fail are logged and skipped, so later arrays
							// move to earlier wheel positions.
							for (var i = 0; i < count; i++) {
								tmpArrayId = tmpTypedArray.GetResourceId(i, 0);
								if (tmpArrayId != 0) {
									try {
										itemsValues.Add(Resources.GetStringArray(tmpArrayId)!.Cast<object?>().ToList());
									} catch (Exception) {
										Log.Error(DimensionText.F(), DimensionText.n());
									}
								} else
									Log.Error(DimensionText.F(), string.Format(DimensionText.O(), tmpArrayId));
							}
						}

						// An empty typed array leaves the current items unchanged.
						ItemsSourceMulti = itemsValues;
					}

					tmpTypedArray.Recycle();
				}
			} else {
				// This branch also reaches the final return true, so the caller does not load the
				// defaults.
				Log.Error(DimensionText.F(), DimensionText.o());
			}

			return true;
		}
		#endregion

		protected override void Dispose(bool disposing) {
			// Wheels, with their scrollers and cached views, are released only on an explicit
			// dispose.
			if (disposing) {
				var oldWheels = Wheels.ToList();
				Wheels.Clear();
				oldWheels.ForEach(i => i.Dispose());
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Projection of a point on a cylinder whose radius is half the content height: sin gives
		/// the vertical offset from the centre and 1 − cos the depth.
		/// </summary>
		private float PerspectiveTransY(float factor) => (float)(_halfHeight * Math.Sin(factor));

		private float PerspectiveTransZ(float factor) => (float)(_halfHeight * (1d - Math.Cos(factor)));

		#region Touch stuff
		private void SetGestureListener() {
			// State captured by the closure and shared by all events of one gesture: the touched
			// wheel, whether the slop is still pending, and the start y and offset.
			WheelPickerState? activeItem = null;
			bool dragPending = true;
			float touchStartY = 0f;
			float touchStartOffset = 0f;

			Touch += (_, eventArgs) => {
				var motionEvent = eventArgs.Event!;
				// Every event is marked handled, including touches outside the wheels.
				eventArgs.Handled = true;

				switch (motionEvent.Action) {
				case MotionEventActions.Down:
					// Stops parent containers from taking over the gesture while a wheel is
					// touched.
					Parent?.RequestDisallowInterceptTouchEvent(true);

					float touchX = motionEvent.GetX();
					// The touched wheel is found by x position; touches in the gaps between wheels
					// leave no active wheel and are not handled.
					var wheel = Wheels.FirstOrDefault(i => touchX >= i.ContentBounds.Left && touchX <= i.ContentBounds.Right);

					activeItem = wheel;
					if (wheel == null) return;

					wheel.Velocity.Clear();
					wheel.Velocity.AddMovement(motionEvent);

					// A touch on a moving wheel starts a drag at once, without waiting for the
					// slop.
					dragPending = wheel.Scroller.IsFinished;

					if (!wheel.Scroller.IsFinished) {
						// Stops the worker loop and the scroller so the finger takes over from the
						// current offset.
						wheel.Cancellation.Cancel();
						wheel.Scroller.AbortAnimation();
					}

					touchStartY = motionEvent.GetY();
					touchStartOffset = wheel.ScrollOffset;
					break;

				case MotionEventActions.Move:
					if (activeItem == null) return;

					float lastMotionY = motionEvent.GetY();

					if (dragPending) {
						// For example, a scaled slop of 16 gives _touchSlop 8, so a Move less than
						// 8 px from the Down point is ignored.
						if (Math.Abs(touchStartY - lastMotionY) < _touchSlop)
							return;
						dragPending = false;
					}

					activeItem.Velocity.AddMovement(motionEvent);

					var dY = lastMotionY - touchStartY;

					if (Math.Abs(dY) >= 1) {
						// The offset moves against the finger: dragging down 30 px from offset 220
						// gives 190, which shows earlier items.
						var offset = touchStartOffset - dY;
						// Changes of 0.1 px or less are not redrawn.
						if (Math.Abs(activeItem.ScrollOffset - offset) > 0.1f) {
							activeItem.ScrollOffset = offset;
							Invalidate();
						}
					}
					break;

				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					Parent?.RequestDisallowInterceptTouchEvent(false);

					// A touch that never passed the slop is treated as a tap and does not move the
					// wheel. When Down interrupted a running scroll, dragPending is false, so the
					// wheel is always snapped again.
					if (dragPending) return;
					if (activeItem == null) return;

					var di = motionEvent.GetY() - touchStartY;
					// The last position is applied before the fling or snap starts from it.
					activeItem.ScrollOffset = touchStartOffset - di;

					activeItem.Velocity.AddMovement(motionEvent);
					// Velocity in pixels per second, capped at the platform maximum.
					activeItem.Velocity.ComputeCurrentVelocity(1000, _maximumFlingVelocity);
					var velocityY = (int)Math.Round(activeItem.Velocity.YVelocity);
					try {
						if (Math.Abs(velocityY) >= _minimumFlingVelocity) {
							if (EnableTrace)
								Log.Debug(DimensionText.F(), string.Format(DimensionText.S(), velocityY, _minimumFlingVelocity, activeItem.ScrollOffset, activeItem.MinOffset, activeItem.MaxOffset));
							// The Scroller works in the wheel's scroll units, so the finger
							// velocity is negated: dragging down moves to lower scroll positions.
							// The overshoot is limited to about two items (2.1 × ItemHeight).
							activeItem.Scroller.Fling(0, (int)Math.Round(activeItem.ScrollOffset), 0, -velocityY, 0, 0, activeItem.MinOffset, activeItem.MaxOffset, 0, (int)Math.Round(activeItem.ItemHeight * 2.1f));
						} else {
							// snap to the nearest item
							var index = ComputeWheelCurrentIndex(activeItem, activeItem.ScrollOffset, true, true);
							float itemTextY = ComputeWheelValuePosition(activeItem, index);
							if (EnableTrace)
								Log.Debug(DimensionText.F(), string.Format(DimensionText.s(), activeItem.ScrollOffset, index, itemTextY));
							// For example, offset 240 with a slot of 44 and half 2 rounds to index
							// 3, at position 220, so the wheel scrolls -20 over 400 ms.
							activeItem.Scroller.StartScroll(0, (int)Math.Round(activeItem.ScrollOffset), 0, (int)Math.Round(itemTextY - activeItem.ScrollOffset), 400);
						}
					} catch (Exception e) {
						Log.Error(DimensionText.F(), e.Message);
						throw;
					}

					// Runs on a worker thread, which is why the loop updates the view only through
					// PostInvalidate and Post. The released wheel is passed, as the next touch may
					// change activeItem before the worker starts.
					var releasedItem = activeItem;
					Task.Run(() => StartScrolling(releasedItem));
					break;
				}
			};
		}
		#endregion

		#region scrolling management
		/// <summary>
		/// Use - but not start - the existing scroller of a wheel to gradually change its position
		/// </summary>
		/// <param name="wheel"></param>
		/// <returns></returns>
		private async Task StartScrolling(WheelPickerState wheel) {
			// Cancels any earlier loop for this wheel and installs a new source; the old loop
			// stops at its next check.
			wheel.Cancellation.Cancel();
			var source = wheel.Cancellation = new CancellationTokenSource();

			if (wheel.Items == null || wheel.Items.Count == 0)
				return;

			// While the scroller runs, its current y is copied into the wheel roughly every 10 ms
			// and a redraw is posted.
			while (!source.IsCancellationRequested) {

				if (wheel.Scroller.IsFinished) {
					var index = ComputeWheelCurrentIndex(wheel, wheel.ScrollOffset, true, true);
					var itemTextY = ComputeWheelValuePosition(wheel, index);
					var currentRounded = (int)Math.Round(wheel.ScrollOffset);
					var itemTextYRounded = (int)Math.Round(itemTextY);

					// A fling can stop between items. More than 4 px away from the nearest item,
					// another 400 ms snap starts. For example, 250 rounds to index 4 at 264, so
					// the wheel scrolls 14 more.
					if (Math.Abs(itemTextYRounded - currentRounded) > 4) {
						if (EnableTrace)
							Log.Debug(DimensionText.F(), string.Format(DimensionText.T(), itemTextY, currentRounded, itemTextYRounded));

						wheel.Scroller.StartScroll(0, currentRounded, 0, itemTextYRounded - currentRounded, 400);
						continue;
					}

					// Within 4 px the offset is set to the exact item position.
					if (currentRounded != itemTextYRounded) {
						wheel.ScrollOffset = itemTextYRounded;
						PostInvalidate();
					}

					// The loop index is mapped back to an item index for circular wheels.
					wheel.SelectedIndex = GetItemIndex(wheel, index);

					// recenter circular wheels when too far from the middle loop
					if (wheel.IsCircular && Math.Abs(MiddleLoopIndex - itemTextYRounded) > HalfLoopIndex) {
						wheel.ScrollOffset = ComputeWheelValuePosition(wheel, GetLoopIndex(wheel, wheel.SelectedIndex));
						PostInvalidate();
					}

					if (EnableTrace) {
						Log.Debug(DimensionText.F(), string.Format(DimensionText.t(), index, wheel.SelectedIndex, wheel.Items?.Skip(wheel.SelectedIndex).FirstOrDefault(), wheel.ScrollOffset));
					}

					// The command parameter is a value tuple of the wheel index, the new index and
					// a snapshot of all selected indices.
					var commandArgs = (wheel.WheelIndex, wheel.SelectedIndex, SelectedItemsIndex);
					var eventArgs = new WheelChangedEventArgs(wheel.WheelIndex, wheel.SelectedIndex);
					void doPost() {
						SelectedItemIndexChanged?.Invoke(this, eventArgs);

						if (SelectedItemIndexChangedCommand?.CanExecute(commandArgs) ?? false)
							SelectedItemIndexChangedCommand?.Execute(commandArgs);
					}
					// The event and the command run on the UI thread. They fire each time the loop
					// settles, even when the index did not change.
					Post(doPost);
					break;
				}

				// The loop continues without waiting when the scroller reports no step or the
				// offset already matches its y.
				if (!wheel.Scroller.ComputeScrollOffset() || Math.Abs(wheel.ScrollOffset - wheel.Scroller.CurrY) <= 0.1)
					continue;

				wheel.ScrollOffset = wheel.Scroller.CurrY;
				PostInvalidate();

				try {
					// Cancellation ends the wait early, and the while condition then exits the
					// loop.
					await Task.Delay(10, source.Token);
				} catch (TaskCanceledException) {
				}
			}
		}

        /// <summary>
        /// Spins a wheel by a number of items
        /// </summary>
        /// <param name="items"></param>
        /// <param name="wheelIndex"></param>
        public void Spin(int items, int wheelIndex) {
			// wheelIndex must be a valid wheel index.
			var wheel = Wheels[wheelIndex];

			var wheelCurrentIndex = ComputeWheelCurrentIndex(wheel, wheel.ScrollOffset, true, true);

			// The target is the rounded, clamped current index plus items. The sum is not clamped,
			// so the snap in StartScrolling settles a non-circular wheel on an end item.
			var itemTextY = ComputeWheelValuePosition(wheel, wheelCurrentIndex + items);

			// Spin duration grows with the item count: the speed rises by a fifth of the minimum
			// fling velocity per item, never below the minimum. Example: minimum 50, 10 items
			// gives speed 100; with ItemHeight 40 the duration is 10*40*1000/100 = 4000 ms.
			var velocity = Math.Max(_minimumFlingVelocity, _minimumFlingVelocity * Math.Abs(items) / 5);
			wheel.Scroller.StartScroll(0, (int)Math.Round(wheel.ScrollOffset), 0, (int)Math.Round(itemTextY - wheel.ScrollOffset), (int)Math.Round(Math.Abs(items) * wheel.ItemHeight * 1000f / velocity));

			// The worker animates the scroll and snaps at the end.
			Task.Run(() => StartScrolling(wheel));
		}


		#endregion

		#region helpers

		/// <summary>
		/// Computes the scroll position and limits of a wheel
		/// </summary>
		/// <param name="wheel"></param>
		private void ComputeVisibleItems(WheelPickerState wheel) {
			// Puts the selected item at the centre and recomputes the fling limits. For example, 7
			// non-circular items with a slot of 44 and half 2 give a minimum of 88 and a maximum
			// of (6 + 2) × 44 = 352.
			wheel.ScrollOffset = ComputeWheelValuePosition(wheel, GetLoopIndex(wheel, wheel.SelectedIndex));
			wheel.MinOffset = (int)Math.Round(ComputeWheelValuePosition(wheel, 0));
			wheel.MaxOffset = (int)Math.Round(
				ComputeWheelValuePosition(wheel,
					wheel.IsCircular ? 20000 : GetLoopIndex(wheel, wheel.Count - 1)
				));
		}

		/// <summary>
		/// Computes the scroll position and limits of all wheels
		/// </summary>
		private void ComputeVisibleItems() => Wheels.ForEach(ComputeVisibleItems);

		/// <summary>Computes the scroll position of an item of a wheel</summary>
		/// <param name="wheel"></param>
		/// <param name="loopIndex"></param>
		/// <returns>position of the scroll for this wheel</returns>
		private float ComputeWheelValuePosition(WheelPickerState wheel, int loopIndex) {
			// Scroll position of a loop index: each slot is item height plus spacing, shifted by
			// half the visible count so loop index 0 sits at the centre. Example: ItemHeight 40,
			// spacing 4, 5 visible items (half 2), loop index 3 gives 44 * 5 = 220.
			return (wheel.ItemHeight + verticalSpaceBetweenItems) * (loopIndex + visibleItemMinus1Div2);
		}

		/// <summary>
		/// Computes the index of the item at a scroll position
		/// </summary>
		/// <param name="wheel"></param>
		/// <param name="scroll">scroll position</param>
		/// <param name="clamp">clamp the result to the items of non circular wheels</param>
		/// <param name="useRound"></param>
		/// <returns></returns>
		private int ComputeWheelCurrentIndex(WheelPickerState wheel
			, float scroll
			, bool clamp = false
			, bool useRound = false
		) {
			// A zero row height would divide by zero, so 0 is returned.
			if (wheel.ItemHeight < float.Epsilon)
				return 0;

			var itemCount = wheel.Count;
			// Floor picks the slot containing the offset, for drawing; round picks the nearest
			// item, for snapping. For example, 250 / 44 = 5.68 gives 5 or 6, minus the half count.
			var ret = (useRound
				? (int)Math.Round(scroll / (wheel.ItemHeight + verticalSpaceBetweenItems))
				: (int)Math.Floor(scroll / (wheel.ItemHeight + verticalSpaceBetweenItems))
			)
			- visibleItemMinus1Div2;

			// Non-circular wheels are clamped to the item range; with no items the result is 0.
			if (clamp && !wheel.IsCircular) {
				if (ret >= itemCount) ret = itemCount - 1;
				if (ret < 0) ret = 0;
			}

			return ret;
		}

		#endregion

		/// <summary>
		/// Per-row cache kept between frames. It holds the primary and opposite views, whether the
		/// primary is the in-band one, the item index and offset at the last layout (which let
		/// OnDraw skip unchanged rows), visibility, a pending flag set when a view's content
		/// changes, the alpha, the curve matrix and the final bounds.
		/// </summary>
		internal class ItemHolder {
			private View? primaryView;
			private View? secondaryView;
			/// <summary>
			/// True when the primary view was made in the selected style, so DrawText draws it
			/// inside the band.
			/// </summary>
			private bool primaryFirst;
			private int itemIndex;
			private float offset;
			private bool visible;
			private bool pending;
			/// <summary>
			/// Starts at 1 and is overwritten by LayoutItem before each draw of the row.
			/// </summary>
			private int alpha = 1;
			private readonly Matrix curveMatrix = new Matrix();
			private readonly Rect bounds = new Rect();

			public View? GetPrimaryView() => primaryView;
			public void SetPrimaryView(View? view) => primaryView = view;
			public View? GetSecondaryView() => secondaryView;
			public void SetSecondaryView(View? view) => secondaryView = view;
			public bool GetPrimaryFirst() => primaryFirst;
			public void SetPrimaryFirst(bool value) => primaryFirst = value;
			public int GetAlpha() => alpha;
			public void SetAlpha(int value) => alpha = value;
			public Matrix GetCurveMatrix() => curveMatrix;
			public Rect GetBounds() => bounds;
			public int GetItemIndex() => itemIndex;
			public void SetItemIndex(int value) => itemIndex = value;
			public float GetOffset() => offset;
			public void SetOffset(float value) => offset = value;
			public bool IsVisible() => visible;
			public void SetVisible(bool value) => visible = value;
			public bool IsPending() => pending;
			public void SetPending(bool value) => pending = value;
		}
	}
}
