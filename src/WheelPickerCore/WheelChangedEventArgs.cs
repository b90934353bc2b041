using System;

namespace Valvonix.WheelPickerCore {
	/// <summary>Tells which wheel changed and the index it now selects</summary>
	public class WheelChangedEventArgs : EventArgs {
		public WheelChangedEventArgs(int wheelIndex, int selectedIndex) {
			WheelIndex = wheelIndex;
			SelectedIndex = selectedIndex;
		}

		public int WheelIndex { get; }
		public int SelectedIndex { get; }
	}
}
