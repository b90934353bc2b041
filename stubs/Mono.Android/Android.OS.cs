// Stands in for Android's API (Mono.Android) here: the platform version and the clock.
namespace Android.OS;

public static class Build
{
    public static class VERSION
    {
        /// <summary>The stand-in answers as API level 34.</summary>
        public static BuildVersionCodes SdkInt => (BuildVersionCodes)34;
    }
}

public enum BuildVersionCodes { Lollipop = 21, O = 26 }

public static class SystemClock
{
    public static long UptimeMillis() => Environment.TickCount64;
}
