using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Util;
using Java.Lang;
using System.Collections.Generic;

namespace WheelPickerSupport
{
    /// <summary>
    /// Convert value in a style file (px, dp, sp, mm, in) to pixel values
    /// </summary>
    internal class DimensionParser
    {
        private readonly Regex regex;
        private readonly Dictionary<string, ComplexUnitType> mappings;

        /// <summary>
        /// Convert a string style dimension value to another value
        /// </summary>
        /// <param name="value">A style value (eg 100px)</param>
        /// <param name="metrics">metrics of the target device</param>
        /// <returns>the pixels value of the dimension</returns>
        /// <exception cref="NumberFormatException"></exception>
        public float ToPixels(string value, DisplayMetrics metrics)
        {
            // Any parse failure, including an unknown unit, surfaces as NumberFormatException.
            var (isSucceeded, valueToConvert, unit) = this.TryParse(value);
            if (!isSucceeded)
                throw new NumberFormatException();

            return TypedValue.ApplyDimension(unit, valueToConvert, metrics);
        }

        /// <summary>
        /// Try to convert a string style dimension value to another value
        /// </summary>
        /// <param name="value">A style value (eg 100px)</param>
        /// <param name="metrics">metrics of the target device</param>
        /// <returns>true if the conversion is a success</returns>
        public bool TryToPixels(string value, DisplayMetrics metrics, out double converted)
        {
            var (isSucceeded, valueToConvert, unit) = TryParse(value);
            
            // On failure converted is set to 0 so the out parameter is always assigned.
            if (isSucceeded)
                converted = TypedValue.ApplyDimension(unit, valueToConvert, metrics);
            else
                converted = 0;
            
            return isSucceeded;
        }

        private (bool isSucceeded, float Value, ComplexUnitType UnitType) TryParse(string value)
        {
            MatchCollection matchCollection = regex.Matches(value);

            // No match means failure; Dip in the tuple is only a placeholder and is never applied.
            if (matchCollection.Count <= 0)
                return (false, 0, ComplexUnitType.Dip);

            // Only the first match is used, so any later dimension in the text is ignored.
            var match = matchCollection[0];

            // Group 1 is parsed with the invariant culture, as dimensions don't depend on the culture.
            var convertedValue = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            // string.Concat on a Group yields its captured text; lowercasing lets "DP" or "Px"
            // match the lowercase keys.
            var str = string.Concat(match.Groups[3]).ToLower();

            // A unit that matched the pattern but has no mapping fails the parse instead of
            // defaulting to dip.
            if(!mappings.TryGetValue(str, out var unit))
                return (false, 0, ComplexUnitType.Dip);

            return (true, convertedValue, unit);
        }

        public DimensionParser()
        {
            regex = new Regex(DimensionText.Regex);
            // Both "dp" and "dip" map to Dip, so either spelling converts the same way.
            mappings = new Dictionary<string, ComplexUnitType>
            {
                { DimensionText.px, ComplexUnitType.Px },
                { DimensionText.dp, ComplexUnitType.Dip },
                { DimensionText.dip, ComplexUnitType.Dip },
                { DimensionText.sp, ComplexUnitType.Sp },
                { DimensionText.pt, ComplexUnitType.Pt },
                { DimensionText.@in, ComplexUnitType.In },
                { DimensionText.mm, ComplexUnitType.Mm },
            };
        }
    }
}
