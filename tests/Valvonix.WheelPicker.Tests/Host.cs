using System.IO;
using System.Xml;
using Android.Content;
using Android.Util;

namespace Valvonix.Tests {
	/// <summary>The host's part: a context at density 2 and views made from layout elements.</summary>
	static class Host {
		public static Context Context { get; } = new Context(typeof(Resource), 2f);

		/// <summary>A WheelPicker from a layout element carrying these attributes (prefix app: or android:).</summary>
		public static WheelPicker FromLayout(string attributes) {
			var layout = "<WheelPicker xmlns:android=\"http://schemas.android.com/apk/res/android\" "
				+ "xmlns:app=\"http://schemas.android.com/apk/res-auto\" " + attributes + " />";
			using var reader = XmlReader.Create(new StringReader(layout));
			reader.MoveToContent();
			return new WheelPicker(Context, Xml.AsAttributeSet(reader));
		}
	}
}
