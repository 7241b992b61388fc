/*
 * Lists the current employee's expenses grouped under status headers, and lets a logged expense be
 * opened, edited, saved, submitted, or deleted after a confirmation. A ViewFlipper switches
 * between the summary list (child 0) and the detail form (child 1). SelectedExpenseId is set by a
 * list click or long press and read back by DrawDetail, SaveExpense and Delete_Click, each of
 * which reloads that expense from the database. After a save or submit the fragment flips back to
 * the list and either asks the host to sync or redraws the list itself. A finished data sync
 * reported to TaskCompleted redraws both views, and the handlers log any exception before
 * rethrowing it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using Java.Lang;
using System;
using System.Linq;
using CommonLogic = PellaTra.Logic.CommonLogic;
using Exception = System.Exception;
using String = System.String;

namespace PellaTra.Fragments
{
	public class MainExpenseFragment:FragmentBase, IFragmentCallback, ITaskCallback
	{
		/// <summary>
		/// Set in OnAttach by casting the hosting context, so the host must implement
		/// IParentCallback or the cast throws; it is used for the options-menu and sync requests.
		/// </summary>
		private IParentCallback ParentCallback;
		/// <summary>
		/// Stays zero until a row is clicked; header rows carry id 0 and are never selected, and
		/// DrawDetail and SaveExpense do nothing when no expense is found for this id.
		/// </summary>
		private int SelectedExpenseId;
		/// <summary>
		/// Built on the first long press and reused after that; its Yes handler reads
		/// SelectedExpenseId when clicked, so it deletes whichever expense was long-pressed last.
		/// </summary>
		private Dialog DeleteDialog;
		/// <summary>
		/// Kept so DrawDetail can detach the previous handler before attaching a new one; otherwise
		/// every redraw would stack another validator on the amount field.
		/// </summary>
		private EventHandler<Android.Text.TextChangedEventArgs> AmountTextChanged;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,	Bundle savedInstanceState)
		{
			try
			{
				var View = inflater.Inflate(Resource.Layout.MainExpense, container, false);

				var lstSummary = View.FindViewById<ListView>(Resource.Id.lstSummary);
				var btnSave = View.FindViewById<Button>(Resource.Id.btnSave);
				var btnSubmit = View.FindViewById<Button>(Resource.Id.btnSubmit);

				var txtSite = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtSite);
			    txtSite.DropDownWidth = CommonLogic.GetDisplayWidth(Activity);

				lstSummary.ItemClick += LstSummary_ItemClick;
				lstSummary.ItemLongClick += LstSummary_LongClick;
				btnSave.Click += BtnSave_Click;
				btnSubmit.Click += BtnSubmit_Click;

				var spnExpenseItems = View.FindViewById<Spinner>(Resource.Id.spnExpenseItems);
			    // The spinner holds type descriptions, so descriptions act as the key: DrawDetail
			    // selects by description and SaveExpense maps the selected text back to a type.
			    var source = DbLogic.GetExpenseTypes().Select(p => p.Description).ToArray();
			    var adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, source);
			    adapter.SetDropDownViewResource(Resource.Layout.SpinnerItemLayout);
			    spnExpenseItems.Adapter = adapter;

                //Get the list of sites from the db
                var siteSource = DbLogic.GetSites().Select(p => p.SiteName).ToArray();
                // Suggestions only; SaveExpense accepts typed text only if it matches a stored
                // site name.
                ArrayAdapter siteAdapter = new ArrayAdapter(Activity, Resource.Layout.SiteItemsLayout, siteSource);
                txtSite.Adapter = siteAdapter;

				var LOGOImage = View.FindViewById<ImageButton>(Resource.Id.imgLogo);

				LOGOImage.Click += (s, e) => { ParentCallback.RequestShowOptionsMenu(); };

				return View;
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.OnCreateView", ex);
				throw;
			}
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			ParentCallback = (IParentCallback)context;
		}

		public override void OnResume()
		{
			try
			{
				base.OnResume();

				// The list is drawn before the detail form.
				DrawSummaryList();
				DrawDetail();

			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.OnResume", ex);
				throw;
			}
		}

		private void DrawSummaryList()
		{
			if (View == null || AlleriaApplication.Employee == null) { return; }

			var lstSummary = View.FindViewById<ListView>(Resource.Id.lstSummary);
			if (lstSummary == null) { return; }
			
			var ExpenseList = DbLogic.GetExpenses(AlleriaApplication.Employee.EmployeeId);
			var TypeList = DbLogic.GetExpenseTypes();

			//Delete any without a valid type
			int PrevStatus = -1;
			var Expenses = new Android.Runtime.JavaList<Expense>();
			foreach (var thisExpense in ExpenseList)
			{
				// An expense whose type id matches none of the loaded types is deleted from the
				// database here, while drawing, and left out of the list.
				if (TypeList.FirstOrDefault(p => p.ExpenseTypeId == thisExpense.ExpenseTypeId) == null)
				{
					DbLogic.DeleteExpense(thisExpense);
				}
				else
				{
					// A header is inserted whenever the status differs from the previous row, so
					// headers follow consecutive runs: statuses Logged, Logged, Submitted give
					// header, item, item, header, item, and a status that reappears later gets a
					// second header.
					if (PrevStatus != thisExpense.Status)
					{
						PrevStatus = thisExpense.Status;

						string HeaderText = string.Empty;
						// A status outside these four leaves HeaderText empty, but the header row
						// is still added.
						switch (PrevStatus)
						{
							case (int)ExpenseStatus.Logged:
								HeaderText = GetText(Resource.String.txtLoggedExpenses);
								break;
							case (int)ExpenseStatus.Submitted:
								HeaderText = GetText(Resource.String.txtSubmittedExpenses);
								break;
							case (int)ExpenseStatus.Processed:
								HeaderText = GetText(Resource.String.txtProcessedExpenses);
								break;
							case (int)ExpenseStatus.Billed:
								HeaderText = GetText(Resource.String.txtBilledExpenses);
								break;
						}

						// A placeholder row: ExpenseId 0 marks it as a header and Notes carries
						// the label, which both click handlers use to ignore it.
						var Header = new Expense()
						{
							ExpenseId = 0,
							Notes = HeaderText
						};
						Expenses.Add(Header);
					}
					Expenses.Add(thisExpense);
				}
			}
			
			var adapter = new ListAdapters.ExpenseSummaryAdapter(Activity, Expenses);
			lstSummary.Adapter = adapter;

			GC.Collect(0);
		}

		private void LstSummary_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			try
			{
				var lstSummary = (ListView)sender;
				if (lstSummary == null) { return; }

				// Converts the Java object held by the adapter back into an Expense.
				var clickedExpense = CommonLogic.ToNetObject<Expense>(lstSummary.Adapter.GetItem(e.Position));

				if (clickedExpense == null) { return; }
				if (clickedExpense.ExpenseId == 0) { return; }

				SelectedExpenseId = clickedExpense.ExpenseId;

				DrawDetail();
				// Fills the form before flipping to the detail child, so it never shows stale
				// values.
				View.FindViewById<ViewFlipper>(Resource.Id.flip).ShowNext();
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.LstSummary_ItemClick", ex);
				throw;
			}
		}

		private void LstSummary_LongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			try
			{
				var clickedExpense = CommonLogic.ToNetObject<Expense>(((ListView)sender).Adapter.GetItem(e.Position));
				if (clickedExpense.ExpenseId == 0) { return; }

				// Only logged expenses can be deleted; long presses on other statuses are ignored.
				if (clickedExpense.Status != (int)ExpenseStatus.Logged) { return; }

				SelectedExpenseId = clickedExpense.ExpenseId;

				if (DeleteDialog == null)
				{
					var builder = new AlertDialog.Builder(Activity);
					builder.SetMessage(Resource.String.txtDeleteExpenseConfirmation);
					builder.SetPositiveButton(Resource.String.txtYes, Delete_Click);
					builder.SetNegativeButton(Resource.String.txtNo, (a, b) => { }); ;
					DeleteDialog = builder.Create();
				}

				DeleteDialog.Show();
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.LstSummary_LongClick", ex);
				throw;
			}
		}

		private void Delete_Click(object sender, DialogClickEventArgs e)
		{
			// Reloads the expense by id, deletes it, then rebuilds the list without it.
			DbLogic.DeleteExpense(DbLogic.GetExpense(SelectedExpenseId));
			DrawSummaryList();
		}

		private void DrawDetail()
		{
			if (View == null || AlleriaApplication.Employee == null) { return; }

			var Model = DbLogic.GetExpense(SelectedExpenseId);
			if (Model == null) { return; }

		    var ExpenseType = DbLogic.GetExpenseType(Model.ExpenseTypeId);
		    if (ExpenseType == null) { return; }
			
			var editTxtDetail = View.FindViewById<EditText>(Resource.Id.editTxtDetail);
			var editTxtAmount = View.FindViewById<EditText>(Resource.Id.editTxtAmount);
			var dateDate = View.FindViewById<Controls.DateButton>(Resource.Id.dateDate);
			var lnrStatusButtons = View.FindViewById<LinearLayout>(Resource.Id.lnrStatusButtons);
			var btnSave = View.FindViewById<Button>(Resource.Id.btnSave);
			var btnSubmit = View.FindViewById<Button>(Resource.Id.btnSubmit);
			var spnExpenseItems = View.FindViewById<Spinner>(Resource.Id.spnExpenseItems);
			var txtSite = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtSite);

			var txtSiteDescription = View.FindViewById<TextView>(Resource.Id.txtSiteDescription);
			txtSiteDescription.Text = SharedLogic.ApplySiteFlavour(Resource.String.SelectExpenseSite);

			editTxtDetail.Text = Model.Notes;
			// Two decimal places, so a stored 12.5 shows as "12.50".
			editTxtAmount.Text = Model.Value.ToString("0.00");
			dateDate.Initialise(Activity.SupportFragmentManager, Model.Date, CommonLogic.Fixed(DateTime.Now), CommonLogic.Fixed(DateTime.Now), Controls.DateButton.DateButtonTypeEnum.DateOnly, Resource.String.txtExpenseDate);

			//Site
			if (Model.SiteId.HasValue)
			{
				var Site = DbLogic.GetSite(Model.SiteId.Value);
				if (Site != null)
				{
					txtSite.Text = Site.SiteName;
				}
			}
			else
			{
				// Clears the field so the site of the previously shown expense does not carry
				// over.
				txtSite.Text = "";
			}

			editTxtAmount.TextChanged -= AmountTextChanged;
			// Flags any non-empty text that fails to parse or is zero or less, because TryParse
			// leaves amount at 0 on failure: "abc", "0" and "-3" all show the error, while empty
			// text shows none.
			AmountTextChanged = (sender, args) =>
			{
				if (args.Text != null && args.Text.ToString() != String.Empty)
				{
					decimal amount;
					decimal.TryParse(args.Text.ToString(), out amount);

					if (amount <= 0)
					{
						editTxtAmount.Error = GetText(Resource.String.txtEnterExpenseAmount);
					}
				}
			};
			editTxtAmount.TextChanged += AmountTextChanged;
		    var itemIndex = ((ArrayAdapter) spnExpenseItems.Adapter).GetPosition(ExpenseType.Description);
		    spnExpenseItems.SetSelection(itemIndex);
		    
			// Only logged expenses are editable; every other status shows the form read-only with
			// the buttons hidden.
			if (Model.Status == (int)ExpenseStatus.Logged)
			{
				lnrStatusButtons.Visibility = ViewStates.Visible;
				btnSave.Visibility = ViewStates.Visible;
				btnSubmit.Visibility = ViewStates.Visible;

				editTxtAmount.Enabled = true;
				editTxtDetail.Enabled = true;
				dateDate.Enabled = true;
				spnExpenseItems.Enabled = true;
				txtSite.Enabled = true;
			}
			else
			{
				// Gone drops the button row from the layout; the buttons themselves are only made
				// invisible.
				lnrStatusButtons.Visibility = ViewStates.Gone;
				btnSave.Visibility = ViewStates.Invisible;
				btnSubmit.Visibility = ViewStates.Invisible;

				editTxtAmount.Enabled = false;
				editTxtDetail.Enabled = false;
				dateDate.Enabled = false;
				spnExpenseItems.Enabled = false;
				txtSite.Enabled = false;
			}
		}

		private void BtnSave_Click(object sender, EventArgs e)
		{
			try
			{
				// A false result keeps the detail form open with the error markers set by
				// SaveExpense.
				if (SaveExpense(false))
				{
					GoBackAndRefresh();
				}
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.BtnSave_Click", ex);
				throw;
			}
		}

		private void BtnSubmit_Click(object sender, EventArgs e)
		{
			try
			{
				// The same save, but the expense is also moved to Submitted.
				if (SaveExpense(true))
				{
					GoBackAndRefresh();
				}
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.BtnSubmit_Click", ex);
				throw;
			}
		}


		public override bool OnShortBackPress()
		{
			try
			{
				// Child 1 is the detail form: back returns to the list and yields false; on the
				// list it yields true.
				if (View.FindViewById<ViewFlipper>(Resource.Id.flip).DisplayedChild == 1)
				{
					GoBackAndRefresh();
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.OnShortBackPress", ex);
				throw;
			}
		}

		public override bool OnLongBackPress(bool IsFirstFragment)
		{
			try
			{
				// Unlike the short press, this always yields true, flipping back to the list first
				// if the detail form is showing.
				if (View.FindViewById<ViewFlipper>(Resource.Id.flip).DisplayedChild == 1)
				{
					GoBackAndRefresh();
				}
				return true;
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.OnLongBackPress", ex);
				throw;
			}
		}

		private bool SaveExpense(bool Submit)
		{
			// The stored record is reloaded so fields the form does not edit keep their database
			// values.
			var Model = DbLogic.GetExpense(SelectedExpenseId);
			if (Model == null)
			{
				return false;
			}

			var OK = true;
			var editTxtDetail = View.FindViewById<EditText>(Resource.Id.editTxtDetail);
		    var editTxtAmount = View.FindViewById<EditText>(Resource.Id.editTxtAmount);
		    var dateDate = View.FindViewById<Controls.DateButton>(Resource.Id.dateDate);
            var spnExpenseItems = View.FindViewById<Spinner>(Resource.Id.spnExpenseItems);
            var txtSite = View.FindViewById<AutoCompleteTextView>(Resource.Id.txtSite);
            
            decimal amount;
			// A failed parse leaves amount at 0, so non-numeric text fails the check below just
			// like "0" or "-5".
			decimal.TryParse(editTxtAmount.Text, out amount);
			if (amount <= 0)
			{
				editTxtAmount.Error = GetText(Resource.String.txtAmountError);
				OK = false;
			}
			
            long? siteId = null;
            // A blank site is allowed and stores a null SiteId.
            if (!String.IsNullOrWhiteSpace(txtSite.Text))
		    {
		        //check the site exists
		        var site = DbLogic.GetSiteByName(txtSite.Text);
		        if (site == null)
		        {
		            txtSite.Error = SharedLogic.ApplySiteFlavour(Resource.String.txtSelectValidSite);
		            OK = false;
                }
		        else
		        {
		            siteId = site.SiteId;
		        }
		    }
		    
			//Date is set by datebutton, so just check it's valid
			if (!String.IsNullOrEmpty(dateDate.Error))
			{
				// DateButton reports its own validation through Error, and any text there blocks
				// the save.
				OK = false;
			}

			// Every check runs before this return, so all invalid fields get their errors marked
			// in a single pass.
			if (!OK)
			{
				return false;
			}

		    Model.SiteId = siteId;
		    Model.Value = amount;
			Model.Notes = editTxtDetail.Text.Trim();
			Model.Date = dateDate.GetDate();
		    // The type is found again by the spinner's text, relying on descriptions matching
		    // stored types.
		    var itemType = DbLogic.GetExpenseTypeByText(spnExpenseItems.SelectedItem.ToString());
		    Model.ExpenseTypeId = itemType.ExpenseTypeId;

            // With Submit false the status is left unchanged; submitting stamps StatusDate in UTC.
            if (Submit)
			{
				Model.Status = (int)ExpenseStatus.Submitted;
				Model.StatusDate = DateTime.UtcNow;
			}

			DbLogic.SaveExpense(Model);

			return true;
		}

		private void GoBackAndRefresh()
		{
			// The list is shown again before any sync starts.
			View.FindViewById<ViewFlipper>(Resource.Id.flip).ShowPrevious();

			// When unsynced expenses exist the list is not redrawn here; that is left to
			// TaskCompleted, which redraws on a DataSync result.
			if (DbLogic.GetUnSyncedExpenses().Count > 0)
			{
				ParentCallback.RequestSync(DataSyncFlags.Expenses);
			}
			else
			{
				DrawSummaryList();
			}
		}

		public void TaskStarted(TaskEnum taskEnum)
		{
		}

		public void TaskCompleted(TaskEnum taskEnum, string result)
		{
			try
			{
				// Results from every other task are ignored.
				if (taskEnum != TaskEnum.DataSync) { return; }
				DrawSummaryList();
				DrawDetail();
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.TaskCompleted", ex);
				throw;
			}
		}

		public void OnFocus()
		{
		}

		public void OnBlur()
		{
		}
			
		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			try
			{
				// Four items in order 1 to 4; the service-request item stays visible but is
				// disabled when no helpdesk number is set.
				var addMenuItem = menu.Add(0, (int)MenuItemEnum.SyncNow, 1, Resource.String.txtMenuRefresh);
				addMenuItem.SetIcon(Android.Resource.Drawable.IcMenuRefresh);

				var helpOption = menu.Add(0, (int)MenuFlags.HelpOption, 2, Resource.String.txtMenuHelp);
				helpOption.SetIcon(Android.Resource.Drawable.IcMenuHelp);

				var call = menu.Add(0, (int)MenuFlags.RequestService, 3, Resource.String.txtMenuRequestService);
				call.SetIcon(Android.Resource.Drawable.IcMenuCall);

				if (String.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
				{
					call.SetEnabled(false);
				}

				var clockOff = menu.Add(0, (int)MenuFlags.ClockOffOption, 4, Resource.String.txtMenuClockOff);
				clockOff.SetIcon(Android.Resource.Drawable.IcMenuAgenda);
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "MainExpenseFragment.OnCreateOptionsMenu", ex);
				throw;
			}

			// Reached only when adding the items succeeded, since the catch rethrows.
			base.OnCreateOptionsMenu(menu, inflater);
		}
	}
}
