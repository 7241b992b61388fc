/*
 * Runs one audit's item list: OnCreate loads the audit named by the "AuditId" extra and wires the
 * buttons, list and search box, and OnResume rebuilds a GroupListAdapter from the database each
 * time the screen returns, so answers saved in AuditItemActivity show up. Tapping an item opens
 * AuditItemActivity for that item, first creating the audit response through DbLogic. The context
 * menu, search box and expand-all checkbox all act through the shared GroupListAdapter field. The
 * Finish button is enabled only while the adapter reports every item finished. Back and the back
 * key delete a response that has no response items.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using AndroidX.ViewPager.Widget;
using System;
using Android.Graphics;
using Android.Runtime;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,WindowSoftInputMode = SoftInput.AdjustPan)]
    public class AuditActivity : BaseActivity, global::AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener, global::Android.Widget.SearchView.IOnQueryTextListener, global::Android.Widget.SearchView.IOnCloseListener
    {
        /// <summary>
        /// Loaded once in OnCreate and used by every database call here.
        /// </summary>
        private Audit Audit;
        /// <summary>
        /// Replaced on every OnResume. It stays null until then, or while the audit has no items,
        /// and HasFinished treats null as not finished.
        /// </summary>
        private GroupListAdapter GroupListAdapter;
        /// <summary>
        /// Saved just before a child item is opened and restored after the list is rebuilt in
        /// OnResume, so the list's scroll and expanded state come back.
        /// </summary>
        private IParcelable GroupListState;
        #region Lifecycle methods
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.AuditActivity);
                
                
                // Uses -1 when the intent has no "AuditId" extra.
                Audit = DbLogic.GetAudit(Intent.GetIntExtra("AuditId", -1));
                
                var txtInstructionClick = FindViewById<TextView>(Resource.Id.txtInstructionClick);
                var txtShowPhotoClick = FindViewById<TextView>(Resource.Id.txtShowPhotoClick);
                var txtName = FindViewById<TextView>(Resource.Id.txtName);
                var btnFinish = FindViewById<Button>(Resource.Id.btnFinish);
                var btnBack = FindViewById<Button>(Resource.Id.btnBack);
                var _GroupListView = FindViewById<ExpandableListView>(Resource.Id.lstResponses);
                var srhSearch = FindViewById<SearchView>(Resource.Id.srhSearch);

                // Long-pressing the list opens the menu built in OnCreateContextMenu and handled
                // in OnContextItemSelected.
                RegisterForContextMenu(_GroupListView);

                // The adapter does not exist yet, so this disables Finish until OnResume builds
                // it.
                SetFinishButton();

                _GroupListView.ItemClick += LstAudits_ItemClick;
                _GroupListView.ChildClick += _GroupListView_ChildClick;

                txtInstructionClick.PaintFlags = PaintFlags.UnderlineText;
                txtShowPhotoClick.PaintFlags = PaintFlags.UnderlineText;
                txtName.Text = Audit.Name;

                btnFinish.Visibility = ViewStates.Visible;
                btnFinish.Click += BtnFinish_Click;

                btnBack.Visibility = ViewStates.Visible;
                btnBack.Click += BtnBack_Click;

                // Ticking the box expands every group. Clearing it collapses them, except that
                // group 0 stays open when ungrouped items exist.
                FindViewById<CheckBox>(Resource.Id.chkExpandAll).CheckedChange += (s, e) => { if (e.IsChecked) ExpandAll(); else CollapseAll(); };


                SearchManager searchManager = (SearchManager)GetSystemService(SearchService);
                srhSearch.SetSearchableInfo(searchManager.GetSearchableInfo(ComponentName));
                srhSearch.SetOnQueryTextListener(this);
                srhSearch.SetOnCloseListener(this);
                // Restyling the search box is cosmetic, so a failure there is logged and not
                // thrown, and the screen still opens.
                try
                {
                    SetupSearchView(srhSearch);
                }
                catch (Exception ex)
                {
                    SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity.SetupSearchView", ex);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity.OnCreate", ex);
                throw;
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // With no signed-in employee nothing is loaded, and the views keep their previous
                // state.
                if (AlleriaApplication.Employee == null)
                    return;

                var _GroupListView = FindViewById<ExpandableListView>(Resource.Id.lstResponses);
                var txtInstructionClick = FindViewById<TextView>(Resource.Id.txtInstructionClick);
                var txtShowPhotoClick = FindViewById<TextView>(Resource.Id.txtShowPhotoClick);
                var chkExpandAll = FindViewById<CheckBox>(Resource.Id.chkExpandAll);
                var srhSearch = FindViewById<SearchView>(Resource.Id.srhSearch);
                var txtNoItems = FindViewById<TextView>(Resource.Id.txtNoItems);

                // A fresh query each time, so answers saved or cleared while the screen was away
                // are reflected.
                var auditItems = this.GetAuditItems();
                if (auditItems.Count > 0)
                {
                    txtNoItems.Visibility = ViewStates.Gone;

                    txtInstructionClick.Visibility = ViewStates.Visible;
                    txtShowPhotoClick.Visibility = ViewStates.Visible;
                    chkExpandAll.Visibility = ViewStates.Visible;
                    srhSearch.Visibility = ViewStates.Visible;

                    GroupListAdapter = new GroupListAdapter(this, auditItems);
                    _GroupListView.SetAdapter(GroupListAdapter);

                    chkExpandAll.Text = GetText(Resource.String.expand_all);

                    // A query still in the box is applied again to the new adapter, and the
                    // matches are shown expanded.
                    if (!string.IsNullOrWhiteSpace(srhSearch?.Query))
                    {
                        GroupListAdapter.FilterData(srhSearch.Query);
                        ExpandAll();
                    }
                    else if (auditItems.Any(x => string.IsNullOrWhiteSpace(x.GroupName)))
                    {
                        // Group 0 is opened when any item has a blank group name, the same group
                        // CollapseAll keeps open for ungrouped items.
                        _GroupListView.ExpandGroup(0, true);
                    }
                    // Restored after the adapter and the expansion are set, so the saved state
                    // overrides them.
                    if (GroupListState != null)
                    {
                        _GroupListView.OnRestoreInstanceState(GroupListState);
                    }

                }
                else
                {
                    txtNoItems.Visibility = ViewStates.Visible;
                    txtNoItems.Text = GetText(Resource.String.NoApplicableQuestion);

                    txtInstructionClick.Visibility = ViewStates.Gone;
                    txtShowPhotoClick.Visibility = ViewStates.Gone;
                    chkExpandAll.Visibility = ViewStates.Gone;
                    srhSearch.Visibility = ViewStates.Gone;
                }
                // Runs after the adapter is replaced, so the button reflects the reloaded
                // completion state.
                SetFinishButton();

            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity.OnResume", ex);
                throw;
            }
        }

        public override void OnCreateContextMenu(IContextMenu menu, View view, IContextMenuContextMenuInfo menuInfo)
        {
            if (view is null)
            {
            }
            else
            {
                // Only the response list gets the menu that holds the Clear action.
                if (view.Id == Resource.Id.lstResponses)
                {
                    var inflater = new MenuInflater(Application.Context);
                    inflater.Inflate(Resource.Menu.ContextMenu, menu);
                }
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            try
            {
                var menuInfo = (ExpandableListView.ExpandableListContextMenuInfo)item.MenuInfo;

                var _GroupListView = FindViewById<ExpandableListView>(Resource.Id.lstResponses);

                // A long-press on a group header gives a child position of -1. That is how the
                // branches below tell a single item from a whole group.
                var childPos = ExpandableListView.GetPackedPositionChild(menuInfo.PackedPosition);
                var groupPos = ExpandableListView.GetPackedPositionGroup(menuInfo.PackedPosition);

                if (item.ItemId == Resource.Id.cMnuClear)
                {
                    // A single item: its stored answers are deleted and the in-memory row is
                    // marked incomplete, so the list updates without a reload.
                    if (childPos != -1 && groupPos != -1)
                    {
                        var selectedItem = GroupListAdapter.GetChild(groupPos, childPos);
                        if (selectedItem != null)
                        {
                            var auditItem = selectedItem.ToNetObject<AuditItemDetailAdapter.AuditItemDetail>();
                            ClearAuditItem(auditItem.AuditItemId);
                            auditItem.Completed = false;
                        }
                    }
                    else if (groupPos != -1 && childPos == -1)
                    {
                        // A group header: every item in that group is cleared the same way.
                        GroupListAdapter.GetGroupList(groupPos)?.ForEach(auditItem =>
                        {
                            ClearAuditItem(auditItem.AuditItemId);
                            auditItem.Completed = false;
                        });
                    }
                    ((BaseAdapter)_GroupListView.Adapter).NotifyDataSetChanged();
                    // Clearing can undo completion, so the Finish button is evaluated again.
                    SetFinishButton();
                }
                return base.OnContextItemSelected(item);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity.OnContextItemSelected", ex);
                // Errors are logged and swallowed here, so a failed clear does not close the
                // screen.
                return base.OnContextItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                base.OnBackPressed();
                // Runs after base.OnBackPressed has started closing the activity, so the database
                // cleanup still happens on the way out.
                this.RemoveUnusedResponse();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity.OnBackPressed", ex);
                throw;
            }
        }

        #endregion

        #region Private methods

        private JavaList<AuditItemDetailAdapter.AuditItemDetail> GetAuditItems()
        {
            return DbLogic.GetAuditItemDetails(Audit.AuditId);
        }

        /// <summary>
        /// False while no adapter exists, which keeps Finish disabled before the list is built or
        /// when the audit has no applicable items.
        /// </summary>
        private bool HasFinished()
        {
            if (GroupListAdapter == null)
                return false;

            return GroupListAdapter.HasFinished();
        }

        private void SetFinishButton()
        {
            var btnFinish = FindViewById<Button>(Resource.Id.btnFinish);
            if (btnFinish != null)
                btnFinish.Enabled = this.HasFinished();
        }

        /// <summary>
        /// Deletes the audit's response only when it has no response items, so leaving without
        /// answering keeps no empty response. A response that has at least one item is left alone.
        /// </summary>
        private void RemoveUnusedResponse()
        {
            if (Audit != null)
            {
                var auditResponse = DbLogic.GetAuditResponse(Audit.AuditId);

                if (auditResponse != null)
                {
                    var responseItems = DbLogic.GetAuditResponseItems(auditResponse.AuditResponseUniqueId);
                    if (responseItems is null || responseItems.Count == 0)
                    {
                        DbLogic.DeleteAuditResponse(auditResponse);
                    }
                }

            }
        }

        /// <summary>
        /// Deletes the stored answer for one audit item. An id that is not found does nothing.
        /// </summary>
        private void ClearAuditItem(int auditItemId)
        {
            var auditItem = DbLogic.GetAuditItem(auditItemId);
            if (auditItem != null)
            {
                DbLogic.DeleteAuditResponseItemByAuditItem(auditItem);
            }
        }

        private void CollapseAll()
        {
            var _GroupListView = FindViewById<ExpandableListView>(Resource.Id.lstResponses);
            if (_GroupListView != null && GroupListAdapter != null)
            {
                // When ungrouped items exist, group 0 stays expanded and selected and only groups
                // 1 and up are collapsed. Otherwise every group collapses.
                if (GroupListAdapter.UngroupedItemsExist())
                {
                    _GroupListView.ExpandGroup(0, true);
                    _GroupListView.SetSelectedGroup(0);

                    for (var i = 1; i < GroupListAdapter.GroupCount; i++)
                    {
                        _GroupListView.CollapseGroup(i);
                    }
                }
                else
                {
                    for (var i = 0; i < GroupListAdapter.GroupCount; i++)
                    {
                        _GroupListView.CollapseGroup(i);
                    }
                }
            }
        }

        private void ExpandAll()
        {
            var _GroupListView = FindViewById<ExpandableListView>(Resource.Id.lstResponses);
            if (_GroupListView != null && GroupListAdapter != null)
            {
                var numberOfGroups = GroupListAdapter.GroupCount;
                // Each group index from 0 to GroupCount - 1 is expanded. An empty adapter gives no
                // iterations.
                for (var i = 0; i < (numberOfGroups); ++i)
                {
                    _GroupListView.ExpandGroup(i, true);
                }
            }
        }
        /// <summary>
        /// Walks the search view's child views recursively. It gives the magnifier icon and the
        /// "search_plate" layout custom backgrounds. The type tests compare exact types, so
        /// subclasses of ImageView or LinearLayout are not matched. GetResourceEntryName can throw
        /// for a view without a named id, which is why OnCreate guards this call.
        /// </summary>
        private void SetupSearchView(ViewGroup layout)
        {
            for (int j = 0; j < layout.ChildCount; j++)
            {
                View v = layout.GetChildAt(j);
                if (v.GetType() == typeof(ImageView))
                {
                    ImageView imageView = (ImageView)v;
                    if (Resources.GetResourceEntryName(imageView.Id) == "search_mag_icon")
                    {
                        imageView.SetBackgroundResource(Resource.Drawable.searchicon_audit);
                    }
                }
                else
                  if (v.GetType() == typeof(LinearLayout))
                {
                    LinearLayout linearLayout = (LinearLayout)v;
                    if (Resources.GetResourceEntryName(linearLayout.Id) == "search_plate")
                    {
                        linearLayout.SetBackgroundResource(Resource.Drawable.SearchViewEditTextLayout);
                    }
                    // Recurses into every LinearLayout, not only the search plate, because the
                    // inner views are nested.
                    SetupSearchView(linearLayout);
                }
            }
        }

        #endregion

        #region Events

        private void LstAudits_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var listView = (ListView)sender;
                // The audit response is created before the item screen opens, and
                // AuditItemActivity reads it back from DbLogic.
                var response = DbLogic.CreateAuditResponse(Audit.AuditId);

                // This relies on the adapter's item id being the audit item id.
                var auditItemId = (int)e.Id;
                var auditItemIndex = e.Position;

                var intent = new Intent(this, typeof(AuditItemActivity));

                var auditItem = DbLogic.GetAuditItem(auditItemId);
                var responseItem = listView.Adapter.GetItem(auditItemIndex).ToNetObject<AuditItemDetailAdapter.AuditItemDetail>();

                intent.PutExtra("AuditItemId", auditItemId);
                intent.PutExtra("AuditItemIndex", auditItemIndex);

                // Reopening a signature item that is already completed first asks for
                // confirmation. OK deletes the existing answer and then opens the item. Cancel
                // does nothing.
                if (auditItem.IsSignature && responseItem.Completed) //if is signature ask user 
                {

                    var alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle(Resource.String.surveyTitle);
                    alert.SetMessage(Resource.String.survey_photo_confirm);

                    alert.SetPositiveButton(Resource.String.okay, (senderAlert, args) =>
                    {
                        DbLogic.DeleteAuditResponseItemByAuditItem(auditItem);
                        StartActivityForResult(intent, 0);
                    });

                    alert.SetNegativeButton(Resource.String.cancel, (senderAlert, args) =>
                    {

                        //clicked cancel button
                    });
                    alert.Show();

                }
                else
                {
                    
                    StartActivityForResult(intent, 0);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity.lstAudits_ItemClick", ex);
                throw;
            }
        }

        private void BtnFinish_Click(object sender, EventArgs e)
        {
            // Checked again in case completion changed after the button was enabled. If it is no
            // longer finished, the button is disabled and nothing is saved.
            if (this.HasFinished())
            {
                DbLogic.FinishResponse(Audit.AuditId);
                SetResult(Result.Ok);
                Finish();
                // Passing 0 for both animations closes the screen with no transition.
                this.OverridePendingTransition(0, 0);
            }
            else
            {
                var btnFinish = FindViewById<Button>(Resource.Id.btnFinish);
                if (btnFinish != null)
                    btnFinish.Enabled = false;
            }
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            try
            {
                // Cleanup runs before Finish, the same order OnBackPressed does not keep.
                RemoveUnusedResponse();
                Finish();
                this.OverridePendingTransition(0, 0);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity.BtnBack_Click", ex);
                throw;
            }
        }
        private void _GroupListView_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            try
            {
                var _GroupListView = FindViewById<ExpandableListView>(Resource.Id.lstResponses);
                // The item comes from the adapter's current, possibly filtered, data, so the
                // positions match what the user tapped.
                var auditItem = this.GroupListAdapter.GetChild(e.GroupPosition, e.ChildPosition).ToNetObject<AuditItemDetailAdapter.AuditItemDetail>();

                if (auditItem != null)
                {
                    var response = DbLogic.CreateAuditResponse(Audit.AuditId);

                    var auditItemId = auditItem.AuditItemId;
                    // The position inside the group is sent, and AuditItemActivity shows it plus 1
                    // as the item number.
                    var auditItemIndex = e.ChildPosition;

                    var intent = new Intent(this, typeof(AuditItemActivity));

                    var audititem = DbLogic.GetAuditItem(auditItemId);

                    intent.PutExtra("AuditItemId", auditItemId);
                    intent.PutExtra("AuditItemIndex", auditItemIndex);

                    // Saved here so the expanded groups and the scroll position come back when
                    // OnResume rebuilds the list.
                    GroupListState = _GroupListView.OnSaveInstanceState();
                    // The same confirmation as in LstAudits_ItemClick: a completed signature must
                    // be deleted before it is opened again.
                    if (audititem.IsSignature && auditItem.Completed)
                    {
                        var alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle(Resource.String.surveyTitle);
                        alert.SetMessage(Resource.String.survey_photo_confirm);

                        alert.SetPositiveButton(Resource.String.okay, (senderAlert, args) =>
                        {
                            DbLogic.DeleteAuditResponseItemByAuditItem(audititem);
                            StartActivityForResult(intent, 0);
                        });

                        alert.SetNegativeButton(Resource.String.cancel, (senderAlert, args) =>
                        {

                            //clicked cancel button
                        });

                        alert.Show();

                    }
                    else
                    {
                        StartActivityForResult(intent, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditActivity._GroupListView_ChildClick", ex);
                throw;
            }
        }
        #endregion

        #region Search Event

        /// <summary>
        /// The three page-change members are empty implementations of the ViewPager listener
        /// interface.
        /// </summary>
        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
         }

        public void OnPageSelected(int position)
        {
         }

        public void OnPageScrollStateChanged(int state)
        {
        }

        /// <summary>
        /// Filters on each keystroke. A blank query collapses the groups back to their default, and
        /// any other text expands every group so the matches are visible.
        /// </summary>
        public bool OnQueryTextChange(string newText)
        {
            GroupListAdapter.FilterData(newText);
            if (string.IsNullOrWhiteSpace(newText))
            {
                this.CollapseAll();
            }
            else
            {
                this.ExpandAll();
            }
            // Returning false leaves the SearchView's default handling in place.
            return false;
        }

        /// <summary>
        /// Does the same as OnQueryTextChange, for when the user submits the query.
        /// </summary>
        public bool OnQueryTextSubmit(string query)
        {
            GroupListAdapter.FilterData(query);

            if (string.IsNullOrWhiteSpace(query))
            {
                this.CollapseAll();
            }
            else
            {
                this.ExpandAll();
            }
            return false;
        }

        /// <summary>
        /// Closing the search box clears the filter and restores the collapsed layout. Returning
        /// false lets the SearchView close itself.
        /// </summary>
        public bool OnClose()
        {
            GroupListAdapter.FilterData("");
            this.CollapseAll();
            return false;
        }



        #endregion
    }
}
