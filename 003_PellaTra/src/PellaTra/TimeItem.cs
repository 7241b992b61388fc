/*
 * Wraps one Time record for a login or logout, fills it from the current scan data, works out
 * which inputs the user must supply (manual time, trip toggle, extra data fields) and builds a
 * TableLayout for them. The expected order is: construct, call SetLogInValues or SetLogOutValues,
 * then CreateExtraDataItems (it reads ActionType and the stored site id), optionally
 * SetManualDateTime and SetTrip, then CreateDataTable. Afterwards callers read ManualDateTime,
 * IsManualDateTimeValid and SelectedTripAction. The trip toggle and date button exist only once
 * the table is built, so the getters fall back to stored values before then.
 */
using System;

using Android.App;
using Android.Content;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using PellaTra.Controls;
using PellaTra.Db;
using PellaTra.Logic;

namespace PellaTra
{
    class TimeItem
    {
        private Activity _Activity;
        private FragmentManager _SupportFragmentManager;

        /// <summary>
        /// Callback stored by SetTrip and invoked after every toggle click with this item and the
        /// clicked button.
        /// </summary>
        private ToggleButtonClick _OnToggleButtonClick;
        /// <summary>
        /// Set only when CreateTripActionItemRow builds the toggle, so it stays null until a table
        /// with a trip row has been created.
        /// </summary>
        private ToggleButton _TripButton;
        /// <summary>
        /// Null until the time row is built; ManualDateTime and IsManualDateTimeValid use their
        /// fallbacks while it is null.
        /// </summary>
        private DateButton _DateButton;
        /// <summary>
        /// Holds DateTime.MinValue unless SetManualDateTime has run.
        /// </summary>
        private DateTime _DefaultManualDateTime;

        public TimeItem(Activity Activity, FragmentManager SupportFragmentManager)
        {
            // Passing no record makes Init create a new login record for the current employee.
            Init(Activity, SupportFragmentManager, null);
        }

        public TimeItem(Activity Activity, FragmentManager SupportFragmentManager, Time TimeRecord)
        {
            Init(Activity, SupportFragmentManager, TimeRecord);
        }

        public Time TimeRecord { get; private set; }
        public SharedLogic.ActionTypeEnum ActionType { get; set; }
        public JavaList<ExtraDataItem> ExtraDataItems { get; private set; }

        public TripActionEnum SelectedTripAction { get; private set; }
        public TripActionEnum PossibleTripAction { get; private set; }

        public bool IsTripRequired { get; private set; }
        public bool IsTimeRequired { get; private set; }
        public bool IsInputRequired { get { return (ExtraDataItems.Count != 0) || IsTripRequired || IsTimeRequired; } }

        private void Init(Activity MyActivity, FragmentManager SupportFragmentManager, Time MyTimeRecord)
        {
            _Activity = MyActivity;
            _SupportFragmentManager = SupportFragmentManager;

            // When a record is passed in, ActionType is not touched here, so callers set it
            // through SetLogInValues, SetLogOutValues or SetAutoLogoutActionType.
            if (MyTimeRecord == null)
            {
                MyTimeRecord = new Time
                {
                    EmployeeId = AlleriaApplication.Employee.EmployeeId
                };
                ActionType = SharedLogic.ActionTypeEnum.Login;
            }

            TimeRecord = MyTimeRecord;
            // Starts empty and is filled only by CreateExtraDataItems; IsInputRequired reads its
            // Count, so it must never be null.
            ExtraDataItems = new JavaList<ExtraDataItem>();
        }

