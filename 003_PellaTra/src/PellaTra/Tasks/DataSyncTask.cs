/*
 * Runs one synchronisation pass between the device's local database and the server API, choosing
 * stages from the DataSyncFlags passed in, or running every stage when no last sync date can be
 * read. Downloads call an ApiLogic Get method and hand its result to the matching DbLogic Sync
 * method; uploads read unsynced rows from DbLogic, send each with an ApiLogic Add or Update call,
 * and on success save the server id and IsInSync flag back through DbLogic. Stage order matters:
 * times go up before records that refer to them, parents before children, and photos last.
 * Failures are logged as warnings and set IsErrors without stopping the pass, and the cancellation
 * Token is checked between stages. The last sync date is written only when the pass reaches its
 * end.
 */
using Android.Runtime;
using Android.Util;
using AndroidX.Preference;
using Newtonsoft.Json;
using PellaTra.Db;
using PellaTra.Logic;
using Shared.Api;
using System;
using System.Linq;

namespace PellaTra.Tasks
{
	/// <summary>
	/// Execute is the entry point; every private Get and Send method it calls reports failures
	/// through its failure callback by logging and setting the inherited IsErrors flag.
	/// </summary>
	public class DataSyncTask : TaskBase
	{
		/// <summary>
		/// Upper bound on API calls per time record in SendTime. No other uploader here retries;
		/// the others make one call per record per pass.
		/// </summary>
		const int MaxSyncAttempts = 5;

		/// <summary>
		/// Selects which stages Execute runs. It is set by the constructor and replaced with All by
		/// Execute when there is no usable last sync date.
		/// </summary>
		DataSyncFlags DataSyncFlags;

		public DataSyncTask(DataSyncFlags dataSyncFlags)
		{
			this.DataSyncFlags = dataSyncFlags;
		}

