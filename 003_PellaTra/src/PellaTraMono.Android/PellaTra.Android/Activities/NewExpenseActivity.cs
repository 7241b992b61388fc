/*
 * Collects a new expense (type, amount, date, optional site and notes) and stores it locally,
 * either as is through Save or marked submitted and synced through Submit. OnCreate fills the type
 * spinner and site autocomplete from the database, sets default site and date values, and checks
 * the amount as it is typed. It closes at once when there are no expense types. Both buttons go
 * through SaveExpense, which validates every input, writes the expense and returns whether the
 * activity may finish.
 */
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using PellaTra.Controls;
using PellaTra.Db;
using PellaTra.Logic;
using System;
using System.Linq;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class NewExpenseActivity : BaseActivity
    {
        protected override void OnCreate(Bundle SavedInstanceState)
        {
            try
            {
                base.OnCreate(SavedInstanceState);
                // Create your application here
                SetContentView(Resource.Layout.frmexpense);

                // Define objects
                var btnSave = FindViewById<Button>(Resource.Id.buttonSave);
                var btnSubmit = FindViewById<Button>(Resource.Id.buttonSubmit);
                var btnCancel = FindViewById<Button>(Resource.Id.buttonCancel);
                var spnExpenseType = FindViewById<Spinner>(Resource.Id.spinnerExpenseType);
                var btnDate = FindViewById<DateButton>(Resource.Id.dateButtonExpenseDate);
                var editTxtAmount = FindViewById<EditText>(Resource.Id.editTextAmount);
                var autotxtSite = FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextSite);
                var txtSiteText = FindViewById<TextView>(Resource.Id.textViewSite);
                txtSiteText.Text = SharedLogic.ApplySiteFlavour(Resource.String.general_site);

                // Size of the dropdown based on screen size
                autotxtSite.DropDownWidth = CommonLogic.GetDisplayWidth(this);

                // Assign events
                btnSave.Click += BtnSave_Click;
                btnSubmit.Click += BtnSubmit_Click;
                btnCancel.Click += BtnCancel_Click;

                // Populate the Spinners
                var expenseTypes = DbLogic.GetExpenseTypes().Select(p => p.Description).ToArray();

                // With no expense types there is nothing to pick, so a toast is shown and the
                // activity closes before the rest of setup. The button handlers above are already
                // attached by then.
                if (expenseTypes.Length == 0)
                {
                    Toast.MakeText(this, Resource.String.newexpenses_toast_noexpensetypes, ToastLength.Short).Show();
                    Finish();
                    return;
                }

                var arrayAdapterTypes = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerItem, expenseTypes);
                arrayAdapterTypes.SetDropDownViewResource(Resource.Layout.spinner_row);
                spnExpenseType.Adapter = arrayAdapterTypes;

                // Site names feed the autocomplete only as suggestions. Free text is still
                // accepted and is checked by name in SaveExpense.
                var sites = DbLogic.GetSites().Select(p => p.SiteName).ToArray();
                var arrayAdapterSites = new ArrayAdapter(this, Resource.Layout.spinner_row_singleline, sites);
                autotxtSite.Adapter = arrayAdapterSites;
                // When user uses windows then try to default it to the windows site name
                if (AlleriaApplication.LoginData.IsLoggedIn)
                {
                    // Pre-fills the site named by LoginData.SiteUniqueId. An id that matches no
                    // stored site leaves the field blank.
                    var site = DbLogic.GetSite(AlleriaApplication.LoginData.SiteUniqueId);
                    if (site != null)
                    {
                        autotxtSite.Text = site.SiteName;
                    }
                }

                //EASA-525
                var nowFixed = CommonLogic.Fixed(System.DateTime.Now);
                // The date starts at the fixed current time. The allowed range runs from one year
                // earlier up to that same moment.
                btnDate.Initialise(this.SupportFragmentManager, nowFixed, nowFixed.AddYears(-1), nowFixed, DateButton.DateButtonTypeEnum.DateOnly, Resource.String.general_datenotset);
                // Live check only, and it never blocks saving because SaveExpense repeats it.
                // Empty text is skipped. Text that does not parse, such as "abc", leaves amount at
                // 0, so it shows the same zero-value error as "0" or "-3".
                editTxtAmount.TextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
                {
                    if (args.Text != null && args.Text.ToString() != string.Empty)
                    {
                        decimal amount;
                        decimal.TryParse(args.Text.ToString(), out amount);
                        if (amount <= 0)
                        {
                            editTxtAmount.Error = this.GetText(Resource.String.newexpenses_error_value_zero);
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "NewExpenseActivity.OnCreate", ex);
                throw;
            }
        }

        private void BtnSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The activity closes only when SaveExpense succeeds. Otherwise it stays open and
                // shows the field errors.
                if (SaveExpense(false))
                {
                    Finish();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "NewExpenseActivity.BtnSave_Click", ex);
                throw;
            }
        }

        private void BtnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // Same as Save except that submit is set, which marks the expense submitted and
                // requests an expense sync.
                if (SaveExpense(true))
                {
                    Finish();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "NewExpenseActivity.BtnSubmit_Click", ex);
                throw;
            }
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Runs every check before returning, so all field errors appear together. The expense is
        /// built and saved only when every check passes. Returns false on any validation failure
        /// and true after saving.
        /// </summary>
        private bool SaveExpense(bool submit)
        {
            bool returnValue = true;
            var editTextDescription = FindViewById<EditText>(Resource.Id.editTextDescription);
            var editTextAmount = FindViewById<EditText>(Resource.Id.editTextAmount);
            var dateButtonDate = FindViewById<DateButton>(Resource.Id.dateButtonExpenseDate);
            var spinnerExpenseType = FindViewById<Spinner>(Resource.Id.spinnerExpenseType);
            var autoCompleteTextSite = FindViewById<AutoCompleteTextView>(Resource.Id.autoCompleteTextSite);
            decimal amount;
            // Unparseable text leaves amount at 0, so it fails the same test as a zero or negative
            // value.
            decimal.TryParse(editTextAmount.Text, out amount);

            if (amount <= 0)
            {
                editTextAmount.Error = GetText(Resource.String.newexpenses_error_value_zero);
                returnValue = false;
            }
            // The site is optional. Blank text keeps siteId null, while a name that matches no
            // stored site is an error.
            long? siteId = null;

            if (!string.IsNullOrWhiteSpace(autoCompleteTextSite.Text))
            {
                var site = DbLogic.GetSiteByName(autoCompleteTextSite.Text);
                if (site == null)
                {
                    autoCompleteTextSite.Error = SharedLogic.ApplySiteFlavour(Resource.String.newexpenses_error_invalidsite);
                    returnValue = false;
                }
                else
                {
                    siteId = site.SiteId;
                }
            }

            // Values are not correct
            if (!string.IsNullOrEmpty(dateButtonDate.Error))
            {
                returnValue = false;
            }
            if (returnValue == false)
            {
                return false;
            }

            var expense = new Expense();
            expense.SiteId = siteId;
            expense.Value = amount;
            // Notes are trimmed. The amount and date come from controls that have already passed
            // the checks above.
            expense.Notes = editTextDescription.Text.Trim();
            expense.Date = dateButtonDate.GetDate();
            expense.EmployeeId = AlleriaApplication.Employee.EmployeeId;

            // Get expense type id
            var expenseType = DbLogic.GetExpenseTypeByText(spinnerExpenseType.SelectedItem.ToString());
            expense.ExpenseTypeId = expenseType.ExpenseTypeId;
            // Only a submit sets Submitted status with a UTC timestamp. A plain save leaves Status
            // and StatusDate as a new Expense has them.
            if (submit)
            {
                expense.Status = (int)ExpenseStatus.Submitted;
                expense.StatusDate = DateTime.UtcNow;
            }
            DbLogic.SaveExpense(expense);
            // The sync is requested after the local save, so the submitted expense is already
            // stored when the sync is asked for.
            if (submit)
            {
                RequestSync(Tasks.DataSyncFlags.Expenses);
            }
            return true;
        }
    }
}