        public void CreateExtraDataItems()
        {
            // If ActionType is neither Login nor Logout, the filter stays ShowOnLogIn and no site
            // id is used.
            var TimeXDefFilter = SharedLogic.TimeXDefFilterEnum.ShowOnLogIn;
            Guid? SiteUniqueId = null;

            switch (ActionType)
            {
                case SharedLogic.ActionTypeEnum.Login:
                    TimeXDefFilter = SharedLogic.TimeXDefFilterEnum.ShowOnLogIn;
                    // Reads the In or Out side of the record, so the matching Set…Values call must
                    // run first; for an unknown site those calls set no unique id, so this can be
                    // null.
                    SiteUniqueId = TimeRecord.InSiteUniqueId;
                    break;
                case SharedLogic.ActionTypeEnum.Logout:
                    TimeXDefFilter = SharedLogic.TimeXDefFilterEnum.ShowOnLogOut;
                    SiteUniqueId = TimeRecord.OutSiteUniqueId;
                    break;
            }

            var TimeXDefs = DbLogic.GetTimeXDefs(TimeXDefFilter, SiteUniqueId, AlleriaApplication.Employee.PeopleUniqueId);

            if (TimeXDefs == null || TimeXDefs.Count == 0)
            {
                return;
            }

            foreach (TimeXDef TimeXDef in TimeXDefs)
            {
                // Definitions whose DataType is not in ExtraDataDataTypeEnum get no row. Nothing
                // clears the list, so calling this twice adds each definition again.
                if (Enum.IsDefined(typeof(ExtraDataDataTypeEnum), TimeXDef.DataType))
                {
                    ExtraDataItems.Add(new ExtraDataItem(TimeXDef));
                }
            }
        }

        public void SetManualDateTime(DateTime Value)
        {
            _DefaultManualDateTime = Value;
            // Marks the time row as required; the stored value becomes the date button's preset.
            IsTimeRequired = true;
        }

        public void SetTrip(bool IsTripActive, ToggleButtonClick OnToggleButtonClick = null)
        {
            // When auto-start applies on a first login, or silent auto trip is on, no trip row is
            // offered and the trip state is left unchanged.
            if ((SharedLogic.AutoStartTrip() && AlleriaApplication.LoginData.IsFirstLogin) || (SharedLogic.SilentAutoTrip()))
            {
                return;
            }

            SelectedTripAction = TripActionEnum.Ignore;
            // Offers the opposite of the current trip state: an active trip offers End, otherwise
            // Start. The selection stays Ignore until the user checks the toggle.
            PossibleTripAction = IsTripActive ? TripActionEnum.End : TripActionEnum.Start;
            IsTripRequired = true;

            _OnToggleButtonClick = OnToggleButtonClick;
        }

        public void UpdateTrip(TripActionEnum MyTripAction)
        {
            if (_TripButton == null)
            {
                return;
            }

            // Relabels the existing toggle and resets it to unchecked, which also resets
            // SelectedTripAction to Ignore.
            SetupTripButton(_TripButton, MyTripAction);
        }

        public void SetLogInValues()
        {
            SetLogInValues(false);
        }

        public void SetLogInValues(bool TeamLeaderLogin)
        {
            // A known site stores its unique id; an unknown one stores the raw identifier and the
            // scan method instead.
            if (AlleriaApplication.ScanData.IsKnownSite)
            {
                TimeRecord.InSiteUniqueId = AlleriaApplication.ScanData.SiteUniqueId;
            }
            else
            {
                TimeRecord.InSiteRef = AlleriaApplication.ScanData.SiteIdentifier;
                TimeRecord.InUnknownSiteType = AlleriaApplication.ScanData.ScanMethod;
            }

            ActionType = SharedLogic.ActionTypeEnum.Login;
            TimeRecord.LoginDateTime = AlleriaApplication.ScanData.ScanDateTime;

            TimeRecord.InAttributes = AlleriaApplication.ScanData.GetAttributesAsString();

            // Appends work code letters. For example, a team leader login from an MTE scan adds
            // "IN", so "X" becomes "XIN"; if neither condition holds, nothing is appended.
            string LastChars = string.Empty;
            if (TeamLeaderLogin)
            {
                LastChars = "N";
            }
            
            string FirstChar = string.Empty;
            if (AlleriaApplication.ScanData.IsMTE)
            {
                FirstChar = "I";
            }
            
            if (string.IsNullOrEmpty(TimeRecord.WorkCodes))
            {
                TimeRecord.WorkCodes = FirstChar + LastChars;
            }
            else
            {
                TimeRecord.WorkCodes += FirstChar + LastChars;
            }
        }

        /// <summary>
        /// Switches the action only; the site, times and work codes are left unchanged.
        /// </summary>
        public void SetAutoLogoutActionType()
        {
            ActionType = SharedLogic.ActionTypeEnum.Logout;
        }

        public void SetLogOutValues()
        {
            SetLogOutValues(false);
        }

