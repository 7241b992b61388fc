// Stand-in for Android.OS.Looper / Handler / AsyncTask / SystemClock (Mono.Android): one main thread with a message queue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		private static readonly Stopwatch Clock = Stopwatch.StartNew();
		private readonly List<(long Due, long Seq, Action Action, object Token)> queue = new List<(long, long, Action, object)>();
		private long seq;
		internal System.Threading.Thread Thread;

		public static Looper MainLooper { get; } = new Looper();
		public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

		internal static long Now => Clock.ElapsedMilliseconds;
		internal bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

		internal void Enqueue(Action action, long delayMillis = 0, object token = null)
		{
			lock (queue)
			{
				queue.Add((Now + Math.Max(0, delayMillis), seq++, action, token));
			}
		}

		internal void Remove(object token)
		{
			lock (queue)
			{
				queue.RemoveAll(m => Equals(m.Token, token));
			}
		}

		internal void Clear()
		{
			lock (queue) queue.Clear();
		}

		internal Action TakeDue()
		{
			lock (queue)
			{
				var now = Now;
				var due = queue.Where(m => m.Due <= now).OrderBy(m => m.Due).ThenBy(m => m.Seq).ToList();
				if (due.Count == 0) return null;
				queue.Remove(due[0]);
				return due[0].Action;
			}
		}

		internal bool HasWithin(long millis)
		{
			lock (queue)
			{
				var limit = Now + millis;
				return queue.Any(m => m.Due <= limit);
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		private readonly Looper looper;

		/// <summary>
		/// Always binds to the main looper here; Android's parameterless Handler uses the calling
		/// thread's looper.
		/// </summary>
		public Handler() : this(Looper.MainLooper) { }
		public Handler(Looper looper) => this.looper = looper ?? Looper.MainLooper;

		public Looper Looper => looper;

		public bool Post(Action action)
		{
			looper.Enqueue(action, 0, action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			looper.Enqueue(action, delayMillis, action);
			return true;
		}

		public void RemoveCallbacks(Action action) => looper.Remove(action);
	}

	public abstract class AsyncTask : Java.Lang.Object
	{
		private bool started;

		protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);
		protected virtual void OnPreExecute() { }
		protected virtual void OnPostExecute(Java.Lang.Object result) { }
		protected virtual void OnCancelled() { }

		public AsyncTask Execute(params Java.Lang.Object[] @params)
		{
			if (started) throw new InvalidOperationException("Cannot execute task: the task is already running or has finished.");
			started = true;
			OnPreExecute();
			// Each Execute starts its own thread here, unlike Android's AsyncTask, which runs
			// tasks one at a time on a shared serial executor.
			var thread = new System.Threading.Thread(() =>
			{
				var result = DoInBackground(@params);
				Looper.MainLooper.Enqueue(() => OnPostExecute(result));
			}) { IsBackground = true, Name = GetType().Name };
			Android.Host.Device.Track(thread);
			thread.Start();
			return this;
		}
	}
}
