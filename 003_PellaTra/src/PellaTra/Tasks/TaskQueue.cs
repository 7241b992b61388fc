/*
 * Runs queued background tasks one at a time on a single Android AsyncTask worker that loops
 * forever. Queue adds a task and either starts the worker or wakes it through a shared auto-reset
 * event. The worker dequeues the task, checks connectivity, shows a notification and executes the
 * task with the shared cancellation token. It then broadcasts start and completion intents and
 * posts an error toast on failure. CancelAll drains the pending tasks and cancels the token, and
 * the next Queue call creates a fresh one.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Widget;
using PellaTra.Logic;

namespace PellaTra.Tasks
{
	public sealed class TaskQueue
	{
		private static volatile TaskQueue _Instance;

		private static readonly ConcurrentQueue<TaskBase> RequestQueue = new ConcurrentQueue<TaskBase>();
		private static readonly AutoResetEvent AutoResetEvent = new AutoResetEvent(false);
		private static readonly object InstanceLock = new object();

		private class TaskProcessor : AsyncTask
		{
			private int NotificationId { get; set; }
			private bool IsErrors { get; set; }
			private Handler UiHandler { get; set; }

			public bool IsWorking { get; private set; }

			public TaskProcessor()
			{
				UiHandler = new Handler();
			}

			~TaskProcessor()
			{
				UiHandler = null;

				AlleriaNotifyManager.Instance.Hide(NotificationId);
				NotificationId = 0;
			}

			protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
			{
				while (true)
				{
					// ReSharper disable once InconsistentlySynchronizedField
					lock (this)
					{
						if (RequestQueue.Count == 0)
						{
							// The worker blocks only when the queue is empty. If Queue signals
							// before this wait, the event stays set, so the wake-up is not lost.
							AutoResetEvent.WaitOne();
						}

						// A wake-up can find the queue empty, for example after CancelAll drained
						// it, so the loop goes back to waiting.
						if (!RequestQueue.TryDequeue(out var MyTask))
						{
							continue;
						}

						IsErrors = false;

						try
						{
							if (!AlleriaApplication.ConnectivityHelper.Check())
							{
								// Continue still runs the finally block, so a task skipped while
								// offline gets a completion broadcast without a started broadcast.
								continue;
							}

							IsWorking = true;

							if (MyTask.RaiseEvents)
							{
								OnStarted(MyTask);
							}

							if (NotificationId != 0)
							{
								AlleriaNotifyManager.Instance.Hide(NotificationId);
							}

							if (MyTask.MessageId != 0)
							{
								NotificationId = AlleriaNotifyManager.Instance.Display(AlleriaApplication.ApplicationName, 17301628,
									MyTask.MessageId, false);
							}

							// After CancelAll nulls the source, and before the next Queue call,
							// tasks receive an already-cancelled token.
							MyTask.Execute(TokenSource?.Token ?? new CancellationToken(true));
						}
						catch (TimeoutException)
						{
							// A timeout is treated as lost connectivity, so later tasks are
							// skipped until the helper reports online again.
							AlleriaApplication.ConnectivityHelper.SetOffline();
							IsErrors = true;
						}
						catch (OperationCanceledException)
						{
							// Normal - do nothing
						}
						catch (Exception ex)
						{
							SharedLogic.LogException(AlleriaApplication.Employee, "TaskQueue.TaskProcessor.DoInBackground", ex);
							IsErrors = true;
						}
						finally
						{
							if (IsErrors && MyTask.ErrorMessageId != 0)
							{
								UiHandler.Post(
									delegate
									{
										Toast.MakeText(Application.Context, MyTask.ErrorMessageId, ToastLength.Long).Show();
									}
								);
							}

							if (NotificationId != 0)
							{
								AlleriaNotifyManager.Instance.Hide(NotificationId);
							}

							if (MyTask.RaiseEvents)
							{
								OnCompleted(MyTask);
							}

							// Database connections are closed only once the queue has drained
							// after this task.
							if (RequestQueue.Count == 0)
							{
								DbLogic.CloseAllConnections(false);
							}

							IsWorking = false;
						}
					}
				}
			}

			protected override void OnCancelled()
			{
				base.OnCancelled();

				if (NotificationId != 0)
				{
					AlleriaNotifyManager.Instance.Hide(NotificationId);
					NotificationId = 0;
				}
			}

			private void OnStarted(TaskBase Task)
			{
				var MyIntent = new Intent("com.lantalor.dorvibex.taskstarted");
				MyIntent.PutExtra("Task", (int)Task.TaskEnum);

				Application.Context.SendBroadcast(MyIntent);
			}

			private void OnCompleted(TaskBase Task)
			{
				var MyIntent = new Intent("com.lantalor.dorvibex.taskcompleted");
				MyIntent.PutExtra("Task", (int)Task.TaskEnum);

				var MyResult = Task.GetResult();

				if (MyResult != null)
				{
					MyIntent.PutExtra("Result", MyResult);
				}

				Application.Context.SendBroadcast(MyIntent);
			}
		}

		private TaskQueue()
		{ }

		private TaskProcessor AsyncTask { get; set; }
		private static CancellationTokenSource TokenSource { get; set; }

		/// <summary>
		/// Uses double-checked locking on the volatile field, so only one instance is created
		/// across threads.
		/// </summary>
		public static TaskQueue Instance
		{
			get
			{
				if (_Instance != null)
				{
					return _Instance;
				}

				lock (InstanceLock)
				{
					if (_Instance == null)
					{
						_Instance = new TaskQueue();
					}
				}

				return _Instance;
			}
		}

		public void Queue(TaskBase Task)
		{
			// The source is created lazily because CancelAll discards it after cancelling.
			TokenSource ??= new CancellationTokenSource();

			// The first call starts the worker. The processor is never reset to null, so every
			// later call only enqueues and signals.
			if (AsyncTask == null)
			{
				RequestQueue.Enqueue(Task);

				AsyncTask = new TaskProcessor();
				AsyncTask.Execute();
			}
			else
			{
				RequestQueue.Enqueue(Task);
				AutoResetEvent.Set();
			}
		}

		public void CancelAll()
		{
			// Each task that raises events gets a cancellation broadcast. The task already running
			// is stopped only through the token.
			while (!RequestQueue.IsEmpty)
			{
				if (RequestQueue.TryDequeue(out var MyTask) && MyTask.RaiseEvents)
				{
					Application.Context.SendBroadcast(new Intent(SharedLogic.TaskCancelledBroadcast).PutExtra("Task", (int)MyTask.TaskEnum));
				}
			}

			// ReSharper disable once UseNullPropagation
			if (TokenSource != null)
			{
				TokenSource.Cancel();
			}

			TokenSource = null;
		}

		/// <summary>
		/// This is false while the worker sits idle waiting, and true only while a dequeued task is
		/// being processed.
		/// </summary>
		public bool IsSyncing
		{
			get
			{
				if (AsyncTask == null)
				{
					return false;
				}

				return AsyncTask.IsWorking;
			}
		}
	}
}
