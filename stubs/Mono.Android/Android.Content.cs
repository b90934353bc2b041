// Stands in for Android's API (Mono.Android) here: a context made by its host with the app's Resource type
// and the device density.
using Android.Content.Res;
using Android.Util;

namespace Android.Content;

public class Context(Type resourceType, float density)
{
    public Resources Resources { get; } = new(resourceType, density);

    /// <summary>Each value from the layout's attributes, else from the style; a theme attribute has no theme here.</summary>
    public TypedArray ObtainStyledAttributes(IAttributeSet? set, int[] attrs, int defStyleAttr, int defStyleRes)
        => Resources.Obtain(set, attrs, defStyleRes);

    public TypedArray ObtainStyledAttributes(int resid, int[] attrs) => Resources.Obtain(null, attrs, resid);
}
