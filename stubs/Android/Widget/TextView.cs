// Stand-in for the Android.Widget text views and buttons (Mono.Android): text, hint, error, filters, checked state and their events.
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		private string text = "";
		private IInputFilter[] filters = new IInputFilter[0];

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			if (!(attrs is AttributeSet a)) return;
			if (a["maxLength"] is string max) filters = new IInputFilter[] { new InputFilterLengthFilter(int.Parse(max)) };
			if (a["inputType"] is string it) InputType = ParseInputType(it);
			if (a["hint"] is string hint) Hint = Host.ResourceTable.Text(hint);
			if (a["imeOptions"] is string ime && Enum.TryParse<Android.Views.InputMethods.ImeAction>(ime.Replace("action", ""), true, out var action)) ImeOptions = action;
			if (a["textAppearance"] is string ta) TextAppearance = Host.ResourceTable.ReferenceId(ta);
			if (a["text"] is string t) text = Host.ResourceTable.Text(t);
		}
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		public virtual string Text
		{
			get => text;
			set => SetTextInternal(value);
		}

		/// <summary>
		/// No spans survive: the getter wraps the plain string and the setter keeps only
		/// ToString(), unlike Android, which keeps styled text.
		/// </summary>
		public Java.Lang.ICharSequence TextFormatted
		{
			get => new Spanned(text);
			set => SetTextInternal(value?.ToString());
		}

		public string Hint { get; set; }
		public string Error { get; set; }
		public InputTypes InputType { get; set; }
		public GravityFlags Gravity { get; set; }
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public Android.Graphics.PaintFlags PaintFlags { get; set; }
		public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
		public int TextAppearance { get; private set; }

		protected virtual void SetTextInternal(string value)
		{
			value ??= "";
			var old = text;
			foreach (var f in filters)
			{
				var r = f.FilterFormatted(new Java.Lang.String(value), 0, value.Length, new Spanned(""), 0, 0);
				if (r != null) value = r.ToString();
			}
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(old), 0, old.Length, value.Length));
			text = value;
			OnTextChanged(old, value);
			TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(value), 0, old.Length, value.Length));
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Spanned(value)));
		}

		internal virtual void OnTextChanged(string before, string after) { }

		public void SetText(string value) => Text = value;
		public void SetText(int resid) => Text = Context.Resources.GetText(resid);
		/// <summary>
		/// The buffer type is ignored, and BufferType offers only Spannable here, while Android
		/// also has Normal and Editable.
		/// </summary>
		public void SetText(Java.Lang.ICharSequence value, BufferType type) => TextFormatted = value;
		public void SetHint(int resid) => Hint = Context.Resources.GetText(resid);
		public void SetFilters(IInputFilter[] filters) => this.filters = filters ?? new IInputFilter[0];
		public void SetTextAppearance(int resId) => TextAppearance = resId;
		/// <summary>
		/// These setters do nothing here; on Android they change the colour, size, typeface, width,
		/// line count and scrolling of the text.
		/// </summary>
		public void SetTextColor(Android.Graphics.Color color) { }
		public void SetTextSize(ComplexUnitType unit, float size) { }
		public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) { }
		public void SetWidth(int pixels) { }
		public void SetLines(int lines) { }
		public void SetSingleLine(bool singleLine) { }
		public void SetHorizontallyScrolling(bool whether) { }

		// The IME action key (Done / Go / Next) on this field; true if a handler consumed it.
		public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
		{
			// With no handler this returns false and does nothing, whereas Android's TextView by
			// default moves focus for Next and hides the keyboard for Done.
			var handler = EditorAction;
			if (handler == null) return false;
			var args = new EditorActionEventArgs(true, actionCode, null);
			handler(this, args);
			return args.Handled;
		}

		/// <summary>
		/// Only these six tokens are known; others such as textPassword or textEmailAddress add
		/// nothing, whereas Android maps each to its class and flags.
		/// </summary>
		internal static InputTypes ParseInputType(string value) => value.Split('|').Aggregate(InputTypes.Null, (t, p) => t | p.Trim() switch
		{
			"text" => InputTypes.ClassText,
			"textMultiLine" => InputTypes.ClassText | InputTypes.TextFlagMultiLine,
			"number" => InputTypes.ClassNumber,
			"numberDecimal" => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
			"numberSigned" => InputTypes.ClassNumber | InputTypes.NumberFlagSigned,
			"phone" => InputTypes.ClassPhone,
			_ => InputTypes.Null
		});

		public sealed class BufferType : Java.Lang.Object
		{
			private BufferType() { }
			public static BufferType Spannable { get; } = new BufferType();
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }
			public Android.Views.InputMethods.ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
		protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public abstract class CompoundButton : Button
	{
		private bool isChecked;

		protected CompoundButton(Context context) : base(context) { }
		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs is AttributeSet a && a["checked"] == "true") isChecked = true;
		}
		protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public virtual bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				OnCheckedChanged();
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public void SetButtonDrawable(int resId) { }
		public virtual void Toggle() => Checked = !Checked;
		internal virtual void OnCheckedChanged() { }
		internal override void OnClicked() => Toggle();

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;
			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override void Toggle()
		{
			if (!Checked) Checked = true;
		}

		internal override void OnCheckedChanged()
		{
			if (Checked && Parent is RadioGroup g) g.OnChildChecked(this);
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) { }
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int CheckedRadioButtonId { get; private set; } = NoId;

		internal void OnChildChecked(RadioButton button)
		{
			foreach (var rb in Children.OfType<RadioButton>().Where(r => r != button)) rb.Checked = false;
			CheckedRadioButtonId = button.Id;
		}

		internal override void OnChildAdded(View child)
		{
			if (child is RadioButton rb && rb.Checked) OnChildChecked(rb);
		}
	}

	public class ToggleButton : CompoundButton
	{
		private string textOn = "ON", textOff = "OFF";

		public ToggleButton(Context context) : base(context) => Text = textOff;
		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs is AttributeSet a)
			{
				textOn = Host.ResourceTable.Text(a["textOn"]) ?? textOn;
				textOff = Host.ResourceTable.Text(a["textOff"]) ?? textOff;
			}
			Text = Checked ? textOn : textOff;
		}

		public string TextOn
		{
			get => textOn;
			set { textOn = value; if (Checked) Text = value; }
		}

		public string TextOff
		{
			get => textOff;
			set { textOff = value; if (!Checked) Text = value; }
		}

		internal override void OnCheckedChanged() => Text = Checked ? textOn : textOff;
	}

	public class Chronometer : TextView
	{
		public Chronometer(Context context) : base(context) { }
		public Chronometer(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ChronometerTickEventArgs> ChronometerTick;
		public long Base { get; set; }
		public bool IsRunning { get; private set; }

		/// <summary>
		/// Android's Chronometer shows the time elapsed since Base and ticks every second on its
		/// own; here Start sets no text and raises a single tick.
		/// </summary>
		public void Start()
		{
			IsRunning = true;
			Tick();
		}

		// Raises ChronometerTick, whose handlers set the text (once at Start; the host may call it again).
		public void Tick() => ChronometerTick?.Invoke(this, new ChronometerTickEventArgs(this));

		public class ChronometerTickEventArgs : EventArgs
		{
			public ChronometerTickEventArgs(Chronometer chronometer) => Chronometer = chronometer;
			public Chronometer Chronometer { get; }
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if (attrs is AttributeSet a && a["src"] is string src) ImageResource = Host.ResourceTable.ReferenceId(src);
		}
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ImageResource { get; private set; }
		public Android.Graphics.Bitmap ImageBitmap { get; private set; }
		public Android.Graphics.Drawables.Drawable Drawable { get; private set; }

		/// <summary>
		/// The drawable is blank here; Android loads the resource's image.
		/// </summary>
		public void SetImageResource(int resId)
		{
			ImageResource = resId;
			ImageBitmap = null;
			Drawable = new Android.Graphics.Drawables.Drawable();
		}

		public void SetImageBitmap(Android.Graphics.Bitmap bm)
		{
			ImageBitmap = bm;
			ImageResource = 0;
			Drawable = bm == null ? null : new Android.Graphics.Drawables.BitmapDrawable(bm);
		}

		public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable)
		{
			Drawable = drawable;
			ImageBitmap = (drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap;
			ImageResource = 0;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		private Toast(string text) => Text = text;

		public string Text { get; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetText(resId));

		/// <summary>
		/// Nothing is shown: the text is recorded in Host.Device.Toasts, the duration is ignored
		/// and Cancel does nothing, where Android displays the toast and Cancel hides it.
		/// </summary>
		public void Show()
		{
			lock (Host.Device.Toasts) Host.Device.Toasts.Add(Text);
		}

		public void Cancel() { }
	}
}
