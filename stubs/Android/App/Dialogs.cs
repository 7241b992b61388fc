// Stand-in for the Android.App dialogs (Mono.Android): alert, progress, date and time picker dialogs, shown on the device's dialog stack.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		public Dialog(Context context) => Context = context;

		public Context Context { get; }
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public string Title { get; set; }

		public event EventHandler CancelEvent;
		public event EventHandler DismissEvent;

		public virtual void Show()
		{
			if (IsShowing) return;
			IsShowing = true;
			Device.ShowDialog(this);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			Device.RemoveDialog(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Cancel()
		{
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		public void SetCancelable(bool flag) => Cancelable = flag;

		// What a user can press on this dialog: buttons, list items.
		public virtual IReadOnlyList<string> Choices => new string[0];

		// Presses a button or list item by its text (case-insensitive); false if there is none.
		public virtual bool Click(string buttonOrItemText) => false;

		// The back key: cancels a cancelable dialog.
		public virtual void OnBackPressed()
		{
			if (Cancelable) Cancel();
		}
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3
	}

	public class AlertDialog : Dialog
	{
		private readonly string[] buttonTexts = new string[3];
		private readonly EventHandler<DialogClickEventArgs>[] buttonHandlers = new EventHandler<DialogClickEventArgs>[3];
		internal EventHandler<DialogClickEventArgs> ItemHandler;

		protected internal AlertDialog(Context context) : base(context) { }

		public string Message { get; private set; }
		public string[] Items { get; internal set; }

		public void SetMessage(string message) => Message = message;
		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
		{
			buttonTexts[-whichButton - 1] = text;
			buttonHandlers[-whichButton - 1] = handler;
		}

		public IReadOnlyList<string> Buttons => buttonTexts.Where(t => t != null).ToList();
		public override IReadOnlyList<string> Choices => Buttons.Concat(Items ?? new string[0]).ToList();

		public override bool Click(string text)
		{
			for (var i = 0; i < 3; i++)
			{
				if (!string.Equals(buttonTexts[i], text, StringComparison.OrdinalIgnoreCase)) continue;
				ClickButton(-i - 1);
				return true;
			}
			var index = Array.FindIndex(Items ?? new string[0], s => string.Equals(s, text, StringComparison.OrdinalIgnoreCase));
			if (index < 0) return false;
			ItemHandler?.Invoke(this, new DialogClickEventArgs(index));
			Dismiss();
			return true;
		}

		internal virtual void ClickButton(int which)
		{
			buttonHandlers[-which - 1]?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
		}

		public class Builder : Java.Lang.Object
		{
			private readonly Context context;
			private string title, message, positive, negative, neutral;
			private EventHandler<DialogClickEventArgs> onPositive, onNegative, onNeutral, onItem;
			private string[] items;
			private bool cancelable = true;

			public Builder(Context context) => this.context = context;

			private string S(int id) => context.GetString(id);
			public Builder SetTitle(string title) { this.title = title; return this; }
			public Builder SetTitle(int titleId) => SetTitle(S(titleId));
			public Builder SetMessage(string message) { this.message = message; return this; }
			public Builder SetMessage(int messageId) => SetMessage(S(messageId));
			public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { positive = text; onPositive = handler; return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(S(textId), handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { negative = text; onNegative = handler; return this; }
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(S(textId), handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { neutral = text; onNeutral = handler; return this; }
			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(S(textId), handler);
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { this.items = items; onItem = handler; return this; }

			public AlertDialog Create()
			{
				var d = new AlertDialog(context) { Title = title, Message = message, Items = items, ItemHandler = onItem };
				if (positive != null) d.SetButton((int)DialogButtonType.Positive, positive, onPositive);
				if (negative != null) d.SetButton((int)DialogButtonType.Negative, negative, onNegative);
				if (neutral != null) d.SetButton((int)DialogButtonType.Neutral, neutral, onNeutral);
				d.SetCancelable(cancelable);
				return d;
			}

			public AlertDialog Show()
			{
				var d = Create();
				d.Show();
				return d;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }

		public bool Indeterminate { get; set; } = true;

		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
		{
			var d = new ProgressDialog(context) { Title = title, Indeterminate = indeterminate };
			d.SetMessage(message);
			d.SetCancelable(cancelable);
			d.Show();
			return d;
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		private readonly EventHandler<DateSetEventArgs> callback;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			callback = callBack;
			Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
			SetButton((int)DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), null);
			SetButton((int)DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), null);
		}

		// The date currently on the picker; the host sets it before pressing OK.
		public DateTime Date { get; set; }

		internal override void ClickButton(int which)
		{
			if (which == (int)DialogButtonType.Positive) callback?.Invoke(this, new DateSetEventArgs(Date.Year, Date.Month - 1, Date.Day));
			base.ClickButton(which);
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
			{
				Year = year;
				MonthOfYear = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
			public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
		}
	}

	public class TimePickerDialog : AlertDialog
	{
		private readonly EventHandler<TimeSetEventArgs> callback;

		public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
		{
			callback = callBack;
			Time = new TimeSpan(hourOfDay, minute, 0);
			SetButton((int)DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok), null);
			SetButton((int)DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), null);
		}

		// The time currently on the picker; the host sets it before pressing OK.
		public TimeSpan Time { get; set; }

		internal override void ClickButton(int which)
		{
			if (which == (int)DialogButtonType.Positive) callback?.Invoke(this, new TimeSetEventArgs(Time.Hours, Time.Minutes));
			base.ClickButton(which);
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs(int hourOfDay, int minute)
			{
				HourOfDay = hourOfDay;
				Minute = minute;
			}

			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}
}
