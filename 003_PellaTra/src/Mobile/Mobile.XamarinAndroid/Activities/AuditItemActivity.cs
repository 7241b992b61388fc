/*
 * Edits the answer to one audit item. It loads the item named by the "AuditItemId" extra and the
 * current response for its audit. It then fills a layout with the answer controls AuditControlBase
 * supplies for that item and keeps them in AuditControls. Every control must validate before Done
 * is enabled. Done joins the controls' responses into one stored string, and for photo or
 * signature items it lets each savable control save its own data. Photo results from a child
 * activity are passed to the controls that accept them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Logic;
using AndroidX.ViewPager.Widget;
using PellaTra.Controls.AuditControls;
using PellaTra.Interfaces;
using PellaTra.Helpers;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class AuditItemActivity : BaseActivity, global::AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener
    {
        #region Properties
        /// <summary>
        /// Cleared and refilled by BuildAuditControls. Validation, saving and photo results all
        /// iterate this list.
        /// </summary>
        private readonly IList<AuditControlBase> AuditControls = new List<AuditControlBase>();
        /// <summary>
        /// Unique id of the audit's response, set in OnCreate and passed to every save and photo
        /// call.
        /// </summary>
        private Guid ResponseId;
        private AuditItem Item;

        #region Button keys
        /// <summary>
        /// Looked up on each access, not cached.
        /// </summary>
        private Button BtnBack => FindViewById<Button>(Resource.Id.btnSurveyAreaBack);
        private Button BtnDone => FindViewById<Button>(Resource.Id.btnSurveyAreaDone);
        #endregion
        #endregion

        #region Lifecycle methods
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.AuditItemActivity);


                BtnDone.Click += this.BtnDone_Click;
                BtnBack.Click += this.BtnBack_Click;

                var auditItemId = Intent.GetIntExtra("AuditItemId", -1);
                Item = DbLogic.GetAuditItem(auditItemId);

                // Called before the null check below, so it receives the item even when the lookup
                // found nothing.
                AuditItemHelper.SanitizeAuditItem(Item);
          

                if (Item != null)
                {
                    var auditResponse = DbLogic.GetAuditResponse(Item.AuditId);
                    ResponseId = auditResponse.AuditResponseUniqueId;
                    var responseItem = DbLogic.GetAuditResponseItem(ResponseId, auditItemId);

                    // A zero-based position from the list, shown plus 1: an index of 2 displays
                    // "Item 3".
                    var auditItemIndex = this.Intent.GetIntExtra("AuditItemIndex", -1);

                    var groupTextView = FindViewById<TextView>(Resource.Id.groupNameTextView);
                    var itemTextView = FindViewById<TextView>(Resource.Id.surveyAreaTextView);
                    groupTextView.Text = string.Format("{0} - Group {1} - Item {2}", GetText(Resource.String.setting_title), Item.GroupName, auditItemIndex + 1);
                    itemTextView.Text = Item.ItemText;

                    this.BuildAuditControls(Item, responseItem);
                    // Done starts enabled only if every control is already valid, for example when
                    // an earlier answer is loaded.
                    BtnDone.Enabled = this.Validate();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditItemActivity.OnCreate", ex);
                throw;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Only a successful result hands the returned photo data to the controls that take
                // photo responses. Validation is rerun whatever the result.
                if (resultCode == Result.Ok)
                {
                    foreach (var control in AuditControls.OfType<IAuditControlSetPhotoResponse>())
                    {
                        control.SetPhotoResponse(data, ResponseId);
                    }
                }

                BtnDone.Enabled = this.Validate();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditItemActivity.OnActivityResult", ex);
                throw;
            }
        }

        #endregion

        #region Private/Protected methods
        protected void BuildAuditControls(AuditItem item, AuditResponseItem response)
        {
            // Cleared first so the list holds only the controls built in this call.
            this.AuditControls.Clear();
            var controlLayout = FindViewById<LinearLayout>(Resource.Id.surveyAreaLayout);
            var controls = AuditControlBase.GetAllControlClasses(this, item, response);
            foreach (var c in controls)
            {
                controlLayout.AddView(c);
                this.AuditControls.Add(c);
            }
        }

        #endregion

        #region Events
        private void BtnBack_Click(object sender, EventArgs e)
        {
            Finish();
            this.OverridePendingTransition(0, 0);
        }

        private void BtnDone_Click(object sender, EventArgs e)
        {
            if (this.Validate())
            {
                this.SaveAnswer();
                Finish();
                this.OverridePendingTransition(0, 0);
            }
        }

        private void SaveAnswer()
        {
            try
            {
                // Joins each response-giving control's answer in list order with "|". Two controls
                // answering "Yes" and "Dry" give "Yes|Dry".
                var responseCsv = string.Join("|", this.AuditControls.OfType<IAuditControlGetResponse>().Select(c => c.GetResponse()));

                DbLogic.UpdateAuditResponseItem(Item.AuditItemId, responseCsv, ResponseId);

                // Only photo and signature items have controls with their own data to save.
                if (Item.IsPhoto || Item.IsSignature)
                {
                    foreach (var control in this.AuditControls.OfType<IAuditControlSave>())
                    {
                        control.Save(this.ResponseId);
                    }
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "AuditItemActivity.SaveAnswer", ex);
                throw;
            }
        }

        /// <summary>
        /// Public with loose parameter types, so any handler can call it to refresh the Done
        /// button.
        /// </summary>
        public void ValidateControls(object s, object e)
        {
            this.BtnDone.Enabled = this.Validate();
        }

        private bool Validate()
        {
            // All returns true on an empty list, so an item with no controls can always be
            // finished.
            return this.AuditControls.All(c => c.Validate());
        }

        #region ViewPage.IOnPageChangeListener
        /// <summary>
        /// Empty implementations of the ViewPager page-change interface.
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
        #endregion
        #endregion
    }
}
