// Stands in for Android's API (Mono.Android) here: the Java exception that the library throws.
namespace Java.Lang;

public class NumberFormatException : Exception { }
