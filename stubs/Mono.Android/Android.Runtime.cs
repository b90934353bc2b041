// Stands in for Android's API (Mono.Android) here: the attributes and handle type that a bound view uses.
namespace Android.Runtime;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public sealed class PreserveAttribute : Attribute
{
    public bool Conditional { get; set; }
}

public enum JniHandleOwnership { DoNotTransfer = 0 }
