/*
 * Checks that DimensionParser turns a number with a unit into pixels for the host's display
 * metrics through both ToPixels and TryToPixels, whatever the current culture. It also checks that
 * an unknown unit or a missing number fails in both: TryToPixels gives false and 0, and ToPixels
 * throws NumberFormatException.
 */
using System.Globalization;
using Android.Util;
using Java.Lang;
using WheelPickerSupport;
using Xunit;

namespace Valvonix.Tests {
	public class DimensionParserTests {
		static readonly DisplayMetrics Metrics = Host.Context.Resources.DisplayMetrics;

		/// <summary>
		/// The expected pixels assume 2 px per dp and per sp, and 320 px per inch: 9 pt is 9/72 in,
		/// or 40 px, and 127 mm is 5 in, or 1600 px. Units match in any case, and only the first
		/// number with its unit counts.
		/// </summary>
		[Theory]
		[InlineData("10px", 10f)]
		[InlineData("10dp", 20f)]
		[InlineData("10dip", 20f)]
		[InlineData("10sp", 20f)]
		[InlineData("9pt", 40f)]
		[InlineData("2in", 640f)]
		[InlineData("127mm", 1600f)]
		[InlineData("12DP", 24f)]
		[InlineData("height 3px and 5dp", 3f)]
		public void EachUnitConvertsToPixels(string value, float pixels) {
			var parser = new DimensionParser();
			Assert.Equal(pixels, parser.ToPixels(value, Metrics), 3);
			Assert.True(parser.TryToPixels(value, Metrics, out var converted));
			Assert.Equal(pixels, converted, 3);
		}

		[Theory]
		[InlineData("de-DE")]
		[InlineData("fr-FR")]
		public void TheNumberDoesNotDependOnTheCulture(string culture) {
			var current = CultureInfo.CurrentCulture;
			// These cultures don't use a point as the decimal mark, so "1.5" must still be read as
			// 1.5; the finally restores the culture for the tests that follow.
			CultureInfo.CurrentCulture = new CultureInfo(culture);
			try {
				Assert.True(new DimensionParser().TryToPixels("1.5dp", Metrics, out var converted));
				Assert.Equal(3d, converted, 3);
			} finally {
				CultureInfo.CurrentCulture = current;
			}
		}

		[Theory]
		[InlineData("10em")]
		[InlineData("dp")]
		[InlineData("12")]
		public void AnUnknownUnitOrNoNumberFails(string value) {
			var parser = new DimensionParser();
			Assert.False(parser.TryToPixels(value, Metrics, out var converted));
			Assert.Equal(0d, converted);
			Assert.Throws<NumberFormatException>(() => parser.ToPixels(value, Metrics));
		}
	}
}
