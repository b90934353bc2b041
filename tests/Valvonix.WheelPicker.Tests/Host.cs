using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Xml;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Valvonix.WheelPickerCore;
using WheelPickerSupport;
using Xunit;

namespace Valvonix.Tests {
	/// <summary>The host's part: a context at density 2, views made from layout elements, laid out, drawn and touched.</summary>
	static class Host {
		public static Context Context { get; } = new Context(typeof(Resource), 2f);

		// Tests wait on pool threads; enough threads keep the view's scroll tasks from waiting for one to free up.
		static Host() => ThreadPool.SetMinThreads(32, 32);

		/// <summary>A WheelPicker from a layout element carrying these attributes (prefix app: or android:).</summary>
		public static WheelPicker FromLayout(string attributes) {
			var layout = "<WheelPicker xmlns:android=\"http://schemas.android.com/apk/res/android\" "
				+ "xmlns:app=\"http://schemas.android.com/apk/res-auto\" " + attributes + " />";
			using var reader = XmlReader.Create(new StringReader(layout));
			reader.MoveToContent();
			return new WheelPicker(Context, Xml.AsAttributeSet(reader));
		}

		/// <summary>Measures the view at exactly this size and lays it out at the origin.</summary>
		public static WheelPicker LaidOut(WheelPicker view, int width, int height) {
			view.Measure(View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
			view.Layout(0, 0, width, height);
			return view;
		}

		public static Bitmap Drawn(WheelPicker view) {
			var bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
			view.Draw(new Canvas(bitmap));
			return bitmap;
		}

		/// <summary>The content slot and the wheel's own bounds of each wheel, as the layout set them.</summary>
		public static List<(Rect Slot, Rect Bounds)> Slots(WheelPicker view) {
			var wheels = (List<WheelPickerState>)typeof(WheelPicker).GetField("Wheels", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(view)!;
			return wheels.ConvertAll(i => (i.ContentBounds, i.ViewBounds));
		}

		public static BlockingCollection<WheelChangedEventArgs> Changes(WheelPicker view) {
			var changes = new BlockingCollection<WheelChangedEventArgs>();
			view.SelectedItemIndexChanged += (_, e) => changes.Add(e);
			return changes;
		}

		public static T Next<T>(BlockingCollection<T> changes) {
			Assert.True(changes.TryTake(out var next, 5000));
			return next!;
		}

		/// <summary>A finger down at (x, y), moved to toY in ten steps over ms, then lifted there holdMs later.</summary>
		public static void Swipe(View view, float x, float y, float toY, int ms, int holdMs) {
			view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
			for (int i = 1; i <= 10; i++)
				view.DispatchTouchEvent(MotionEvent.Obtain(0, ms * i / 10, MotionEventActions.Move, x, y + (toY - y) * i / 10, 0));
			view.DispatchTouchEvent(MotionEvent.Obtain(0, ms + holdMs, MotionEventActions.Up, x, toY, 0));
		}

		/// <summary>What the library logs while the action runs (other tests' lines may be among it).</summary>
		public static string Logged(Action action) {
			lock (Context) {
				var original = Console.Error;
				var log = new StringWriter();
				Console.SetError(TextWriter.Synchronized(log));
				try {
					action();
				} finally {
					Console.SetError(original);
				}
				return log.ToString();
			}
		}
	}

	/// <summary>A command that records each parameter it runs with.</summary>
	sealed class Recorder : ICommand {
		public readonly BlockingCollection<object?> Runs = new BlockingCollection<object?>();

		public event EventHandler? CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object? parameter) => true;

		public void Execute(object? parameter) => Runs.Add(parameter);
	}
}
