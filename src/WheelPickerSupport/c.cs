using System;

namespace WheelPickerSupport
{
    internal static class c
    {
        /// <summary>
        /// Trial check: true once the current UTC time has passed FixedClock.CreatedAt
        /// </summary>
        public static bool A()
        {
            return DateTime.UtcNow > FixedClock.CreatedAt;
        }
    }
}
