/*
 * Shows a diagnostic screen listing record counts from the local database, counts of items not yet
 * synced, the last sync time, the stored Url, the latest location fix and the push registration
 * state. DrawTable rebuilds these rows on creation, on return from another activity, after each
 * queued task completes, on every location change and after data is deleted. It finds the rows it
 * added last time through the shared RowViews list. The options menu can queue an app log upload,
 * delete all local data after confirmation, reset setup by wiping data and stored settings before
 * restarting at StartupActivity, or open the privacy policy in a browser.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Nfc;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.Preference;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;
using System.Globalization;

namespace PellaTra.Activities
{
    /// <summary>
    /// Orientation and screen-size changes don't recreate the activity, so OnCreate and DrawTable
    /// are not rerun on rotation and the table keeps its rows.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class StatisticsActivity : LocationActivity
    {
        /// <summary>
        /// Holds the rows DrawTable added on its last call, so the next call removes exactly those
        /// and leaves any rows defined in the layout in place.
        /// </summary>
        JavaList<View> RowViews = new JavaList<View>();

        public StatisticsActivity()
            : base(false)
        {
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Item ids are MenuItemEnum values cast to int, which OnOptionsItemSelected casts
                // back; the order arguments 1 to 4 set the display order.
                var sendAppLogsMenuItem = menu.Add(0, (int)MenuItemEnum.SendAppLogs, 1, Resource.String.AppLogTitle);
                sendAppLogsMenuItem.SetIcon(Android.Resource.Drawable.IcMenuSend);
                // Enabled only when at least one app log row is stored, so sending is offered only
                // when there is something to send.
                sendAppLogsMenuItem.SetEnabled(DbLogic.GetAppLogCount() > 0);

                menu.Add(0, (int)MenuItemEnum.Setup, 2, Resource.String.Setup).SetIcon(Android.Resource.Drawable.IcMenuAdd);
                menu.Add(0, (int)MenuItemEnum.DeleteAllData, 3, Resource.String.DeleteData).SetIcon(Android.Resource.Drawable.IcMenuDelete);
                menu.Add(0, (int)MenuItemEnum.PrivacyPolicy, 4, Resource.String.PrivacyPolicy).SetIcon(Android.Resource.Drawable.IcMenuInfoDetails);
            }
            catch (Exception exception)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "StatisticsActivity.OnCreateOptionsMenu", exception);
                // Each handler in this class logs under its own method name and then rethrows, so
                // the failure still propagates after being recorded.
                throw;
            }
    
        return base.OnCreateOptionsMenu (menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem menuItem)
        {
            try
            {
                switch ((MenuItemEnum)menuItem.ItemId)
                {
                    case MenuItemEnum.SendAppLogs:
                        // The upload runs through the shared task queue; its completion reaches
                        // OnTaskCompleted, which redraws so the AppLogs count updates.
                        TaskQueue.Instance.Queue(new AppLogTask());
                        break;
                    case MenuItemEnum.DeleteAllData:
                        // OnCreateDialog ignores the id, so id 0 yields the delete confirmation.
                        ShowDialog(0);
                        break;
                    case MenuItemEnum.Setup:
                        var setup = new AlertDialog.Builder(this);

                        setup.SetTitle(Resource.String.ConfirmReconfigure);
                        setup.SetMessage(Resource.String.ConfirmReconfigureMessage);
                        setup.SetNegativeButton(Resource.String.No, delegate { });
                        setup.SetPositiveButton(Resource.String.Yes, delegate
                        {
                            // The database, employee details and login data are cleared before the
                            // stored settings, so StartupActivity finds no leftover state from the
                            // previous configuration.
                            DbLogic.DeleteAll();

                            AlleriaApplication.SetEmployeeDetails(null);
                            AlleriaApplication.RefreshLoginData();

                            // Clears the stored credentials and both Url entries and marks setup
                            // as not complete; Commit writes synchronously, so these values are
                            // stored before the restart intent is started.
                            var settings = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
                            settings.PutString("Username", null);
                            settings.PutString("Password", null);
                            settings.PutString("Url", null);
                            settings.PutString("OldUrl", null);
                            settings.PutBoolean("SetupComplete", false);
                            settings.Commit();

                            Intent resetIntent = new Intent(this, typeof(StartupActivity));
                            // NewTask with ClearTask empties the existing back stack, so Back from
                            // the startup screen cannot return here.
                            resetIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.ClearTask);

                            RunOnUiThread(() =>
                            {
                                this.StartActivity(resetIntent);
                                this.Finish();
                            });
                        });
                        setup.Show();
                        
                        break;
                    case MenuItemEnum.PrivacyPolicy:
                        SharedLogic.OpenBrowser(this, "https://www.vendor-site.example/MobilePrivacyPolicy.aspx");
                        break;
                }

                // Reports the selection as handled for every item id, including any not matched by
                // the switch.
                return true;
            }
            catch (Exception exception)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "StatisticsActivity.OnOptionsItemSelected", exception);
                throw;
            }
        }

        protected override Dialog OnCreateDialog(int id)
        {
            // The same delete confirmation is built whatever id is passed.
            AlertDialog.Builder builder = new AlertDialog.Builder(this);

            builder.SetMessage(Resource.String.ConfirmDeleteAll);
            builder.SetTitle(Resource.String.DeleteData);
            builder.SetPositiveButton(Resource.String.Yes, delegate { DeleteAllData(); });
            builder.SetNegativeButton(Resource.String.No, delegate { });

            return builder.Create();
        }

        /// <summary>
        /// Unlike the Setup reset, this keeps the stored settings and stays on this screen,
        /// redrawing to show the cleared counts.
        /// </summary>
        private void DeleteAllData()
        {
            DbLogic.DeleteAll();
            AlleriaApplication.SetEmployeeDetails(null);
            AlleriaApplication.RefreshLoginData();
            RunOnUiThread(() => DrawTable());
        }

        /// <summary>
        /// Nothing is shown while a task runs.
        /// </summary>
        public override void OnTaskStarted(TaskEnum taskEnum)
        {
        }

        public override void OnTaskCompleted(TaskEnum taskEnum, string result)
        {
            // Redraws after any queued task finishes, so counts reflect what it uploaded or
            // synced.
            DrawTable();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.Statistics);

                var menuButton = FindViewById<ImageButton>(Resource.Id.idMenuButton);

                // The in-layout button opens the same menu built in OnCreateOptionsMenu.
                menuButton.Click += delegate { OpenOptionsMenu(); };

                DrawTable();
            }
            catch (Exception exception)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "StatisticsActivity.OnCreate", exception);
                throw;
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Redraws on return from another activity, since it may have changed the stored
                // data.
                DrawTable();
            }
            catch (Exception exception)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "StatisticsActivity.OnActivityResult", exception);
                throw;
            }
        }

        public override void LocationChanged(Location location)
        {
            // Every location update redraws the whole table on the UI thread so the provider, fix
            // time and coordinates stay current.
            RunOnUiThread(() => DrawTable());
        }

        private void DrawTable()
        {
            TableLayout table = FindViewById<TableLayout>(Resource.Id.idStatisticsTable);

            // Removes only the rows tracked from the previous draw, then starts a new list for
            // this one.
            if (RowViews.Count > 0)
            {
                foreach (var view in RowViews)
                {
                    table.RemoveView(view);
                }

                RowViews = new JavaList<View>();
            }

            // Total counts use ignoreZero false, so these rows appear even when a count is zero.
            RowViews.Add(CreateRow("Sites", DbLogic.GetSiteCount(), false));
            RowViews.Add(CreateRow("Employees", DbLogic.GetEmployeeCount(), false));
            RowViews.Add(CreateRow("Schedules", DbLogic.GetScheduleCount(), false));
            RowViews.Add(CreateRow("Time", DbLogic.GetTimeCount(), false));
            RowViews.Add(CreateRow("TimeX", DbLogic.GetTimeXCount(), false));
            RowViews.Add(CreateRow("Messages", DbLogic.GetMessageCount(), false));
            RowViews.Add(CreateRow("Expenses", DbLogic.GetExpenseCount(), false));
            RowViews.Add(CreateRow("Excursions", DbLogic.GetExcursionCount(), false));
            RowViews.Add(CreateRow("Surveys", DbLogic.GetSurveyCount(), false));
            RowViews.Add(CreateRow("Audits", DbLogic.GetAuditCount(), false));
            RowViews.Add(CreateRow("AppLogs", DbLogic.GetAppLogCount(), false));

            // Unsynced rows pass ignoreZero true, so a zero count yields a null entry that the
            // insertion loop skips; with 0 unsynced expenses no such row appears.
            RowViews.Add(CreateRow("Unsynced Time", DbLogic.GetUnSyncedTime().Count, true));
            RowViews.Add(CreateRow("Unsynced TimeX", DbLogic.GetUnSyncedTimeX().Count, true));
            RowViews.Add(CreateRow("Unsynced Trips", DbLogic.GetUnSyncedEmployeeTrips().Count, true));
            RowViews.Add(CreateRow("Unsynced Messages", DbLogic.GetUnSyncedMessages().Count, true));
            RowViews.Add(CreateRow("Unsynced Expenses", DbLogic.GetUnSyncedExpenses().Count, true));
            RowViews.Add(CreateRow("Unsynced Excursions", DbLogic.GetUnSyncedExcursions().Count, true));
            RowViews.Add(CreateRow("Unsynced Surveys", DbLogic.GetUnSyncedSurveyItemResponses().Count, true));
            RowViews.Add(CreateRow("Unsynced Audits", DbLogic.GetUnSyncedAuditResponseItems().Count, true));

            // The NFC row appears only when the app setting is on and the device has an adapter
            // that is switched on.
            if (AlleriaApplication.EnableNfc)
            {
                var nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
                if (nfcAdapter != null && nfcAdapter.IsEnabled)
                {
                    RowViews.Add(CreateRow("Unsynced NFC Tags", DbLogic.GetUnSyncedNfcTags().Count, true));
                }
            }

            var syncDateTime = SharedLogic.GetLastSyncDate();
            // DateTime.MinValue from GetLastSyncDate is shown as never synced rather than as a
            // date.
            RowViews.Add(syncDateTime == DateTime.MinValue ? CreateRow("Last Sync Time", "[Never]") : CreateRow("Last Sync Time", syncDateTime.ToString("dd/MM/yyyy HH:mm:ss")));
            var url = PreferenceManager.GetDefaultSharedPreferences(Application.Context).GetString("Url", "");
            RowViews.Add(CreateRow("Url", url));

            if (BestLocation == null)
            {
                RowViews.Add(CreateRow("Location Provider", "[None found]"));
            }
            else
            {
                RowViews.Add(CreateRow("Location Provider", BestLocation.Provider));
                // Location.Time counts milliseconds since the Unix epoch in UTC; this DateTime has
                // unspecified kind, which ToLocalTime treats as UTC, so 86,400,000 ms gives 2 Jan
                // 1970 00:00 UTC before conversion to the local zone.
                var fixedAt = new DateTime(1970, 1, 1).AddMilliseconds(BestLocation.Time);
                RowViews.Add(CreateRow("Location Fixed At", fixedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss")));
                // Invariant culture keeps the decimal separator a dot whatever the device locale.
                RowViews.Add(CreateRow("Location Latitude", BestLocation.Latitude.ToString(CultureInfo.InvariantCulture)));
                RowViews.Add(CreateRow("Location Longitude", BestLocation.Longitude.ToString(CultureInfo.InvariantCulture)));
            }

            var gcmRegistrationId = AlleriaApplication.GoogleHelper.GetRegistrationId();
            RowViews.Add(CreateRow("GCM Registered", string.IsNullOrEmpty(gcmRegistrationId) ? "Not registered" : "Registered"));
            RowViews.Add(CreateRow("GCM Sent To Server", AlleriaApplication.GoogleHelper.IsSentToServer() ? "Yes" : "No"));

            // Rows are inserted from position 0 upwards, above any rows already in the layout, in
            // list order; index advances only for non-null rows, so skipped rows leave no gap.
            int index = 0;
            foreach (var view in RowViews)
            {
                if (view != null)
                {
                    table.AddView(view, index);
                    index++;
                }
            }

            // Forces a full garbage collection after every redraw, including the ones triggered by
            // each location update.
            GC.Collect();
        }

        private TableRow CreateRow(string label, int value, bool ignoreZero)
        {
            // A null return means no row; DrawTable's insertion loop skips nulls.
            if (value == 0 && ignoreZero)
            {
                return null;
            }

            // Invariant formatting gives plain digits with no locale-specific grouping.
            return CreateRow(label, value.ToString(CultureInfo.InvariantCulture));
        }

        private TableRow CreateRow(string label, string value)
        {
            TableRow row = new TableRow(this);

            // Each column gets half the display width by integer division: 1080 gives 540 each,
            // and 1081 also gives 540 each.
            var screenWidth = CommonLogic.GetDisplayWidth(this);

            // The row spans two columns and fills the table width.
            TableRow.LayoutParams rowLayout = new TableRow.LayoutParams(
                ViewGroup.LayoutParams.MatchParent)
            {
                Span = 2
            };
            row.LayoutParameters = rowLayout;

            TextView labelWidget = new TextView(this)
            {
                Text = label
            };

            labelWidget.SetWidth(screenWidth / 2);
            labelWidget.LayoutParameters = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent);

            TextViewCompat.SetTextAppearance(labelWidget, Resource.Style.TextNormalStyle);
            
            row.AddView(labelWidget);

            TextView valueWidget = new TextView(this)
            {
                Text = value
            };
            valueWidget.SetWidth(screenWidth / 2);
            valueWidget.LayoutParameters = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent);

            TextViewCompat.SetTextAppearance(valueWidget, Resource.Style.TextNormalStyle);
            
            row.AddView(valueWidget);

            return row;
        }

        /// <summary>
        /// Members convert to item ids 0 to 3 in declaration order, while the on-screen order comes
        /// from the order arguments in OnCreateOptionsMenu.
        /// </summary>
        enum MenuItemEnum
        {
            SendAppLogs,
            Setup,
            DeleteAllData,
            PrivacyPolicy
        }
    }
}
