// Stands in for Android's API (Mono.Android) here: a text view and a scroller advanced by the clock.
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Widget;

/// <summary>One line of text, measured and drawn with its paint, centred vertically.</summary>
public class TextView(Context context) : View(context)
{
    readonly Paint paint = new(PaintFlags.AntiAlias);

    public string? Text { get; set; }
    public GravityFlags Gravity { get; set; }
    public float TextSize => paint.TextSize;

    public Typeface? Typeface
    {
        get => paint.Typeface;
        set => paint.SetTypeface(value);
    }

    public void SetTextSize(ComplexUnitType unit, float size) => paint.TextSize = TypedValue.ApplyDimension(unit, size, Resources!.DisplayMetrics);

    public void SetTextColor(Color color) => paint.Color = color;

    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
    {
        var metrics = paint.GetFontMetrics();
        SetMeasuredDimension(ResolveSize((int)Math.Ceiling(paint.MeasureText(Text ?? "")), widthMeasureSpec),
            ResolveSize((int)Math.Ceiling(metrics.Bottom - metrics.Top), heightMeasureSpec));
    }

    protected override void OnDraw(Canvas canvas)
    {
        var metrics = paint.GetFontMetrics();
        canvas.DrawText(Text ?? "", 0, (Height - (metrics.Bottom - metrics.Top)) / 2 - metrics.Top, paint);
    }
}

/// <summary>
/// Moves a position over time: StartScroll over its duration, Fling slowing down at Android's rate (friction
/// 0.015 on 9.81 m/s² at 160 dpi per density unit) and stopping within its limits; both slow down to the end.
/// </summary>
public class OverScroller(Context? context)
{
    readonly float deceleration = 0.015f * 9.80665f * 39.37f * 160 * context!.Resources.DisplayMetrics.Density * 0.84f;
    long startTime;
    int duration, startY, finalY;

    public bool IsFinished { get; private set; } = true;
    public int CurrY { get; private set; }

    public void StartScroll(int startX, int startY, int dx, int dy, int duration) => Start(startY, startY + dy, duration);

    public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY, int overX, int overY)
    {
        var distance = velocityY * (float)Math.Abs(velocityY) / (2 * deceleration);
        var finalY = (int)Math.Round(Math.Clamp(startY + distance, minY, maxY));
        // the curve below starts at twice the mean speed: that is the fling's velocity
        Start(startY, finalY, velocityY == 0 ? 0 : (int)(2000f * Math.Abs(finalY - startY) / Math.Abs(velocityY)));
    }

    void Start(int startY, int finalY, int duration)
    {
        (this.startY, this.finalY, this.duration, CurrY, IsFinished) = (startY, finalY, duration, startY, false);
        startTime = SystemClock.UptimeMillis();
    }

    public bool ComputeScrollOffset()
    {
        if (IsFinished)
            return false;
        var t = duration <= 0 ? 1 : (SystemClock.UptimeMillis() - startTime) / (float)duration;
        if (t >= 1)
            AbortAnimation();
        else
            CurrY = (int)Math.Round(startY + (finalY - startY) * (1 - (1 - t) * (1 - t)));
        return true;
    }

    public void AbortAnimation() => (CurrY, IsFinished) = (finalY, true);
}