        public void SetLogOutValues(bool TeamLeaderLogout)
        {
            if (AlleriaApplication.ScanData.IsKnownSite)
            {
                TimeRecord.OutSiteUniqueId = AlleriaApplication.ScanData.SiteUniqueId;
            }
            else
            {
                TimeRecord.OutSiteRef = AlleriaApplication.ScanData.SiteIdentifier;
                TimeRecord.OutUnknownSiteType = AlleriaApplication.ScanData.ScanMethod;
            }

            ActionType = SharedLogic.ActionTypeEnum.Logout;
            TimeRecord.LogoutDateTime = AlleriaApplication.ScanData.ScanDateTime;

            TimeRecord.OutAttributes = AlleriaApplication.ScanData.GetAttributesAsString();
            
            // Mirrors the login case with "O" for MTE, so a team leader MTE logout appends "ON".
            string LastChars = string.Empty;
            if (TeamLeaderLogout)
            {
                LastChars = "N";
            }
            
            string FirstChar = string.Empty;
            if (AlleriaApplication.ScanData.IsMTE)
            {
                FirstChar = "O";
            }

            if (string.IsNullOrEmpty(TimeRecord.WorkCodes))
            {
                TimeRecord.WorkCodes = FirstChar + LastChars;
            }
            else
            {
                TimeRecord.WorkCodes += FirstChar + LastChars;
            }
        }

        public TableLayout CreateDataTable()
        {
            // Callers must handle null when there is nothing for the user to enter.
            if (IsInputRequired == false)
            {
                return null;
            }

            var LytDataEntryTable = new TableLayout(_Activity);
            // RowNo counts the rows added and is used as the insert index. The time and trip rows
            // are appended at the end, which matches because RowNo always equals the child count.
            var RowNo = 0;
            
            // Create a header to show whether this is a login or logout.

            string Actioned;
            if (ActionType == SharedLogic.ActionTypeEnum.Login)
            {
                // The site name falls back from the database name for the stored id, to the
                // scanned name, to the UnknownSite text, and is appended to the action prefix.
                var SiteName = DbLogic.GetSiteName(TimeRecord.InSiteUniqueId) ?? AlleriaApplication.ScanData.SiteName ?? Application.Context.GetText(Resource.String.UnknownSite);
                Actioned = Application.Context.GetText(Resource.String.LoggedInAt) + SiteName;
            }
            else
            {
                var SiteName = DbLogic.GetSiteName(TimeRecord.OutSiteUniqueId) ?? AlleriaApplication.ScanData.SiteName ?? Application.Context.GetText(Resource.String.UnknownSite);
                Actioned = Application.Context.GetText(Resource.String.LoggedOutAt) + SiteName;
            }

            var itemHeader = new TextView(_Activity)
            {
                Text = Actioned
            };
            // The header spans both columns and is 70 pixels narrower than the display, kept to
            // one line with an ellipsis at the end.
            TableRow.LayoutParams Header = new TableRow.LayoutParams
            {
                Width = CommonLogic.GetDisplayWidth(_Activity) - 70,
                BottomMargin = 5,
                Span = 2
            };
            itemHeader.LayoutParameters = Header;
            itemHeader.SetSingleLine(true);
            itemHeader.Ellipsize = TextUtils.TruncateAt.End;
            TextViewCompat.SetTextAppearance(itemHeader, Resource.Style.KeyValueHeader);
            LytDataEntryTable.AddView(itemHeader, RowNo);
            RowNo++;

            if (IsTimeRequired)
            {
                // Each section adds a label row followed by a value row, which is why RowNo rises
                // by two.
                LytDataEntryTable.AddView(LayoutLogic.CreateKeyTableRow(_Activity, (ActionType == SharedLogic.ActionTypeEnum.Login) ? Application.Context.GetText(Resource.String.LogInTime) : Application.Context.GetText(Resource.String.LogOutTime)));
                RowNo++;
                LytDataEntryTable.AddView(CreateActionDateItemRow());
                RowNo++;
            }

            if (IsTripRequired)
            {
                LytDataEntryTable.AddView(LayoutLogic.CreateKeyTableRow(_Activity, SharedLogic.ApplyTripFlavour(Resource.String.Trip)));
                RowNo++;
                LytDataEntryTable.AddView(CreateTripActionItemRow());
                RowNo++;
            }

            foreach (ExtraDataItem ThisExtraDataItem in ExtraDataItems)
            {
                var Item = LayoutLogic.CreateKeyTableRow(_Activity, ThisExtraDataItem.TimeXDef.DataLabel);
                LytDataEntryTable.AddView(Item, RowNo);
                RowNo++;

                // The choice list is loaded from the database for each definition and handed to
                // the row builder.
                JavaList<TimeXDefList> TimeXDefLists = DbLogic.GetTimeXDefLists(ThisExtraDataItem.TimeXDef.TimeXDefId);

                TableRow ExtraDataTableRow = ExtraDataLogic.CreateExtraDataTableRow(_Activity, ThisExtraDataItem, TimeXDefLists);
                LytDataEntryTable.AddView(ExtraDataTableRow, RowNo);
                RowNo++;
            }

            return LytDataEntryTable;
        }

