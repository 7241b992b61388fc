// Stand-in for Android.Views key and touch events (Mono.Android).
namespace Android.Views
{
	/// <summary>
	/// Only Back is declared here, with Android's value 4; Android's Keycode defines many more
	/// codes.
	/// </summary>
	public enum Keycode
	{
		Back = 4
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1
	}

	public enum MotionEventActions
	{
		Down = 0
	}

	public abstract class InputEvent : Java.Lang.Object, Android.OS.IParcelable
	{
	}

	public class KeyEvent : InputEvent
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public int RepeatCount { get; internal set; }
		public bool IsTracking { get; private set; }
		public bool IsCanceled { get; internal set; }
		public bool IsLongPress { get; internal set; }
		internal KeyEvent Down { get; set; }

		public void StartTracking()
		{
			IsTracking = true;
			if (Down != null) Down.IsTracking = true;
		}
	}

	public class MotionEvent : InputEvent
	{
		private readonly float x, y;

		public MotionEvent(MotionEventActions action, float x, float y)
		{
			Action = action;
			this.x = x;
			this.y = y;
		}

		public MotionEventActions Action { get; }
		public float GetX() => x;
		public float GetY() => y;
	}
}
