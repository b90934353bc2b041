// Stands in for Android's API (Mono.Android) here: the framework's resource ids that the library names.
namespace Android;

public partial class Resource
{
    public partial class Attribute
    {
        public const int Gravity = 16842927;
    }
}
