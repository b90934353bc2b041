// Stands in for Android's API (Mono.Android) here: logging, layout attributes, display metrics and units.
using System.Xml;

namespace Android.Util;

public static class Log
{
    public static int Debug(string tag, string msg) => Write('D', tag, msg);
    public static int Warn(string tag, string msg) => Write('W', tag, msg);
    public static int Error(string tag, string msg) => Write('E', tag, msg);

    static int Write(char priority, string tag, string msg)
    {
        var line = $"{priority}/{tag}: {msg}";
        Console.Error.WriteLine(line);
        return line.Length;
    }
}

public interface IAttributeSet
{
    int AttributeCount { get; }
    string GetAttributeName(int index);
    string GetAttributeValue(int index);
}

public static class Xml
{
    /// <summary>The attributes of the element that the reader stands on (namespace declarations left out).</summary>
    public static IAttributeSet AsAttributeSet(XmlReader parser)
    {
        var attributes = new List<(string, string)>();
        for (var more = parser.MoveToFirstAttribute(); more; more = parser.MoveToNextAttribute())
            if (parser.Prefix != "xmlns" && parser.Name != "xmlns")
                attributes.Add((parser.LocalName, parser.Value));
        parser.MoveToElement();
        return new AttributeSet(attributes);
    }

    sealed class AttributeSet(List<(string Name, string Value)> attributes) : IAttributeSet
    {
        public int AttributeCount => attributes.Count;
        public string GetAttributeName(int index) => attributes[index].Name;
        public string GetAttributeValue(int index) => attributes[index].Value;
    }
}

public class DisplayMetrics
{
    public float Density { get; set; }
    public float ScaledDensity { get; set; }
    public float Xdpi { get; set; }
}

public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

public static class TypedValue
{
    public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics? metrics) => unit switch
    {
        ComplexUnitType.Dip => value * metrics!.Density,
        ComplexUnitType.Sp => value * metrics!.ScaledDensity,
        ComplexUnitType.Pt => value * metrics!.Xdpi / 72f,
        ComplexUnitType.In => value * metrics!.Xdpi,
        ComplexUnitType.Mm => value * metrics!.Xdpi / 25.4f,
        _ => value,
    };
}
