using System;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Valvonix.WheelPickerCore {
	/// <summary>
	/// Creates or updates the view of an item of a wheel; returns null to use the default text view.
	/// viewChanged(view, true) asks the picker to lay the view out again and redraw it.
	/// </summary>
	public delegate View? ItemFactoryDelegate(Context context, int wheelIndex, int itemIndex, View? reusableView, bool selected, object? value, Rect bounds, Action<View, bool> viewChanged);
}
