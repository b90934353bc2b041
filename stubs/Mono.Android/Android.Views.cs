// Stands in for Android's API (Mono.Android) here: views, their measure and layout passes, gravity and touch.
// No window drives the passes: the host calls Measure, Layout, Draw and DispatchTouchEvent, and Post runs at once.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Views;

public class View : IDisposable
{
    public View(IntPtr javaReference, JniHandleOwnership transfer) { }
    public View(Context context) : this(context, null) { }
    public View(Context context, IAttributeSet? attrs) : this(context, attrs, 0) { }
    public View(Context context, IAttributeSet? attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
    public View(Context context, IAttributeSet? attrs, int defStyleAttr, int defStyleRes) => Context = context;

    public Context? Context { get; }
    public Resources? Resources => Context?.Resources;
    public IViewParent? Parent { get; }
    public ViewGroup.LayoutParams? LayoutParameters { get; set; }

    public int PaddingLeft { get; private set; }
    public int PaddingTop { get; private set; }
    public int PaddingRight { get; private set; }
    public int PaddingBottom { get; private set; }

    public void SetPadding(int left, int top, int right, int bottom)
    {
        (PaddingLeft, PaddingTop, PaddingRight, PaddingBottom) = (left, top, right, bottom);
        RequestLayout();
    }

    public int MeasuredWidth { get; private set; }
    public int MeasuredHeight { get; private set; }
    public int Left { get; private set; }
    public int Top { get; private set; }
    public int Right { get; private set; }
    public int Bottom { get; private set; }
    public int Width => Right - Left;
    public int Height => Bottom - Top;

    public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

    protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        => SetMeasuredDimension(ResolveSize(0, widthMeasureSpec), ResolveSize(0, heightMeasureSpec));

    protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) => (MeasuredWidth, MeasuredHeight) = (measuredWidth, measuredHeight);

    /// <summary>The size wanted, as the spec allows: its size when exact, at most its size when capped.</summary>
    public static int ResolveSize(int size, int measureSpec) => MeasureSpec.GetMode(measureSpec) switch
    {
        MeasureSpecMode.Exactly => MeasureSpec.GetSize(measureSpec),
        MeasureSpecMode.AtMost => Math.Min(size, MeasureSpec.GetSize(measureSpec)),
        _ => size,
    };

    public void Layout(int l, int t, int r, int b)
    {
        var changed = (l, t, r, b) != (Left, Top, Right, Bottom);
        (Left, Top, Right, Bottom) = (l, t, r, b);
        OnLayout(changed, l, t, r, b);
    }

    protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

    public void Draw(Canvas canvas) => OnDraw(canvas);

    protected virtual void OnDraw(Canvas canvas) { }

    /// <summary>Asks for a redraw; with no window here, the host's next Draw is that redraw.</summary>
    public void Invalidate() { }

    public void PostInvalidate() => Invalidate();

    /// <summary>Asks for a new measure and layout; with no window here, the host runs them.</summary>
    public void RequestLayout() { }

    /// <summary>There is no UI thread's queue here: the action runs at once, on the caller's thread.</summary>
    public bool Post(Action action)
    {
        action();
        return true;
    }

    public event EventHandler<TouchEventArgs>? Touch;

    public bool DispatchTouchEvent(MotionEvent e)
    {
        var args = new TouchEventArgs(false, e);
        Touch?.Invoke(this, args);
        return args.Handled;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) { }

    public class TouchEventArgs(bool handled, MotionEvent? e) : EventArgs
    {
        public bool Handled { get; set; } = handled;
        public MotionEvent? Event { get; } = e;
    }

    public static class MeasureSpec
    {
        const int ModeMask = 3 << 30;

        public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
        public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
        public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | (int)mode;
    }
}

public enum MeasureSpecMode { Unspecified = 0, Exactly = 1 << 30, AtMost = unchecked((int)(2u << 30)) }

public interface IViewParent
{
    void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
}

public abstract class ViewGroup(Context context) : View(context)
{
    public class LayoutParams(int width, int height)
    {
        public const int WrapContent = -2;

        public int Width { get; set; } = width;
        public int Height { get; set; } = height;
    }
}

[Flags]
public enum GravityFlags { CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16 }

public static class Gravity
{
    /// <summary>Places a w × h box in the container, on each axis before, after or in the middle, as the gravity says.</summary>
    public static void Apply(GravityFlags gravity, int w, int h, Rect container, Rect outRect)
    {
        var (left, right) = Axis((int)gravity, w, container.Left, container.Right);
        var (top, bottom) = Axis((int)gravity >> 4, h, container.Top, container.Bottom);
        outRect.Set(left, top, right, bottom);
    }

    // The axis' bits: 1 specified, 2 pulled before (left, top), 4 pulled after (right, bottom)
    static (int, int) Axis(int bits, int size, int start, int end) => (bits & 6) switch
    {
        0 => (start + (end - start - size) / 2, start + (end - start - size) / 2 + size),
        2 => (start, start + size),
        4 => (end - size, end),
        _ => (start, end),
    };
}

public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

public enum MetaState { }

public sealed class MotionEvent
{
    float x, y;

    public MotionEventActions Action { get; private set; }
    public long EventTime { get; private set; }

    public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaState metaState)
        => new() { x = x, y = y, Action = action, EventTime = eventTime };

    public float GetX() => x;
    public float GetY() => y;
}

/// <summary>Velocity over the last 100 ms of movement, from the events' own times.</summary>
public sealed class VelocityTracker
{
    readonly List<(long Time, float Y)> moves = [];

    public float YVelocity { get; private set; }

    public static VelocityTracker Obtain() => new();

    public void Clear() => moves.Clear();

    public void Recycle() => Clear();

    public void AddMovement(MotionEvent e) => moves.Add((e.EventTime, e.GetY()));

    public void ComputeCurrentVelocity(int units, float maxVelocity)
    {
        YVelocity = 0;
        if (moves.Count == 0)
            return;
        var last = moves[^1];
        var first = moves.First(m => last.Time - m.Time <= 100);
        if (last.Time > first.Time)
            YVelocity = Math.Clamp((last.Y - first.Y) * units / (last.Time - first.Time), -maxVelocity, maxVelocity);
    }
}

public class ViewConfiguration
{
    ViewConfiguration(float density)
    {
        ScaledTouchSlop = (int)(8 * density + 0.5f);
        ScaledMinimumFlingVelocity = (int)(50 * density + 0.5f);
        ScaledMaximumFlingVelocity = (int)(8000 * density + 0.5f);
    }

    public int ScaledTouchSlop { get; }
    public int ScaledMinimumFlingVelocity { get; }
    public int ScaledMaximumFlingVelocity { get; }

    public static ViewConfiguration? Get(Context? context) => new(context!.Resources.DisplayMetrics.Density);
}
