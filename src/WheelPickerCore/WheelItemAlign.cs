namespace Valvonix.WheelPickerCore {
	/// <summary>Horizontal alignment of the items of a wheel</summary>
	public enum WheelItemAlign {
		Left,
		Center,
		Right
	}
}
