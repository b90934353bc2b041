/*
 * Checks WheelPicker's properties without touch. It covers attributes read from a layout against
 * the WheelPickerStyle defaults, and how ItemsSource and its variants turn lists into wheels. It
 * also covers how the selection follows collection changes, is clamped, has its count validated
 * and raises PropertyChanged. The last test keeps VisibleItemCount odd and at least two.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Android.Graphics;
using Valvonix.WheelPickerCore;
using WheelPickerSupport;
using Xunit;

namespace Valvonix.Tests {
	public class WheelPickerTests {
		static readonly string[] Five = { "a", "b", "c", "d", "e" };
		static readonly string[] Three = { "x", "y", "z" };

		[Fact]
		public void CreateFromLayoutReadsAttributesOverTheStyle() {
			var view = Host.FromLayout("app:visibleItemCount=\"7\" app:itemTextSize=\"20sp\" app:horizontalSpaceBetweenWheels=\"10dp\" "
				+ "app:verticalSpaceBetweenItems=\"3px\" app:isCurved=\"false\" app:fadingItems=\"false\" app:showSelectionLines=\"false\" "
				+ "app:selectedItemTextColor=\"#FF0000\" app:itemAlign=\"right\" app:itemAligns=\"center nowhere left\" "
				+ "app:itemWidths=\"50 60\" app:itemHeights=\"40dp 12em\" app:enableTrace=\"true\"");

			Assert.Equal(7, view.VisibleItemCount);
			// Text size stays in sp, while the 10 dp space is stored as 20 px at density 2 and the
			// 3 px space as given.
			Assert.Equal(20f, view.ItemTextSize);
			Assert.Equal(20f, view.HorizontalSpaceBetweenWheels);
			Assert.Equal(3f, view.VerticalSpaceBetweenItems);
			Assert.False(view.IsCurved);
			Assert.False(view.HasFadingItems);
			Assert.False(view.ShowSelectionLines);
			Assert.True(view.EnableTrace);
			Assert.Equal(unchecked((int)0xFFFF0000), view.ItemTextSelectedColor.ToArgb());
			Assert.Equal(WheelItemAlign.Right, view.ItemAlign);
			// The unknown word in itemAligns is dropped, leaving two aligns.
			Assert.Equal(new[] { WheelItemAlign.Center, WheelItemAlign.Left }, view.ItemAligns);
			Assert.Equal("50 60", view.ItemWidths);
			// Of the two heights only 40dp is kept; 12em is dropped.
			Assert.Single(view.ItemHeights!);
			// Values that the layout leaves out come from WheelPickerStyle.
			Assert.Equal(unchecked((int)0xFF3F51B5), view.SelectionLinesColor.ToArgb());
			Assert.Equal(2f, view.SelectionLinesThickness);

			var plain = new WheelPicker(Host.Context);
			// A view made in code takes the style's values and has no item heights.
			Assert.Equal(5, plain.VisibleItemCount);
			Assert.Equal(18f, plain.ItemTextSize);
			Assert.True(plain.IsCurved);
			Assert.Null(plain.ItemHeights);
		}

		[Fact]
		public void ItemsSourceMakesOneWheelPerList() {
			// A flat list of strings makes one wheel; a list of lists makes one wheel for each
			// inner list.
			var view = new WheelPicker(Host.Context) { ItemsSource = Five };
			Assert.Equal(1, view.WheelsCount);
			view.ItemsSource = new[] { Five, Three };
			Assert.Equal(2, view.WheelsCount);
			view.ItemsSource = null;
			Assert.Equal(0, view.WheelsCount);
			view.ItemsSourceSimple = Three;
			Assert.Equal(1, view.WheelsCount);
			view.ItemsSourceMulti = new[] { Five, Three, Five };
			Assert.Equal(3, view.WheelsCount);

			// An int array is refused, and so is a string, though it is a sequence of chars.
			Assert.Throws<ArgumentException>(() => view.ItemsSource = new[] { 1, 2 });
			Assert.Throws<ArgumentException>(() => view.ItemsSource = "abc");
		}

		[Fact]
		public void CollectionChangedUpdatesTheWheelAndKeepsTheSelectionInRange() {
			var items = new ObservableCollection<object?>(Five);
			var view = new WheelPicker(Host.Context) { ItemsSourceMulti = new[] { items }, SelectedItemIndex = 3 };

			items.RemoveAt(4);
			items.RemoveAt(3);
			// With three items left, index 3 is clamped to the last one, 2; adding an item keeps
			// it, and clearing drops it to 0.
			Assert.Equal(2, view.SelectedItemIndex);
			items.Add("f");
			Assert.Equal(2, view.SelectedItemIndex);
			items.Clear();
			Assert.Equal(0, view.SelectedItemIndex);

			// An item replaced in view is drawn anew, though the wheel did not move.
			foreach (var i in Five) items.Add(i);
			view.SelectedItemIndex = 2;
			view.ItemTextSelectedColor = new Color(unchecked((int)0xFFFF0000));
			Host.Drawn(Host.LaidOut(view, 300, 200));
			int SelectedPixels() {
				var bitmap = Host.Drawn(view);
				return (from x in Enumerable.Range(0, 300) from y in Enumerable.Range(0, 200) where bitmap.GetPixel(x, y) == view.ItemTextSelectedColor.ToArgb() select x).Count();
			}
			var before = SelectedPixels();
			// Replacing the selected item with wider text must add red selected-colour pixels on
			// the next draw.
			items[2] = "wwwww";
			Assert.True(SelectedPixels() > before);
		}

		[Fact]
		public void SelectionIsClampedAndRaisesPropertyChanged() {
			var view = new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Three } };
			var changed = new List<string?>();
			view.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			view.SelectedItemsIndex = new[] { 10, -3 };
			// Each index is clamped into its own wheel: 10 becomes 4 for five items, and −3
			// becomes 0.
			Assert.Equal(new[] { 4, 0 }, view.SelectedItemsIndex);
			view.SelectedItemIndex = 1;
			Assert.Equal(new[] { 1, 0 }, view.SelectedItemsIndex);
			// The two assignments raise these three property names, in this order.
			Assert.Equal(new[] { DimensionText.I(), DimensionText.I(), DimensionText.g() }, changed);

			view.SelectedItemsIndex = new[] { 1, 0 };
			view.SelectedItemIndex = 1;
			// Assigning values that are already selected raises nothing more.
			Assert.Equal(3, changed.Count);
		}

		[Fact]
		public void SelectedItemsIndexOfAnotherCountThrowsAndChangesNothing() {
			var view = new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Three } };
			view.SelectedItemsIndex = new[] { 2, 1 };

			Assert.Throws<ArgumentException>(() => view.SelectedItemsIndex = new[] { 0 });
			Assert.Throws<ArgumentException>(() => view.SelectedItemsIndex = new[] { 0, 0, 0 });
			// The rejected lists leave the earlier selection as it was.
			Assert.Equal(new[] { 2, 1 }, view.SelectedItemsIndex);
		}

		[Fact]
		public void VisibleItemCountNeedsTwoRowsAndIsOdd() {
			var view = new WheelPicker(Host.Context);
			// A single row throws and leaves the default of 5.
			Assert.Throws<ArithmeticException>(() => view.VisibleItemCount = 1);
			Assert.Equal(5, view.VisibleItemCount);
			view.VisibleItemCount = 2;
			// An even count rounds up to the next odd one: 2 becomes 3 and 4 becomes 5.
			Assert.Equal(3, view.VisibleItemCount);
			view.VisibleItemCount = 4;
			Assert.Equal(5, view.VisibleItemCount);
		}
	}
}
