/*
 * Measures, lays out and draws WheelPicker views on the host context at density 2, then checks the
 * measured sizes, the wheel slots read through Host.Slots, and the pixels of the drawn bitmap.
 * Most drawing cases use five rows in a 200 px high view, so each row is 40 px and the selected
 * band runs from 80 to 120. Width rules, gravities, count checks, templates, look properties and
 * trace logging are each covered.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Valvonix.WheelPickerCore;
using WheelPickerSupport;
using Xunit;

namespace Valvonix.Tests {
	public class LayoutAndDrawingTests {
		static readonly string[] Five = { "a", "b", "c", "d", "e" };
		const int Red = unchecked((int)0xFFFF0000), Green = unchecked((int)0xFF00FF00), Blue = unchecked((int)0xFF0000FF);

		/// <summary>
		/// Colours are packed ARGB, so shift 16 gives red, shift 8 gives green and shift 0 gives
		/// blue.
		/// </summary>
		static int Channel(int color, int shift) => (color >> shift) & 0xFF;

		/// <summary>
		/// The width is always exactly 300 and only the height spec varies, so the result shows how
		/// each mode bounds the natural height.
		/// </summary>
		static int Measure(WheelPicker view, MeasureSpecMode mode, int size) {
			view.Measure(View.MeasureSpec.MakeMeasureSpec(300, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(size, mode));
			return view.MeasuredHeight;
		}

		[Fact]
		public void MeasureGivesTheRowsCurvedAndPaddedInEachMode() {
			// Rows of 40 dp (80 px): 5 of them and 4 spaces of 5 px are 420 px, 268 on the curve, plus 16 of padding.
			var view = new WheelPicker(Host.Context) { ItemsSource = Five, ItemHeights = new[] { 40d }, VerticalSpaceBetweenItems = 5, IsCurved = false };
			view.SetPadding(0, 10, 0, 6);

			// Flat: 420 + 10 + 6 = 436. Curved: 268 + 16 = 284, which AtMost 500 leaves alone
			// while AtMost 150 and Exactly 100 cut it down.
			Assert.Equal(436, Measure(view, MeasureSpecMode.Unspecified, 0));
			Assert.Equal(300, view.MeasuredWidth);
			view.IsCurved = true;
			Assert.Equal(284, Measure(view, MeasureSpecMode.Unspecified, 0));
			Assert.Equal(284, Measure(view, MeasureSpecMode.AtMost, 500));
			Assert.Equal(150, Measure(view, MeasureSpecMode.AtMost, 150));
			Assert.Equal(100, Measure(view, MeasureSpecMode.Exactly, 100));
		}

		[Fact]
		public void LayoutSplitsTheWidthEvenlyOrByItemWidths() {
			var view = new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Five, Five }, HorizontalSpaceBetweenWheels = 10 };
			view.SetPadding(10, 0, 10, 0);
			Host.LaidOut(view, 320, 200);
			// 320 px less 20 of padding and two 10 px gaps leaves 280, about 93 px for each wheel,
			// with the slot edges on whole pixels.
			Assert.Equal(new[] { (10, 103), (113, 206), (217, 310) }, Host.Slots(view).Select(i => (i.Slot.Left, i.Slot.Right)));

			// 50 dp, then weights 1 and 3 share what is left.
			view.SetPadding(0, 0, 0, 0);
			view.HorizontalSpaceBetweenWheels = 0;
			view.ItemWidths = $"50 1{DimensionText.p()} 3{DimensionText.p()}";
			Host.LaidOut(view, 400, 200);
			// At density 2, 50 dp is 100 px; the remaining 300 px split 1:3 into 75 and 225.
			Assert.Equal(new[] { (0, 100), (100, 175), (175, 400) }, Host.Slots(view).Select(i => (i.Slot.Left, i.Slot.Right)));

			// The keyword takes the width of the wheel's widest text.
			view.ItemsSource = new[] { new[] { "i", "wwww" }, Five };
			view.ItemWidths = $"{DimensionText.P()} 1{DimensionText.p()}";
			Host.LaidOut(view, 400, 200);
			var widest = new Paint { TextSize = view.SpToPx(view.ItemTextSize) }.MeasureText("wwww");
			// The measured text width is allowed one pixel either way for rounding.
			Assert.InRange(Host.Slots(view)[0].Slot.Width(), widest - 1, widest + 1);

			// A stated width narrower than its slot is placed in it by the wheel's gravity.
			view.ItemsSource = Five;
			view.ItemWidths = "100";
			view.Gravity = GravityFlags.Right;
			Host.LaidOut(view, 400, 200);
			// 100 dp is 200 px, so right gravity puts the bounds at 200 to 400 while the slot
			// keeps the full width.
			Assert.Equal((0, 400, 200, 400), Host.Slots(view).Select(i => (i.Slot.Left, i.Slot.Right, i.Bounds.Left, i.Bounds.Right)).Single());
			view.Gravities = new[] { GravityFlags.CenterHorizontal };
			Host.LaidOut(view, 400, 200);
			// Centred: (400 − 200) / 2 = 100.
			Assert.Equal(100, Host.Slots(view)[0].Bounds.Left);
			view.Alignments = new[] { WheelItemAlign.Left };
			Host.LaidOut(view, 400, 200);
			// Once Alignments is set to Left, the bounds go back to the slot's left edge.
			Assert.Equal(0, Host.Slots(view)[0].Bounds.Left);
		}

		[Fact]
		public void ItemHeightsFromALayoutAreDpConvertedOnce() {
			var view = Host.FromLayout("app:itemHeights=\"40dp\" app:isCurved=\"false\"");
			// The property keeps the layout's dp value; a measured height of 400, five rows of 80
			// px, shows the density was applied once and not twice.
			Assert.Equal(new[] { 40d }, view.ItemHeights);
			view.ItemsSource = Five;
			Assert.Equal(400, Measure(view, MeasureSpecMode.Unspecified, 0));
		}

		[Fact]
		public void ItemWidthsWithWidthLeftOverGiveSlotsSideBySide() {
			var view = new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Five }, ItemWidths = "50 50" };
			Host.LaidOut(view, 300, 200);
			// Two widths of 100 px leave 100 px over, 50 for each wheel.
			Assert.Equal(new[] { (0, 150), (150, 300) }, Host.Slots(view).Select(i => (i.Slot.Left, i.Slot.Right)));

			// With fewer widths than wheels, what is left is shared by all three.
			view.ItemsSource = new[] { Five, Five, Five };
			view.ItemWidths = "50";
			Host.LaidOut(view, 400, 200);
			// The first wheel gets 100 px from its width, and the 300 px left are split 100 each:
			// 200, 100 and 100.
			Assert.Equal(new[] { (0, 200), (200, 300), (300, 400) }, Host.Slots(view).Select(i => (i.Slot.Left, i.Slot.Right)));
		}

		[Fact]
		public void GravitiesOfAnotherCountThrowAndItemAlignsOfAnotherCountWarn() {
			var view = new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Five } };
			// A gravity count unlike the wheel count is refused, while an align count unlike it
			// only writes a warning line.
			Assert.Throws<ArgumentException>(() => view.Gravities = new[] { GravityFlags.Right });

			var log = Host.Logged(() => view.ItemAligns = new[] { WheelItemAlign.Right, WheelItemAlign.Right, WheelItemAlign.Left });
			Assert.Contains($"W/{DimensionText.F()}: {DimensionText.f()}", log);
		}

		[Fact]
		public void DrawPaintsTheBandRowInTheSelectedColourAndTheWatermark() {
			var view = new WheelPicker(Host.Context) {
				ItemsSource = Five, SelectedItemIndex = 2, IsCurved = false, HasFadingItems = false,
				ItemTextColor = new Color(Blue), ItemTextSelectedColor = new Color(Red), ItemAlign = WheelItemAlign.Right,
			};
			var bitmap = Host.Drawn(Host.LaidOut(view, 300, 200));
			var pixels = (from x in Enumerable.Range(0, 300) from y in Enumerable.Range(0, 200) select (x, y, c: bitmap.GetPixel(x, y))).ToList();

			// Rows of 40 px: the band is the middle one, from 80 to 120, and its lines 1 dp on either side of its edges.
			var red = pixels.Where(i => i.c == Red).ToList();
			Assert.NotEmpty(red);
			// Red appears only in the selected text, which stays inside the band rows, give or
			// take the 1 px lines.
			Assert.All(red, i => Assert.InRange(i.y, 79, 121));
			// With right alignment, the selected text sits in the rightmost sixth of the width.
			Assert.All(red, i => Assert.InRange(i.x, 250, 300));
			Assert.Contains(pixels, i => i.c == Blue && i.y < 80);
			Assert.Contains(pixels, i => i.c == Blue && i.y > 120);

			// The trial watermark is drawn near the left edge in green while the check holds.
			Assert.Equal(c.A(), pixels.Any(i => i.x < 40 && Channel(i.c, 8) > Channel(i.c, 16) && Channel(i.c, 8) > Channel(i.c, 0)));
		}

		[Fact]
		public void ATemplateViewIsDrawnAndLaidOutAgainWhenItReportsAChange() {
			TextView? selected = null;
			Action<View, bool>? changed = null;
			var view = new WheelPicker(Host.Context) { ItemsSource = Five, SelectedItemIndex = 2, IsCurved = false, HasFadingItems = false };
			// The factory reuses the recycled view when it is a TextView, calls viewChanged with
			// false on every call, and keeps the view and callback of item 2 while it is selected.
			view.ItemsSimpleTemplates = new ItemFactoryDelegate[] {
				(context, wheel, item, reusable, isSelected, value, bounds, viewChanged) => {
					var text = reusable as TextView ?? new TextView(context) { Text = "#" + value };
					text.SetTextSize(ComplexUnitType.Px, 30);
					text.SetTextColor(new Color(Green));
					viewChanged(text, false);
					if (isSelected && item == 2) (selected, changed) = (text, viewChanged);
					return text;
				}
			};
			var bitmap = Host.Drawn(Host.LaidOut(view, 300, 200));
			// The template's green text must appear within the band rows 80 to 119.
			Assert.Contains(Enumerable.Range(0, 300), x => Enumerable.Range(80, 40).Any(y => bitmap.GetPixel(x, y) == Green));
			var top = selected!.Top;

			selected.Text = "#c is wider now";
			changed!(selected, true);
			// Reporting a change with true lays the view out again at the origin, at its new size.
			Assert.Equal((0, 0), (selected.Left, selected.Top));
			var width = selected.Width;
			Host.Drawn(view);
			// Drawing moves it back to its first top and keeps the width from that new layout.
			Assert.Equal((top, width), (selected.Top, selected.Width));
		}

		[Fact]
		public void LookPropertiesChangeWhatIsMeasuredAndDrawn() {
			var view = new WheelPicker(Host.Context) { ItemsSource = Five, IsCurved = false, ItemTextSize = 10, ItemAlign = WheelItemAlign.Right };
			var small = Measure(view, MeasureSpecMode.Unspecified, 0);
			view.ItemTextSize = 30;
			// Tripling the text size makes the rows, and so the measured height, more than twice
			// as tall.
			Assert.True(Measure(view, MeasureSpecMode.Unspecified, 0) > small * 2);

			// The band's top line is at 80 px, as thick as set.
			view.SelectionLinesColor = new Color(Green);
			view.SelectionLinesThickness = 6;
			var bitmap = Host.Drawn(Host.LaidOut(view, 300, 200));
			// A 6 px line at the band's top edge covers rows 78 and 82 but not 76 or 84.
			Assert.Equal(new[] { 0, Green, Green, 0 }, new[] { 76, 78, 82, 84 }.Select(y => bitmap.GetPixel(0, y)));
			view.ShowSelectionLines = false;
			Assert.Equal(0, Host.Drawn(view).GetPixel(0, 80));

			view.EnableTrace = true;
			// With tracing on, layout writes a debug line to the error stream, which Host.Logged
			// captures.
			Assert.Contains($"D/{DimensionText.F()}: {DimensionText.K()}", Host.Logged(() => Host.LaidOut(view, 300, 200)));
		}
	}
}
