/*
 * Survey control for photo items. Its button opens a photo management screen seeded with the photo
 * paths held on the fragment, and Save writes one response photo record for each of those paths.
 * The fragment's list, not this control, is what validation and saving read.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using PellaTra.Logic;

namespace PellaTra.Controls.SurveyControls
{
    public class PhotoControl : SurveyControlBase, ISurveyControlSave
    {
		#region Private variables

		private JavaList<string> PhotoPaths = new JavaList<string>();

		#endregion

		#region Constructor

        public PhotoControl(SurveyItemFragment fragment, SurveyItem item) : base(fragment, item)
        {
	        Inflate(Context, Resource.Layout.Control_Photo, this);
	        Init();
		}

        #endregion

        #region Private methods

		private void Init()
		{
			var btnManagePhotos = FindViewById<Button>(Resource.Id.btnManagePhotos);

            btnManagePhotos.Click += BtnManagePhotos_Click;
        }

		private void BtnManagePhotos_Click(object sender, EventArgs e)
		{
			try
			{
				// Failures are logged against the current employee and then rethrown, so the click
				// still fails.
				var intent = IntentLogic.CreateSurveyPhotosManageIntent(Fragment.Activity, Fragment.PhotoPaths);
                Fragment.Activity.StartActivityForResult(intent, 0);
			}
			catch (Exception ex)
			{
				SharedLogic.LogException(AlleriaApplication.Employee, "PhotoControl.btnManagePhotos_Click", ex);
				throw;
			}
		}

		#endregion

		#region Public methods

        public override bool Validate()
        {
	        // Passes only when photo support is enabled and at least one photo path exists.
	        return SharedLogic.SupportPhotos && Fragment.PhotoPaths.Count > 0;
        }

        public void Save(int responseId)
        {
	        // A null or empty list saves nothing.
	        if ((Fragment.PhotoPaths ?? new JavaList<string>()).Count == 0)
                return;

            foreach (var p in Fragment.PhotoPaths)
			{
				// Each path becomes its own record, stamped with the current UTC time and employee
				// id and marked as not yet synced.
				DbLogic.SaveSurveyItemResponsePhoto(new SurveyItemResponsePhoto
                {
                    SurveyItemResponseId = responseId,
					FullPath = p,
					PeopleId = AlleriaApplication.Employee.EmployeeId,
					DateTaken = DateTime.UtcNow,
					IsInSync = false
				});
			}
		}

		#endregion
	}
}
