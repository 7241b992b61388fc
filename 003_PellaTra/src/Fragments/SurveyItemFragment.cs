/*
 * One page of a survey. It shows a survey item's text followed by its answer controls and tells
 * the hosting survey activity whether the item is answered. OnCreate loads the item from the id
 * passed in Parameter, so SurveyItem is set before OnCreateView reads it. ValidateControls runs on
 * resume and on focus and has an event-handler signature. When the item is valid, it enables the
 * Next button and stores the page in history. SaveAnswer writes one response row joined from the
 * controls' answers, then lets controls that save more data do so under the new row's id.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Controls.SurveyControls;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaTra.Fragments
{
    public class SurveyItemFragment : FragmentBase, IFragmentCallback, ISurveyFragmentSaveAnswer, ISurveyControlDestroyPhoto
    {
        /// <summary>
        /// Next button labels, chosen by whether the survey says this page is an endpoint.
        /// </summary>
        private const string NextBtnText = "Next";
        private const string NextBtnTextFinish = "Finish";

        private IList<SurveyControlBase> Controls = new List<SurveyControlBase>();

        public long SurveyItemId { get; private set; }

        public SurveyItem SurveyItem { get; private set; }

        public JavaList<string> PhotoPaths { get; private set; } = new JavaList<string>();

        public ISurveyCallback SurveyContext => Activity as ISurveyCallback;

        public override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Convert.ToInt64 turns a null Parameter into 0.
                SurveyItemId = Convert.ToInt64(Parameter);
                SurveyItem = DbLogic.GetSurveyItem(SurveyItemId);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SurveyItemFragment.OnCreate", ex);
                throw;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };

                layout.AddView(new TextView(Activity) { Text = SurveyItem.Text });

                // Photo paths are reloaded from the activity each time the view is built.
                PhotoPaths = SurveyContext.GetPhotoPathsForItem(SurveyItemId);

                // A page the pager detached and attaches again shows its controls, answers kept
                if (Controls.Count == 0)
                {
                    Controls = SurveyControlBase.GetAllControlClasses(this, SurveyItem);
                }

                foreach (var control in Controls)
                {
                    (control.Parent as ViewGroup)?.RemoveView(control);
                    layout.AddView(control);
                }

                return layout;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SurveyItemFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            ValidateControls(this, EventArgs.Empty);
        }

        public bool Validate()
        {
            // All stops at the first invalid control and returns true when there are no controls.
            return Controls.All(c => c.Validate());
        }

        public string GetResponse()
        {
            // Only controls that give a response take part, in control order: answers "Yes" and
            // "3" become "Yes|3".
            return string.Join("|", Controls.OfType<ISurveyControlGetResponse>().Select(c => c.GetResponse()));
        }

        // Enables the activity's Next button when this item, the page on screen, is answered
        public void ValidateControls(object sender, EventArgs e)
        {
            try
            {
                // Hidden pages and pages without a view return early, so they never touch the
                // shared Next button.
                if (View == null || !UserVisibleHint)
                {
                    return;
                }

                var btnNext = Activity.FindViewById<Button>(Resource.Id.btn_next);
                var valid = Validate();

                SurveyContext.SetNavigationState(false);

                if (valid)
                {
                    SurveyContext.StoreInHistory();
                    btnNext.Text = SurveyContext.IsEndpoint ? NextBtnTextFinish : NextBtnText;
                }

                // An invalid item keeps the button's current text and only disables it.
                btnNext.Enabled = valid;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SurveyItemFragment.ValidateControls", ex);
                throw;
            }
        }

        public void SaveAnswer(int timeId, long siteId)
        {
            // A new unsynced response row is built for the logged-in employee at the given time
            // and site.
            var response = new SurveyItemResponse
            {
                SurveyItemId = SurveyItemId,
                TimeId = timeId,
                SiteId = siteId,
                PeopleId = AlleriaApplication.Employee.EmployeeId,
                Response = GetResponse(),
                IsInSync = false
            };

            DbLogic.SaveSurveyItemResponse(response);

            foreach (var control in Controls.OfType<ISurveyControlSave>())
            {
                // Each saving control receives the SurveyItemResponseId read back from the
                // response after it has been saved.
                control.Save(response.SurveyItemResponseId);
            }
        }

        public void DeletePhoto()
        {
            // Every photo recorded for this item is deleted, then the list is emptied.
            foreach (var path in PhotoPaths)
            {
                SharedLogic.DeletePhoto(path);
            }

            PhotoPaths.Clear();
        }

        public void OnFocus()
        {
            PhotoPaths = SurveyContext.GetPhotoPathsForItem(SurveyItemId);
            ValidateControls(this, EventArgs.Empty);
        }

        public void OnBlur()
        {
        }
    }
}
