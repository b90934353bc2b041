using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Valvonix;
using Valvonix.WheelPickerCore;

// The host's part, as an app and Android would do it: a view from a layout, items, a selection, measure, layout,
// drawing, code that spins a wheel and a finger that drags one.
var folder = args.Length > 0 ? args[0] : ".";
Directory.CreateDirectory(folder);
var context = new Context(typeof(Resource), 2f);

const string layout = "<WheelPicker xmlns:android=\"http://schemas.android.com/apk/res/android\" "
	+ "xmlns:app=\"http://schemas.android.com/apk/res-auto\" app:visibleItemCount=\"5\" app:itemTextSize=\"20sp\" "
	+ "app:itemAligns=\"right left\" app:horizontalSpaceBetweenWheels=\"8dp\" android:gravity=\"center_horizontal\" />";
using var reader = XmlReader.Create(new StringReader(layout));
reader.MoveToContent();
using var picker = new WheelPicker(context, Xml.AsAttributeSet(reader));

var months = new[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
var days = new ObservableCollection<object?>(Enumerable.Range(1, 31).Select(i => (object?)i));
var wheels = new List<IReadOnlyCollection<object?>> { months, days };
picker.ItemsSourceMulti = wheels;
picker.IsWheelCircular = new[] { false, true };
picker.SelectedItemsIndex = new[] { 2, 14 };

picker.Measure(View.MeasureSpec.MakeMeasureSpec(600, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
picker.Layout(0, 0, picker.MeasuredWidth, picker.MeasuredHeight);
Save("wheels-1.png");

var changes = new BlockingCollection<WheelChangedEventArgs>();
picker.SelectedItemIndexChanged += (_, e) => changes.Add(e);

picker.Spin(3, 0);
Print(changes.Take());

// A finger drags the second wheel up by two rows, holds still, then lifts.
float row = (float)picker.Height / picker.VisibleItemCount, x = picker.Width * 3 / 4f, y = picker.Height / 2f;
long down = SystemClock.UptimeMillis();
Touch(MotionEventActions.Down, 0, y);
for (int i = 1; i <= 10; i++)
	Touch(MotionEventActions.Move, i * 40, y - row * 2 * i / 10);
Touch(MotionEventActions.Up, 600, y - row * 2);
Print(changes.Take());

Save("wheels-2.png");

void Touch(MotionEventActions action, long time, float touchY) =>
	picker.DispatchTouchEvent(MotionEvent.Obtain(down, down + time, action, x, touchY, 0));

void Print(WheelChangedEventArgs e) {
	var values = picker.SelectedItemsIndex.Select((index, wheel) => wheels[wheel].ElementAt(index));
	Console.WriteLine($"wheel {e.WheelIndex} stopped on item {e.SelectedIndex}; selected: {string.Join(", ", values)}");
}

void Save(string name) {
	var bitmap = Bitmap.CreateBitmap(picker.Width, picker.Height, Bitmap.Config.Argb8888);
	picker.Draw(new Canvas(bitmap));
	var path = System.IO.Path.Combine(folder, name);
	using var stream = File.Create(path);
	bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
	Console.WriteLine($"wrote {path} ({bitmap.Width} x {bitmap.Height})");
}