        private TableRow CreateTripActionItemRow()
        {
            var LytInfoRow = new TableRow(_Activity);

            var Trip = new ToggleButton(_Activity)
            {
                LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleHalfView(_Activity)
            };

            // The toggle is labelled for PossibleTripAction and starts unchecked. Building the
            // table again creates a new button and replaces the stored reference.
            SetupTripButton(Trip, PossibleTripAction);

            Trip.Click += MyToggle_Click;
            _TripButton = Trip;

            LytInfoRow.AddView(Trip);

            return LytInfoRow;
        }

        private TableRow CreateActionDateItemRow()
        {
            var LytInfoRow = new TableRow(_Activity);

            _DateButton = new DateButton(_Activity)
            {
                LayoutParameters = LayoutLogic.GetRowLayoutParamsForSingleFullView(_Activity)
            };
            // LoginDateTime is passed for both login and logout records; the manual default is
            // passed twice.
            _DateButton.Initialise(_SupportFragmentManager, _DefaultManualDateTime, TimeRecord.LoginDateTime, _DefaultManualDateTime, DateButton.DateButtonTypeEnum.ShortDateTimeTwoLines, Resource.String.AttemptedValve);
            LytInfoRow.AddView(_DateButton);

            return LytInfoRow;
        }

        public DateTime ManualDateTime
        {
            get
            {
                if (_DateButton == null)
                {
                    return _DefaultManualDateTime;
                }
                else
                {
                    return _DateButton.GetDate();
                }
            }
        }

        public bool IsManualDateTimeValid()
        {
            if (_DateButton == null)
            {
                return true;
            }
            else
            {
                // Valid only when the button reports no error text.
                return string.IsNullOrEmpty(_DateButton.Error);
            }
        }

        private void SetupTripButton(ToggleButton ToggleButton, TripActionEnum MyTripAction)
        {
            // Resets the checked state and SelectedTripAction together so the toggle and the
            // selection stay in step.
            ToggleButton.TextOff = Application.Context.GetText(Resource.String.Ignore);
            ToggleButton.Checked = false;
            SelectedTripAction = TripActionEnum.Ignore;
            ToggleButton.TextOn = MyTripAction == TripActionEnum.Start
                ? Application.Context.GetText(Resource.String.StartTrip)
                : Application.Context.GetText(Resource.String.EndTrip);
        }

        private void MyToggle_Click(object sender, EventArgs e)
        {
            ToggleButton Toggle = (ToggleButton)sender;

            if (Toggle.Checked)
            {
                // The selection is decided by comparing TextOn with the same resource strings that
                // SetupTripButton set; if neither matches, SelectedTripAction keeps its previous
                // value.
                if (Toggle.TextOn == Application.Context.GetText(Resource.String.StartTrip))
                {
                    SelectedTripAction = TripActionEnum.Start;
                }
                else if (Toggle.TextOn == Application.Context.GetText(Resource.String.EndTrip))
                {
                    SelectedTripAction = TripActionEnum.End;
                }
            }
            else
            {
                SelectedTripAction = TripActionEnum.Ignore;
            }

            // Runs after SelectedTripAction is updated, so the handler sees the new selection.
            if (_OnToggleButtonClick != null)
            {
                _OnToggleButtonClick(this, Toggle);
            }
        }
    }
}