		public override void Execute()
		{
			// Starts as default(DateTime), the never-synced sentinel. If reading the stored date
			// throws, the exception is swallowed and the sentinel remains, so a read failure also
			// forces a full sync.
			var lastSyncDate = new DateTime();

			try
			{
				lastSyncDate = SharedLogic.GetLastSyncDate();
			}
			catch
			{
			}

			if (lastSyncDate == new DateTime())
			{
				// if app has never been sync'ed, sync everything
				DataSyncFlags = DataSyncFlags.All;
			}

			// Reference data is downloaded first, so the uploads and later downloads below work
			// against current settings, employees and definitions.
			if (DataSyncFlags.HasFlag(DataSyncFlags.EverythingElse))
			{
				GetPhoneSettings();

				GetCompanySettings();

				GetEmployees();

				GetTimeXDefs();

				if (AlleriaApplication.EnableFeatureExpenses)
				{
					GetExpenseTypes();
				}

				GetCommands();
			}

			// Each cancellation check returns before the next stage and so also before
			// SetLastSyncDate. A cancelled pass leaves the last sync date unchanged, while stages
			// already finished stay applied.
			if (Token.IsCancellationRequested)
			{
				return;
			}

			// Times are uploaded before trips, excursions, TimeX and audit responses. Those
			// uploads look up the local time record, and audit responses take its RemoteId once it
			// is in sync.
			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions))
			{
				SendTime();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions) || DataSyncFlags.HasFlag(DataSyncFlags.EmployeeTrips))
			{
				SendEmployeeTrips();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions) || DataSyncFlags.HasFlag(DataSyncFlags.Excursions))
			{
				SendExcursions();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			// Runs after SendTime and SendExcursions, because each TimeX is sent together with its
			// time and, when linked, its excursion.
			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions) || DataSyncFlags.HasFlag(DataSyncFlags.ExtraData))
			{
				SendTimeX();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			// get sites before time so sites are already up-to-date, and sites don't need to be refreshed twice in a row
			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions) || DataSyncFlags.HasFlag(DataSyncFlags.Schedules))
			{
				GetSites();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			// These downloads come after all the matching uploads, so local changes reach the
			// server before server data is handed to the DbLogic Sync methods.
			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions))
			{
				GetEmployeeTrips();

				GetTimes();

				GetExcursions();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions) || DataSyncFlags.HasFlag(DataSyncFlags.ExtraData))
			{
				if (AlleriaApplication.EnableFeatureTimesheets)
				{
					GetTimeX();
				}
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			// Needs both the flag and shared schedule support. Transactions alone does not fetch
			// schedules, although it does refresh sites above.
			if (DataSyncFlags.HasFlag(DataSyncFlags.Schedules) && SharedLogic.SupportSchedules)
			{
				GetSchedules();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			// Outgoing messages are sent before incoming ones are fetched, so the download runs
			// after this pass's uploads.
			if (DataSyncFlags.HasFlag(DataSyncFlags.Messages) && AlleriaApplication.EnableFeatureMessages)
			{
				SendMessages();

				GetMessages();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			if (DataSyncFlags.HasFlag(DataSyncFlags.NfcTags))
			{
				SendNfcTags();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			if (DataSyncFlags.HasFlag(DataSyncFlags.Expenses) && AlleriaApplication.EnableFeatureExpenses)
			{
				SendExpenses();

				GetExpenses();
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			// Survey definitions, site links, items and paths are downloaded before responses are
			// sent. SendSurveyItemResponses deletes any response whose survey item or survey
			// cannot be found locally, so this order keeps valid responses.
			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions) || DataSyncFlags.HasFlag(DataSyncFlags.Surveys))
			{
				if (AlleriaApplication.EnableFeatureSurveys)
				{
					GetSurveys();

					GetSurveySiteLinks();

					GetSurveyItems();

					GetSurveyItemPaths();

					SendSurveyItemResponses();

					if (SharedLogic.SupportPhotos)
					{
						SendSurveyItemResponsePhotos();
					}
				}
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			// Audits run parents before children. Items are sent only when their response is
			// already IsInSync, so responses go first. A photo whose item cannot be found by
			// RemoteAuditResponseItemId is deleted, so photos go last.
			if (DataSyncFlags.HasFlag(DataSyncFlags.Transactions) || DataSyncFlags.HasFlag(DataSyncFlags.Audits))
			{
				if (AlleriaApplication.EnableFeatureAudits)
				{
					GetAudits();

					GetAuditItems();

					SendAuditResponses();

					SendAuditResponseItems();

					if (SharedLogic.SupportPhotos)
					{
						SendAuditResponseItemPhotos();
					}

					DbLogic.CleanUpAuditResponses();
				}
			}

			if (Token.IsCancellationRequested)
			{
				return;
			}

			if (DataSyncFlags.HasFlag(DataSyncFlags.DownloadCommands))
			{
				GetCommands();
			}

			// HasFlag(All) is true only when every bit of All is set. Acknowledgements are
			// therefore skipped on a full sync, including one forced by a missing last sync date.
			if (DataSyncFlags.HasFlag(DataSyncFlags.UploadCommands) && !DataSyncFlags.HasFlag(DataSyncFlags.All))
			{
				// can't include in "all" because they would never download the commands
				AcknowledgeCommands();
			}

			// Reached only if no cancellation check returned early. It runs even when steps set
			// IsErrors, so a pass with failed calls still records a sync date.
			SharedLogic.SetLastSyncDate(CommonLogic.Fixed(DateTime.Now));
		}

		public override TaskEnum TaskEnum
		{
			get { return TaskEnum.DataSync; }
		}

		public override bool RaiseEvents
		{
			get { return true; }
		}

		public override int MessageId
		{
			get { return Resource.String.syncing_data; }
		}

		public override int ErrorMessageId
		{
			get { return Resource.String.data_sync_error; }
		}

		/// <summary>
		/// No result value is produced; the outcome is left in IsErrors and in the local database.
		/// </summary>
		public override string GetResult()
		{
			return null;
		}

		/// <summary>
		/// Every Get method below follows this pattern. ApiLogic fetches the data and passes it to
		/// the DbLogic Sync method given as the success callback. On failure a warning tagged with
		/// the class and method name is logged, IsErrors is set, and the pass continues.
		/// </summary>
		void GetEmployees()
		{
			ApiLogic.GetEmployees(DbLogic.SyncEmployees, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetEmployees), failure.msg);

				IsErrors = true;
			});
		}

		void GetEmployeeTrips()
		{
			ApiLogic.GetEmployeeTrips(DbLogic.SyncEmployeeTrips, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetEmployeeTrips), failure.msg);

				IsErrors = true;
			});
		}

		void GetSites()
		{
			ApiLogic.GetSites(DbLogic.SyncSites, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetSites), failure.msg);

				IsErrors = true;
			});
		}

		void GetTimes()
		{
			ApiLogic.GetTimes(DbLogic.SyncTimes, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + ".GetTime", failure.msg);

				IsErrors = true;
			});
		}

		void GetTimeX()
		{
			ApiLogic.GetTimeX(DbLogic.SyncTimeX, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetTimeX), failure.msg);

				IsErrors = true;
			});
		}

		void GetTimeXDefs()
		{
			ApiLogic.GetTimeXDefs(DbLogic.SyncTimeXDefs, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetTimeXDefs), failure.msg);

				IsErrors = true;
			});
		}

		void GetSchedules()
		{
			ApiLogic.GetSchedules(DbLogic.SyncSchedules, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetSchedules), failure.msg);

				IsErrors = true;
			});
		}

		void GetPhoneSettings()
		{
			ApiLogic.GetPhoneSettings(DbLogic.SyncPhoneSettings, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetPhoneSettings), failure.msg);

				IsErrors = true;
			});
		}

		void GetCompanySettings()
		{
			ApiLogic.GetCompanySettings(DbLogic.SyncCompanySettings, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetCompanySettings), failure.msg);

				IsErrors = true;
			});
		}

		/// <summary>
		/// Repeats Execute's feature check, so the download is a no-op whenever the messages
		/// feature is off, whoever calls it.
		/// </summary>
		void GetMessages()
		{
			if (!AlleriaApplication.EnableFeatureMessages)
			{
				return;
			}

			ApiLogic.GetMessages(DbLogic.SyncMessages, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetMessages), failure.msg);

				IsErrors = true;
			});
		}

		/// <summary>
		/// Same feature guard as in Execute, so calling this with expenses disabled does nothing.
		/// </summary>
		void GetExpenseTypes()
		{
			if (!AlleriaApplication.EnableFeatureExpenses)
			{
				return;
			}

			ApiLogic.GetExpenseTypes(DbLogic.SyncExpenseTypes, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetExpenseTypes), failure.msg);

				IsErrors = true;
			});
		}

		void GetExpenses()
		{
			if (!AlleriaApplication.EnableFeatureExpenses)
			{
				return;
			}

			ApiLogic.GetExpenses(DbLogic.SyncExpenses, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetExpenses), failure.msg);

				IsErrors = true;
			});
		}

		void GetExcursions()
		{
			ApiLogic.GetExcursions(DbLogic.SyncExcursions, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetExcursions), failure.msg);

				IsErrors = true;
			});
		}

		void GetSurveys()
		{
			ApiLogic.GetSurveys(DbLogic.SyncSurveys, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetSurveys), failure.msg);

				IsErrors = true;
			});
		}

		void GetSurveySiteLinks()
		{
			ApiLogic.GetSurveySiteLinks(DbLogic.SyncSurveySiteLinks, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetSurveySiteLinks), failure.msg);

				IsErrors = true;
			});
		}

		void GetSurveyItems()
		{
			ApiLogic.GetSurveyItems(DbLogic.SyncSurveyItems, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetSurveyItems), failure.msg);

				IsErrors = true;
			});
		}

		void GetSurveyItemPaths()
		{
			ApiLogic.GetSurveyItemPaths(DbLogic.SyncSurveyItemPaths, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetSurveyItemPaths), failure.msg);

				IsErrors = true;
			});
		}

		void GetAudits()
		{
			ApiLogic.GetAudits(DbLogic.SyncAudits, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetAudits), failure.msg);

				IsErrors = true;
			});
		}

		void GetAuditItems()
		{
			ApiLogic.GetAuditItems(DbLogic.SyncAuditItems, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetAuditItems), failure.msg);

				IsErrors = true;
			});
		}

		void GetCommands()
		{
			ApiLogic.GetCommands(DbLogic.SyncCommands, failure =>
			{
				SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(GetCommands), failure.msg);

				IsErrors = true;
			});
		}

		/// <summary>
		/// A RemoteId of 0 means the server has never seen the time, so it is added and the
		/// returned id is stored; otherwise the existing server record is updated. On success both
		/// paths mark the row IsInSync and save it.
		/// </summary>
		void SendTime()
		{
			var unSyncedTimes = DbLogic.GetUnSyncedTime();

			if (unSyncedTimes.Count == 0)
			{
				return;
			}

			foreach (var thisTime in unSyncedTimes)
			{
				if (thisTime.RemoteId == 0)
				{
					var retry = true;

					// The loop stops after MaxSyncAttempts calls, or once success has set retry to
					// false by the time the condition is rechecked. Example: two failures then a
					// success give three calls and two warnings, and IsErrors stays true even
					// though the time was saved.
					for (var i = 0; i < MaxSyncAttempts && retry; i++)
					{
						ApiLogic.AddTime(thisTime, success =>
						{
							thisTime.RemoteId = success.id;

							thisTime.IsInSync = true;

							DbLogic.SaveTime(thisTime);

							// Called only after RemoteId has been assigned above, so the audit
							// responses linked to this time are updated with its new server id.
							DbLogic.SetAuditResponseTransactionIds(thisTime);

							retry = false;
						}, failure =>
						{
							SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendTime), failure.msg);

							IsErrors = true;
						});
					}
				}
				else
				{
					var retry = true;

					for (var i = 0; i < MaxSyncAttempts && retry; i++)
					{
						ApiLogic.UpdateTime(thisTime, success =>
						{
							thisTime.IsInSync = true;

							DbLogic.SaveTime(thisTime);

							retry = false;
						}, failure =>
						{
							SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendTime), failure.msg);

							IsErrors = true;
						});
					}
				}
			}
		}

		/// <summary>
		/// Each unsynced TimeX is sent with its parent time and, when ExcursionId is set, the
		/// looked-up excursion. A TimeX whose time is missing locally is skipped, not deleted, and
		/// stays unsynced.
		/// </summary>
		void SendTimeX()
		{
			var unSyncedTimeX = DbLogic.GetUnSyncedTimeX();

			if (unSyncedTimeX.Count == 0)
			{
				return;
			}

			foreach (TimeX thisTimeX in unSyncedTimeX)
			{
				var thisTime = DbLogic.GetTime(thisTimeX.TimeId);

				Excursion excursion = null;

				if (thisTimeX.ExcursionId != null)
				{
					excursion = DbLogic.GetExcursion(thisTimeX.ExcursionId.Value);
				}

				if (thisTime != null)
				{
					// RemoteId 0 means add and store the server id; any other value means update
					// the existing server record.
					if (thisTimeX.RemoteId == 0)
					{
						ApiLogic.AddTimeX(thisTime, excursion, thisTimeX, success =>
						{
							thisTimeX.RemoteId = success.id;

							thisTimeX.IsInSync = true;

							DbLogic.SaveTimeX(thisTimeX);
						}, failure =>
						{
							SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendTimeX), failure.msg);

							IsErrors = true;
						});
					}
					else
					{
						ApiLogic.UpdateTimeX(thisTime, excursion, thisTimeX, success =>
						{
							thisTimeX.IsInSync = true;

							DbLogic.SaveTimeX(thisTimeX);
						}, failure =>
						{
							SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendTimeX), failure.msg);

							IsErrors = true;
						});
					}
				}
			}
		}

		/// <summary>
		/// Always uses AddEmployeeTrip, with no update path. On success IsTripInSync is set on the
		/// employee row and the employee is saved.
		/// </summary>
		void SendEmployeeTrips()
		{
			var unSyncedEmployees = DbLogic.GetUnSyncedEmployeeTrips();

			if (unSyncedEmployees.Count == 0)
			{
				return;
			}

			foreach (var thisEmployee in unSyncedEmployees)
			{
				ApiLogic.AddEmployeeTrip(thisEmployee, success =>
				{
					thisEmployee.IsTripInSync = true;

					DbLogic.SaveEmployee(thisEmployee);
				}, failure =>
				{
					SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendEmployeeTrips), failure.msg);

					IsErrors = true;
				});
			}
		}

		/// <summary>
		/// Repeats the messages feature guard, so the upload does nothing when the feature is off.
		/// </summary>
		void SendMessages()
		{
			if (!AlleriaApplication.EnableFeatureMessages)
			{
				return;
			}

			var unSyncedMessages = DbLogic.GetUnSyncedMessages();

			if (unSyncedMessages.Count == 0)
			{
				return;
			}

			foreach (var thisMessage in unSyncedMessages)
			{
				// A message with RemoteId 0 is new to the server and takes the returned id; any
				// other message is updated in place.
				if (thisMessage.RemoteId == 0)
				{
					ApiLogic.AddMessage(thisMessage, success =>
					{
						thisMessage.RemoteId = success.id;

						thisMessage.IsInSync = true;

						DbLogic.SaveMessage(thisMessage);
					},
					failure =>
					{
						SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendMessages), failure.msg);

						IsErrors = true;
					});
				}
				else
				{
					ApiLogic.UpdateMessage(thisMessage, success =>
					{
						thisMessage.IsInSync = true;

						DbLogic.SaveMessage(thisMessage);
					}, failure =>
					{
						SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendMessages), failure.msg);

						IsErrors = true;
					});
				}
			}
		}

		/// <summary>
		/// Expenses follow the same add-or-update rule on RemoteId as messages, behind the expenses
		/// feature guard.
		/// </summary>
		void SendExpenses()
		{
			if (!AlleriaApplication.EnableFeatureExpenses)
			{
				return;
			}

			var unSyncedExpenses = DbLogic.GetUnSyncedExpenses();

			if (unSyncedExpenses.Count == 0)
			{
				return;
			}

			foreach (var thisExpense in unSyncedExpenses)
			{
				if (thisExpense.RemoteId == 0)
				{
					ApiLogic.AddExpense(thisExpense, success =>
					{
						thisExpense.RemoteId = success.id;

						thisExpense.IsInSync = true;

						DbLogic.SaveExpense(thisExpense);
					}, failure =>
					{
						SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendExpenses), failure.msg);

						IsErrors = true;
					});
				}
				else
				{
					ApiLogic.UpdateExpense(thisExpense, success =>
					{
						thisExpense.IsInSync = true;

						DbLogic.SaveExpense(thisExpense);
					}, failure =>
					{
						SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendExpenses), failure.msg);

						IsErrors = true;
					});
				}
			}
		}

		/// <summary>
		/// Tags are only ever added. No RemoteId is stored, and success just marks the tag
		/// IsInSync.
		/// </summary>
		void SendNfcTags()
		{
			var unSyncedNfcTags = DbLogic.GetUnSyncedNfcTags();

			if (unSyncedNfcTags.Count == 0)
			{
				return;
			}

			foreach (var thisTag in unSyncedNfcTags)
			{
				ApiLogic.AddNfcTag(thisTag, success =>
				{
					thisTag.IsInSync = true;

					DbLogic.SaveNfcTag(thisTag);
				}, failure =>
				{
					SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendNfcTags), failure.msg);

					IsErrors = true;
				});
			}
		}

		/// <summary>
		/// An excursion whose time no longer exists locally is deleted without any API call. The
		/// rest are added or updated by RemoteId and sent together with their time.
		/// </summary>
		void SendExcursions()
		{
			var unSyncedExcursions = DbLogic.GetUnSyncedExcursions();

			if (unSyncedExcursions.Count == 0)
			{
				return;
			}

			foreach (var thisExcursion in unSyncedExcursions)
			{
				var time = DbLogic.GetTime(thisExcursion.TimeId);

				if (time == null)
				{
					DbLogic.DeleteExcursion(thisExcursion);
				}
				else
				{
					if (thisExcursion.RemoteId == 0)
					{
						ApiLogic.AddExcursion(time, thisExcursion, success =>
						{
							thisExcursion.RemoteId = success.id;

							thisExcursion.IsInSync = true;

							DbLogic.SaveExcursion(thisExcursion);
						}, failure =>
						{
							SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendExcursions), failure.msg);

							IsErrors = true;
						});
					}
					else
					{
						ApiLogic.UpdateExcursion(time, thisExcursion, success =>
						{
							thisExcursion.IsInSync = true;

							DbLogic.SaveExcursion(thisExcursion);
						}, failure =>
						{
							SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendExcursions), failure.msg);

							IsErrors = true;
						});
					}
				}
			}
		}

		/// <summary>
		/// Each response needs its time, survey item and that item's survey in the local database;
		/// if any is missing, the response is deleted locally and skipped. On success its RemoteId
		/// is stored, which SendSurveyItemResponsePhotos later uses to find the parent response.
		/// </summary>
		void SendSurveyItemResponses()
		{
			var unSyncedSurveyItemResponses = DbLogic.GetUnSyncedSurveyItemResponses();

			if (unSyncedSurveyItemResponses.Count == 0)
			{
				return;
			}

			foreach (var thisSurveyItemResponse in unSyncedSurveyItemResponses)
			{
				var time = DbLogic.GetTime(thisSurveyItemResponse.TimeId);

				if (time == null)
				{
					DbLogic.DeleteSurveyItemResponse(thisSurveyItemResponse);

					continue;
				}

				var surveyItem = DbLogic.GetSurveyItem(thisSurveyItemResponse.SurveyItemId);

				if (surveyItem == null)
				{
					DbLogic.DeleteSurveyItemResponse(thisSurveyItemResponse);

					continue;
				}

				var survey = DbLogic.GetSurvey(surveyItem.SurveyId);

				if (survey == null)
				{
					DbLogic.DeleteSurveyItemResponse(thisSurveyItemResponse);

					continue;
				}

				ApiLogic.AddSurveyItemResponse(time, thisSurveyItemResponse, success =>
				{
					thisSurveyItemResponse.IsInSync = true;

					thisSurveyItemResponse.RemoteId = success.id;

					DbLogic.SaveSurveyItemResponse(thisSurveyItemResponse);
				}, failure =>
				{
					SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendSurveyItemResponses), failure.msg);

					IsErrors = true;
				});
			}
		}

		void SendSurveyItemResponsePhotos()
		{
			var unSyncedSurveyItemResponsePhotos = DbLogic.GetUnSyncedValidSurveyItemResponsePhotos();

			if (unSyncedSurveyItemResponsePhotos.Count == 0)
			{
				return;
			}

			// Upload defaults to Wi-Fi only when the preference has never been set. It is read
			// once per call, before the loop.
			var wifiOnly = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetBoolean("UploadPhotosWifiOnly", true);

			foreach (var thisSurveyItemResponsePhoto in unSyncedSurveyItemResponsePhotos)
			{
				var surveyItemResponse = DbLogic.GetSurveyItemResponseByRemoteId(thisSurveyItemResponsePhoto.RemoteSurveyItemResponseId);

				// The orphan check comes before the Wi-Fi check, so photos without a parent
				// response are deleted even when uploads are held back.
				if (surveyItemResponse == null)
				{
					DbLogic.DeleteSurveyItemResponsePhoto(thisSurveyItemResponsePhoto);

					continue;
				}

				// Connectivity is checked per photo, so if Wi-Fi drops mid-loop the remaining
				// photos are skipped. Skipped photos stay unsynced and do not set IsErrors.
				if (wifiOnly && !AlleriaApplication.ConnectivityHelper.IsConnectedToWifi(Android.App.Application.Context))
				{
					continue;
				}

				ApiLogic.AddSurveyItemResponsePhoto(thisSurveyItemResponsePhoto, success =>
				{
					// On success the local image file is deleted before the row is marked IsInSync
					// and saved.
					SharedLogic.DeletePhoto(thisSurveyItemResponsePhoto.FullPath);

					thisSurveyItemResponsePhoto.IsInSync = true;

					DbLogic.SaveSurveyItemResponsePhoto(thisSurveyItemResponsePhoto);
				}, failure =>
				{
					SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendSurveyItemResponsePhotos), failure.msg);

					IsErrors = true;
				});
			}
		}


		/// <summary>
		/// Items are tied to their response by AuditResponseUniqueId. Items whose response is gone
		/// are deleted locally. Items whose response is not yet IsInSync are skipped without error
		/// until a pass uploads the response.
		/// </summary>
		void SendAuditResponseItems()
		{
			var unSyncedAuditResponseItems = DbLogic.GetUnSyncedAuditResponseItems();

			if (unSyncedAuditResponseItems.Count == 0)
			{
				return;
			}

			foreach (var item in unSyncedAuditResponseItems)
			{
				var auditResponse = DbLogic.GetAuditResponseByUniqueId(item.AuditResponseUniqueId);

				if (auditResponse == null)
				{
					DbLogic.DeleteAuditResponseItem(item);

					continue;
				}

				// SendAuditResponses runs just before this and saves responses as IsInSync on
				// success, so a response sent in this pass lets its items go in the same pass.
				if (!auditResponse.IsInSync)
				{
					continue;
				}

				ApiLogic.AddAuditResponseItem(auditResponse, item, success =>
				{
					item.IsInSync = true;

					item.RemoteId = success.id;

					DbLogic.SaveAuditResponseItem(item);
				}, failure =>
				{
					SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendAuditResponseItems), failure.msg);

					IsErrors = true;
				});
			}
		}

		void SendAuditResponses()
		{
			var unSyncedAuditResponses = DbLogic.GetUnSyncedAuditResponses();

			if (unSyncedAuditResponses.Count == 0)
			{
				return;
			}

			foreach (var item in unSyncedAuditResponses)
			{
				// A response with no transaction id takes one from its local time, but only when
				// that time is IsInSync. Example: TransactionId 0 and an in-sync time with
				// RemoteId 42 give 42, and the response is sent. If the time is unsynced or
				// missing, the value stays 0 and the response waits for a later pass.
				if (item.TransactionId <= 0)
				{
					var time = DbLogic.GetTime(item.TimeId);

					if (time != null)
					{
						if (time.IsInSync)
						{
							item.TransactionId = time.RemoteId;
						}
					}

					if (item.TransactionId <= 0)
					{
						continue;
					}
				}

				// The copied TransactionId is persisted only through SaveAuditResponse in the
				// success callback.
				ApiLogic.AddAuditResponse(item, success =>
				{
					item.IsInSync = true;

					item.RemoteId = success.id;

					DbLogic.SaveAuditResponse(item);
				}, failure =>
				{
					SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendAuditResponses), failure.msg);

					IsErrors = true;
				});
			}
		}

		/// <summary>
		/// Same flow as the survey photos: orphan photos are deleted first, the Wi-Fi preference
		/// defaults to true and is checked per photo, and on success the local file is deleted
		/// before the row is marked in sync.
		/// </summary>
		void SendAuditResponseItemPhotos()
		{
			var unSyncedAuditResponseItemPhotos = DbLogic.GetUnSyncedValidAuditResponseItemPhotos();

			if (unSyncedAuditResponseItemPhotos.Count == 0)
			{
				return;
			}

			var wifiOnly = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).GetBoolean("UploadPhotosWifiOnly", true);

			foreach (var thisAuditResponseItemPhoto in unSyncedAuditResponseItemPhotos)
			{
				var auditResponseItem = DbLogic.GetAuditResponseItemByRemoteId(thisAuditResponseItemPhoto.RemoteAuditResponseItemId);

				if (auditResponseItem == null)
				{
					DbLogic.DeleteAuditResponseItemPhoto(thisAuditResponseItemPhoto);

					continue;
				}

				if (wifiOnly && !AlleriaApplication.ConnectivityHelper.IsConnectedToWifi(Android.App.Application.Context))
				{
					continue;
				}

				ApiLogic.AddAuditResponseItemPhoto(thisAuditResponseItemPhoto, success =>
				{
					SharedLogic.DeletePhoto(thisAuditResponseItemPhoto.FullPath);

					thisAuditResponseItemPhoto.IsInSync = true;

					DbLogic.SaveAuditResponseItemPhoto(thisAuditResponseItemPhoto);
				}, failure =>
				{
					SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, nameof(DataSyncTask) + "." + nameof(SendAuditResponseItemPhotos), failure.msg);

					IsErrors = true;
				});
			}
		}

		/// <summary>
		/// Only commands with hasrun set are acknowledged, each with one call and no failure
		/// callback. The whole in-memory list, run or not, is then dropped.
		/// </summary>
		void AcknowledgeCommands()
		{
			foreach (var phoneCommand in AlleriaApplication.PhoneCommands.Where(p => p.hasrun))
			{
				ApiLogic.AcknowledgeCommand(phoneCommand);
			}

			AlleriaApplication.PhoneCommands = null;
		}
	}
}
