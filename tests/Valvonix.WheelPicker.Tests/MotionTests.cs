/*
 * Drives WheelPicker wheels with synthetic touches from Host.Swipe and with Spin, then reads
 * SelectedItemIndexChanged events from the queue that Host.Changes fills. Tests that expect no
 * change wait up to 1.5 or 2.5 s on that queue and assert it stays empty. Dispose is checked to
 * drop the collection handler and to cut a running spin short.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using Android.Views;
using Valvonix.WheelPickerCore;
using Xunit;

namespace Valvonix.Tests {
	/// <summary>Wheels moved by touch and by code; rows are 40 px high in a 300 × 200 view with five rows.</summary>
	public class MotionTests {
		static readonly string[] Five = { "a", "b", "c", "d", "e" };
		static readonly string[] Ten = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

		/// <summary>
		/// Reduces an event to (wheel, index) so it can be compared with a tuple.
		/// </summary>
		static (int, int) Of(WheelChangedEventArgs e) => (e.WheelIndex, e.SelectedIndex);

		[Fact]
		public void ADragMovesTheTouchedWheelAndSnapsToTheNearestItem() {
			var view = Host.LaidOut(new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Five }, SelectedItemsIndex = new[] { 0, 0 } }, 300, 200);
			var changes = Host.Changes(view);

			// Up by 1.75 rows on the second wheel, held still before the finger lifts.
			Host.Swipe(view, 225, 100, 30, 500, 150);
			// The two wheels split 300 px, so x 225 hits the second wheel; 70 px is 1.75 rows, and
			// the wheel settles on row 2.
			Assert.Equal((1, 2), Of(Host.Next(changes)));
			Assert.Equal(new[] { 0, 2 }, view.SelectedItemsIndex);
		}

		[Fact]
		public void ATouchBetweenTheWheelsMovesNoWheel() {
			var view = Host.LaidOut(new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Five }, SelectedItemsIndex = new[] { 0, 0 }, HorizontalSpaceBetweenWheels = 20 }, 300, 200);
			var changes = Host.Changes(view);

			// A tap on the first wheel, then a drag in the gap from 140 to 160.
			Host.Swipe(view, 70, 100, 100, 0, 0);
			Host.Swipe(view, 150, 100, 30, 500, 150);
			// Each wheel gets 140 of the 300 px, so x 150 falls in the gap; neither the
			// zero-length tap nor the drag may raise an event.
			Assert.False(changes.TryTake(out _, 1500));
			Assert.Equal(new[] { 0, 0 }, view.SelectedItemsIndex);
		}

		[Fact]
		public void AFlingCarriesTheWheelOnToItsEnd() {
			var view = Host.LaidOut(new WheelPicker(Host.Context) { ItemsSource = Ten }, 300, 200);
			var changes = Host.Changes(view);

			// One row in 20 ms.
			Host.Swipe(view, 150, 100, 60, 20, 0);
			// 40 px in 20 ms is 2000 px/s, enough to carry the plain ten-item wheel to its last
			// item, 9.
			Assert.Equal((0, 9), Of(Host.Next(changes)));
		}

		[Fact]
		public void ATapUnderTheSlopLeavesTheWheelButStopsAMovingOne() {
			var view = Host.LaidOut(new WheelPicker(Host.Context) { ItemsSource = Ten, SelectedItemIndex = 4 }, 300, 200);
			var changes = Host.Changes(view);

			// A 6 px move stays under the touch slop, so item 4 stays selected and no event comes.
			Host.Swipe(view, 150, 100, 106, 50, 200);
			Assert.False(changes.TryTake(out _, 1500));
			Assert.Equal(4, view.SelectedItemIndex);

			// Five items take 2 s; a finger down soon after the start holds the wheel, and it stops before item 9.
			view.Spin(5, 0);
			Thread.Sleep(100);
			view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 150, 100, 0));
			// While the finger is down, no selection is raised, even past the 2 s the spin would
			// take.
			Assert.False(changes.TryTake(out _, 2500));
			view.DispatchTouchEvent(MotionEvent.Obtain(0, 10, MotionEventActions.Up, 150, 100, 0));
			Assert.InRange(Host.Next(changes).SelectedIndex, 4, 8);
		}

		[Fact]
		public void SpinTurnsTheWheelThenRaisesTheEventAndRunsTheCommand() {
			var command = new Recorder();
			var view = Host.LaidOut(new WheelPicker(Host.Context) { ItemsSource = Five, SelectedItemIndex = 1, SelectedItemIndexChangedCommand = command }, 300, 200);
			var changes = Host.Changes(view);

			view.Spin(2, 0);
			Assert.Equal((0, 3), Of(Host.Next(changes)));
			// The command's parameter is a tuple of the wheel, its index and every wheel's
			// selection.
			var (wheel, index, all) = ((int, int, IList<int>))Host.Next(command.Runs)!;
			Assert.Equal((0, 3), (wheel, index));
			Assert.Equal(new[] { 3 }, all);
			// With a single wheel, wheel index 1 is out of range.
			Assert.Throws<System.ArgumentOutOfRangeException>(() => view.Spin(1, 1));
		}

		[Fact]
		public void ACircularWheelWrapsPastItsEndsAndAPlainOneStopsThere() {
			// IsWheelCircular lists only the first wheel, so the second wheel is plain.
			var view = Host.LaidOut(new WheelPicker(Host.Context) { ItemsSource = new[] { Five, Five }, SelectedItemsIndex = new[] { 0, 0 }, IsWheelCircular = new[] { true } }, 300, 200);
			var changes = Host.Changes(view);

			view.Spin(-2, 0);
			view.Spin(-2, 1);
			// The two spins end in no fixed order, so the events are sorted. The circular wheel
			// wraps 0 − 2 to 3 of 5, and the plain wheel stays at 0.
			var ends = new[] { Host.Next(changes), Host.Next(changes) }.Select(Of).OrderBy(i => i);
			Assert.Equal(new[] { (0, 3), (1, 0) }, ends);
		}

		[Fact]
		public void DisposeLetsGoOfTheListsAndStopsScrolling() {
			var items = new Watched { "a", "b", "c", "d", "e" };
			var view = Host.LaidOut(new WheelPicker(Host.Context) { ItemsSourceMulti = new[] { items } }, 300, 200);
			var changes = Host.Changes(view);
			// Assigning the list subscribes the view exactly once.
			Assert.Equal(1, items.Handlers);

			view.Spin(3, 0);
			Thread.Sleep(100);
			view.Dispose();
			Assert.Equal(0, items.Handlers);
			// Disposing in mid-spin removes the handler, and no selection event follows.
			Assert.False(changes.TryTake(out _, 1500));
		}

		/// <summary>A list that counts who listens to its changes.</summary>
		sealed class Watched : ObservableCollection<object?> {
			/// <summary>
			/// Goes up for each handler added and down for each one removed.
			/// </summary>
			public int Handlers;

			public override event NotifyCollectionChangedEventHandler? CollectionChanged {
				add { base.CollectionChanged += value; Handlers++; }
				remove { base.CollectionChanged -= value; Handlers--; }
			}
		}
	}
}
