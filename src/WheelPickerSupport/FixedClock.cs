/*
 * Each read of CreatedAt builds a UTC DateTime from the current CreatedTicks value.
 */
using System;

namespace WheelPickerSupport
{
    internal static class FixedClock
    {
        public static DateTime CreatedAt
            => new DateTime(CreatedTicks, DateTimeKind.Utc);

        public static long CreatedTicks = 637573150734168671L;
    }
}
