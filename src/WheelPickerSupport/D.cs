using System;
using System.Collections.Generic;
using System.Linq;

namespace WheelPickerSupport
{
    internal static class D
    {
        /// <summary>
        /// The first item of the source, or the fallback when it is empty
        /// </summary>
        public static T A<T>(IEnumerable<T> source, T fallback)
        {
            return source.FirstOrDefault(fallback);
        }

        /// <summary>
        /// Radians to degrees
        /// </summary>
        public static float a(float radians)
        {
            return (float)(radians * 180d / Math.PI);
        }
    }
}
