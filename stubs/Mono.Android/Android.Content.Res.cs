// Stands in for Android's API (Mono.Android) here: the app's resources, read from the Resources/values/*.xml
// files copied beside the app's assembly, their ids mapped to names through the app's Resource type.
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Util;
using Android.Views;

namespace Android.Content.Res;

public class Resources
{
    static readonly string[] Units = ["px", "dip", "sp", "pt", "in", "mm"];
    readonly XElement values;
    readonly (string Type, string Name, int Id)[] ids;

    internal Resources(Type resourceType, float density)
    {
        DisplayMetrics = new DisplayMetrics { Density = density, ScaledDensity = density, Xdpi = 160 * density };
        var folder = Path.Combine(Path.GetDirectoryName(resourceType.Assembly.Location)!, "Resources", "values");
        values = new XElement("resources", Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root!.Elements()));
        ids = [.. new[] { resourceType, typeof(Resource) }.SelectMany(t => t.GetNestedTypes())
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static), (t, f) => (t.Name, f))
            .Where(p => p.f.FieldType == typeof(int))
            .Select(p => (p.Name == "Attribute" ? "attr" : p.Name.ToLowerInvariant(), p.f.Name, (int)p.f.GetValue(null)!))];
    }

    public DisplayMetrics DisplayMetrics { get; }

    public string GetResourceTypeName(int resid) => Find(resid).Type;

    public TypedArray ObtainTypedArray(int id) => new(this, null, [.. Items(id)]);

    public string[] GetStringArray(int id) => [.. Items(id)];

    (string Type, string Name, int Id) Find(int id)
        => ids.FirstOrDefault(i => i.Id == id) is { Name: not null } found ? found : throw new NotFoundException();

    IEnumerable<string> Items(int id)
    {
        var name = Find(id).Name;
        return values.Elements().Single(e => e.Name.LocalName.EndsWith("array") && (string?)e.Attribute("name") == name)
            .Elements("item").Select(i => i.Value.Trim());
    }

    internal TypedArray Obtain(IAttributeSet? set, int[] attrs, int styleId)
    {
        var style = styleId == 0 ? null : values.Elements("style").Single(s => (string?)s.Attribute("name") == Find(styleId).Name);
        var names = attrs.Select(a => Find(a).Name).ToArray();
        var found = names.Select(name => FromSet(set, name)
            ?? style?.Elements("item").FirstOrDefault(i => Same(((string)i.Attribute("name")!), name))?.Value.Trim()).ToArray();
        return new TypedArray(this, names, found);
    }

    static string? FromSet(IAttributeSet? set, string name)
    {
        for (var i = 0; i < set?.AttributeCount; i++)
            if (Same(set.GetAttributeName(i), name))
                return set.GetAttributeValue(i);
        return null;
    }

    /// <summary>Attribute names compared without their prefix ("android:gravity" is Gravity).</summary>
    static bool Same(string name, string other)
        => string.Equals(name[(name.IndexOf(':') + 1)..], other, StringComparison.OrdinalIgnoreCase);

    /// <summary>A number, an enum or flag value of the attribute in attrs.xml, or gravity flags ("left|center_vertical").</summary>
    internal int ToInt(string? attr, string value)
    {
        if (int.TryParse(value, out var number))
            return number;
        var declared = values.Descendants("attr").Where(a => attr != null && Same((string)a.Attribute("name")!, attr)).Elements();
        return value.Split('|').Aggregate(0, (all, flag) => all | (declared.FirstOrDefault(e => (string?)e.Attribute("name") == flag) is { } e
            ? (int)e.Attribute("value")! : (int)Enum.Parse<GravityFlags>(flag.Replace("_", ""), true)));
    }

    internal int Id(string reference)
    {
        var parts = reference.TrimStart('@').Split('/');
        return ids.First(i => i.Type == parts[0] && i.Name == parts[1]).Id;
    }

    internal float Dimension(string value)
    {
        var match = Regex.Match(value, @"^(-?[\d.]+)([a-z]+)$");
        var unit = match.Groups[2].Value == "dp" ? "dip" : match.Groups[2].Value;
        return TypedValue.ApplyDimension((ComplexUnitType)Array.IndexOf(Units, unit),
            float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), DisplayMetrics);
    }

    public class NotFoundException : Exception { }
}

public class TypedArray : IDisposable
{
    readonly Resources resources;
    readonly string[]? names;
    readonly string?[] values;

    internal TypedArray(Resources resources, string[]? names, string?[] values)
    {
        this.resources = resources;
        this.names = names;
        this.values = values;
    }

    public int Length() => values.Length;

    public bool GetBoolean(int index, bool defValue) => values[index] is { } v ? bool.Parse(v) : defValue;

    public int GetInt(int index, int defValue) => values[index] is { } v ? resources.ToInt(names?[index], v) : defValue;

    public string? GetString(int index) => values[index];

    public int GetResourceId(int index, int defValue) => values[index] is { } v && v.StartsWith('@') ? resources.Id(v) : defValue;

    /// <summary>Android's rounding: to the nearest pixel, but a non-zero size is at least one pixel.</summary>
    public int GetDimensionPixelSize(int index, int defValue)
    {
        if (values[index] is not { } v)
            return defValue;
        var size = resources.Dimension(v);
        var rounded = (int)(size >= 0 ? size + 0.5f : size - 0.5f);
        return rounded != 0 || size == 0 ? rounded : Math.Sign(size);
    }

    /// <summary>A colour of the form #RGB, #ARGB, #RRGGBB or #AARRGGBB.</summary>
    public ColorStateList? GetColorStateList(int index)
    {
        if (values[index] is not { } v)
            return null;
        var hex = v.TrimStart('#');
        if (hex.Length <= 4)
            hex = string.Concat(hex.Select(digit => $"{digit}{digit}"));
        var argb = Convert.ToUInt32(hex, 16);
        return ColorStateList.ValueOf(unchecked((int)(hex.Length == 6 ? argb | 0xFF000000 : argb)));
    }

    /// <summary>Gives the array back to the system; there is no pool to give it to here.</summary>
    public void Recycle() { }

    public void Dispose() { }
}

public class ColorStateList
{
    ColorStateList(int defaultColor) => DefaultColor = defaultColor;

    public int DefaultColor { get; }

    public static ColorStateList ValueOf(int color) => new(color);
}
