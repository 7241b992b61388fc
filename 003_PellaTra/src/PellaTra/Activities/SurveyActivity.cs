/*
 * Runs a survey as a pager of question fragments with Back and Next buttons. When the survey
 * defines any answer paths, swiping is turned off and Next follows the path that matches the
 * current response. A history of visited item ids drives Back navigation and decides which
 * fragments' answers are saved on Finish. Fragments call back through ISurveyCallback to ask about
 * endpoint and paging state, to keep multi-select choices and to read photo paths. The button
 * handlers set the Navigating flag to ignore repeated taps, and only SetNavigationState clears it
 * again. Photo paths returned by a started activity are stored against the item on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using AndroidX.ViewPager.Widget;

using PellaTra.Controls;
using PellaTra.Db;
using PellaTra.FragmentAdapters;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Paging;
using System.Timers;

namespace PellaTra.Activities
{
	/// <summary>
	/// Handling orientation and screen-size changes itself keeps Android from recreating the
	/// activity on rotation, so the in-memory history, photo and multi-select state survives.
	/// </summary>
	[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
	public class SurveyActivity : BaseActivity, ISurveyCallback, ViewPager.IOnPageChangeListener
	{
		#region Constants

		/// <summary>
		/// A missing value, or -1, leaves SiteId null, and SaveAndFinish then takes the site from
		/// the login data.
		/// </summary>
		public const string ExtraSiteId = "SiteId";
		/// <summary>
		/// A missing value, or -1, leaves TimeId null, and SaveAndFinish then uses the employee's
		/// open time record.
		/// </summary>
		public const string ExtraTimeId = "TimeId";

		/// <summary>
		/// The Next button's text doubles as state: BtnNext_Click compares against this to choose
		/// between saving and navigating.
		/// </summary>
		private const string NextBtnTextFinish = "Finish";
		
		#endregion

		#region Members

		private Survey Survey;

		private Button BtnBack;
		private Button BtnNext;

		private ViewPagerFixed ViewPager;
		private SurveyFragmentAdapter FragmentAdapter;

		private PagerTabStripFixed PagerTabStripFixed;

		/// <summary>
		/// Each button handler sets this and then ignores clicks while it stays true.
		/// </summary>
		private bool Navigating = false;

		/// <summary>
		/// Ids of visited items in visit order. Back navigation pops from it, and SaveAndFinish
		/// saves only the fragments whose id appears here, so branches that were skipped are not
		/// saved.
		/// </summary>
		private readonly List<long> SurveyItemHistory = new List<long>();

		/// <summary>
		/// Photo paths keyed by survey item id, filled in OnActivityResult for the item on screen
		/// at that time.
		/// </summary>
		private Dictionary<long, JavaList<string>> ItemPhotoPaths = new Dictionary<long, JavaList<string>>();

		private readonly Dictionary<long, JavaList<string>> ItemMultiselect = new Dictionary<long, JavaList<string>>();
		/// <summary>
		/// Re-queried on every access for the current item, with -1 used when no current fragment
		/// exists.
		/// </summary>
		private JavaList<PellaTra.Db.SurveyItemPath> SurveyItemPaths => PellaTra.Logic.DbLogic.GetSurveyItemPaths(GetCurrentSurveyItem()?.SurveyItemId ?? -1);
		public bool SurveyContainsPaths;

		private int? TimeId;
		private long? SiteId;
		#endregion

		#region Init

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);
				RequestWindowFeature(WindowFeatures.NoTitle);
				SetContentView(Resource.Layout.Survey);

				// Read with a plain "SurveyId" key rather than the constants above, defaulting to
				// -1.
				Survey = DbLogic.GetSurvey(Intent.GetLongExtra("SurveyId", -1));
                SurveyContainsPaths = PellaTra.Logic.DbLogic.GetPathCountForSurvey(Survey.SurveyId) > 0;


				FragmentAdapter = new SurveyFragmentAdapter(SupportFragmentManager, Survey.SurveyId);

				ViewPager = FindViewById<ViewPagerFixed>(Resource.Id.viewpager);
				ViewPager.Adapter = FragmentAdapter;
				ViewPager.OffscreenPageLimit = 1;
				// With paths the user cannot swipe, so every move goes through the buttons and
				// path routing cannot be bypassed.
				ViewPager.PagingEnabled = !SurveyContainsPaths;
				ViewPager.AddOnPageChangeListener(this);

                PagerTabStripFixed = FindViewById<PagerTabStripFixed>(Resource.Id.layout_pages);
                PagerTabStripFixed.PagingEnabled = !SurveyContainsPaths;

				BtnBack = FindViewById<Button>(Resource.Id.btn_back);
				BtnBack.Click += BtnBack_Click;

				BtnNext = FindViewById<Button>(Resource.Id.btn_next);
				BtnNext.Enabled = false;
				BtnNext.Click += BtnNext_Click;
                
				// A one-page survey saves on the first Next press.
				if (FragmentAdapter.Count == 1)
				{
					BtnNext.Text = NextBtnTextFinish;
				}

				int timeId = Intent.GetIntExtra(ExtraTimeId, -1);
				if (timeId > -1)
				{
					TimeId = timeId;
				}

				long siteId = Intent.GetLongExtra(ExtraSiteId, -1);
				if (siteId > -1)
				{
					SiteId = siteId;
				}
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyActivity.OnCreate", ex);
				throw;
			}
		}

		#endregion

		#region Photo

		public override void OnBackPressed()
		{
			try
			{
				// Deletes photos held by fragments that implement ISurveyControlDestroyPhoto
				// before leaving without saving.
				ClearPhotos();
                base.OnBackPressed();
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyActivity.OnBackPressed", ex);
				throw;
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			try
			{
				base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode == Result.Ok)
				{
					// An existing list is cleared and refilled in place, so anyone holding that
					// JavaList sees the new paths.
					if (ItemPhotoPaths.TryGetValue(CurrentSurveyItemId, out JavaList<string> paths))
					{
						paths.Clear();
					}
					else
					{
						paths = new JavaList<string>();
						ItemPhotoPaths.Add(CurrentSurveyItemId, paths);
					}

					int index = 0;
					// Extras are numbered from zero and read until the first missing index;
					// PhotoPath0 and PhotoPath1 present with PhotoPath2 absent gives two paths.
					while (data.HasExtra($"PhotoPath{index}"))
					{
						paths.Add(data.GetStringExtra($"PhotoPath{index}"));
						index++;
					}
				}
				// Passes scroll state 0 so the current fragment refreshes its focus after
				// returning.
				FragmentAdapter.FragmentHandleFocus(0, ViewPager.CurrentItem);
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyActivity.OnActivityResult", ex);
				throw;
			}
		}

		#endregion

		#region ViewPager.IOnPageChangeListener

		public void OnPageScrollStateChanged(int p0)
		{
			SurveyItem currentSurveyItem = GetCurrentSurveyItem();
			// Only in paging mode, where swipes bypass the buttons, is each settled item recorded
			// here; Contains keeps ids unique.
			if (!SurveyContainsPaths && currentSurveyItem != null && !SurveyItemHistory.Contains(currentSurveyItem.SurveyItemId))
			{
				SurveyItemHistory.Add(currentSurveyItem.SurveyItemId);
			}

			FragmentAdapter.FragmentHandleFocus(p0, ViewPager.CurrentItem);
		}

		public void OnPageScrolled(int p0, float p1, int p2)
		{
		}

		public void OnPageSelected(int p0)
		{
		}

		#endregion

		#region Support Functions

		private SurveyItemFragment GetCurrentSurveyFragment()
		{
			// If the adapter or pager is null, the lifted comparison is false, so this returns
			// null, as it does when the position is beyond the defined fragments.
			return (FragmentAdapter?.FragmentDefs.Count > ViewPager?.CurrentItem)
				? FragmentAdapter.FragmentDefs[ViewPager.CurrentItem]?.Instance as SurveyItemFragment
				: null;
		}

		private SurveyItemFragment GetSurveyFragment(long itemId)
		{
			return SurveyFragments.FirstOrDefault(f => f.SurveyItem.SurveyItemId == itemId);
		}

		private SurveyItem GetCurrentSurveyItem()
		{
			return GetCurrentSurveyFragment()?.SurveyItem;
		}

		private string GetCurrentSurveyResponse()
		{
			return GetCurrentSurveyFragment()?.GetResponse();
		}

		private void NavigateToQuestion(int? position = null)
		{
			// A null position means one page forward; the move is animated.
			ViewPager.SetCurrentItem(position ?? ViewPager.CurrentItem + 1, true);

			// Landing on the last page switches the button to Finish; only NavigateBackOrPath sets
			// it back to Next.
			if (ViewPager.CurrentItem + 1 == FragmentAdapter.Count)
			{
				BtnNext.Text = NextBtnTextFinish;
			}
		}

		private void NavigateNextOrPath()
		{
			// Without paths for this item, or with no matching path, this simply advances one
			// page.
			if (SurveyItemPaths != null && SurveyItemPaths.Count > 0)
			{
				var path = GetPathFromResponse();
				if (path != null)
				{
					// A matched path with no next item leaves the pager where it is.
					if (path.NextItemId == null)
						return;

					SurveyItem targetSurveyItem = DbLogic.GetSurveyItemIfAvailable(path.NextItemId.Value);
					if (targetSurveyItem != null)
					{
						int fragPos = FragmentAdapter.GetFragmentPosByParam(targetSurveyItem.SurveyItemId);
						NavigateToQuestion(fragPos);
					}
					else
					{
						// A target item that DbLogic does not return falls back to the next page.
						NavigateToQuestion();
					}
				}
				else
				{
					NavigateToQuestion();
				}
			}
			else
			{
				NavigateToQuestion();
			}
		}

		private void NavigateBackOrPath()
		{
			SurveyItem surveyItem = GetCurrentSurveyItem();

			// Takes the latest history id that differs from the current item, or 0 when there is
			// none. For example, with history [3, 7, 9] on item 9 it goes to item 7. If the lookup
			// returns no item, the pager steps back one page.
			SurveyItem previousSurveyItem = DbLogic.GetSurveyItem(SurveyItemHistory.LastOrDefault(x => x != surveyItem?.SurveyItemId));
			if (previousSurveyItem != null)
			{
				int fragPos = FragmentAdapter.GetFragmentPosByParam(previousSurveyItem.SurveyItemId);
				NavigateToQuestion(fragPos);
			}
			else
			{
				NavigateToQuestion(ViewPager.CurrentItem - 1);
			}

			// A result of 0 means the current id is not in history, so nothing is removed;
			// otherwise List.Remove drops its first occurrence.
			var idToRemove = SurveyItemHistory.LastOrDefault(x => x == surveyItem?.SurveyItemId);
			if (idToRemove != default)
			{
				SurveyItemHistory.Remove(idToRemove);
			}
			// Going back can never leave the pager on a page that should finish.
			BtnNext.Text = "Next";
		}

		private SurveyItemPath GetPathFromResponse()
		{
			if (SurveyItemPaths == null)
			{
				return null;
			}

			var surveyItem = GetCurrentSurveyItem();
			var response = GetCurrentSurveyResponse();
			// Only the part before the first '|' is matched, so "1|x" is compared as "1".
			if (response.Contains("|"))
			{
				response = response.Split('|').First();
			}

			// A "-" response selects the path whose AnswerValue is null.
			if (response.Equals("-"))
			{
				return SurveyItemPaths?.FirstOrDefault(x => x.AnswerValue == null);
			}

			// Case-insensitive match after YES and NO answers are mapped to "1" and "0", so a path
			// answer of "Yes" matches the response "1".
			var path = SurveyItemPaths?.FirstOrDefault(x => ConvertPathAnswerFromYesNo(x.AnswerValue?.ToUpper()) == response.ToUpper());

			if (path != null)
			{
				return path;
			}

			// RAG items get no fallback path when no answer matched.
			if (surveyItem.IsRAG)
			{
				return null;
			}

			if (surveyItem.IsFreeText || surveyItem.IsMultiSelect)
			{
				// For free-text and multi-select items, a path with an empty, non-null AnswerValue
				// acts as the catch-all.
				return SurveyItemPaths?.FirstOrDefault(x => x.AnswerValue != null && x.AnswerValue == string.Empty);
			}

			return null;
		}

		private string ConvertPathAnswerFromYesNo(string answer)
		{
			switch (answer)
			{
				case "YES":
					return "1";
				case "NO":
					return "0";
				default:
					return answer;
			}
		}

		private bool IsEndpointForCurrentItem()
		{
			// The last page is always an endpoint; otherwise the matched path's IsEndpoint
			// decides, and false is used when nothing matches.
			if (ViewPager.CurrentItem + 1 == FragmentAdapter.Count)
				return true;

			return GetPathFromResponse()?.IsEndpoint ?? false;
		}
		#endregion

		#region ISurveyCallback

		public bool IsEndpoint => IsEndpointForCurrentItem();

		public bool IsPagingEnabled
		{
			get
			{
				return !SurveyContainsPaths;
			}
		}

		public bool AreQuestionsAnswered
		{
			get
			{
				IEnumerable<SurveyItem> surveyItems = DbLogic.GetActiveSurveyItemsForSurvey(Survey.SurveyId);

				// True only if the fragment for every active item of the survey validates.
				if (surveyItems.All(s => GetSurveyFragment(s.SurveyItemId).Validate()))
				{
					return true;
				}
				return false;
			}
		}

		public void SetNavigationState(bool navigating)
		{
			this.Navigating = navigating;
		}

		public bool IsMultiSelectItemChecked(long surveyItemId, string text)
		{
			return ItemMultiselect.ContainsKey(surveyItemId) && ItemMultiselect[surveyItemId].Contains(text);
		}

		/// <summary>
		/// Creates the item's list on first use and keeps each text in it at most once.
		/// </summary>
		public void SetMultiSelectItem(long surveyItemId, string text, bool check)
		{
			if (!ItemMultiselect.ContainsKey(surveyItemId))
			{
				ItemMultiselect.Add(surveyItemId, new JavaList<string>());
			}

			if (check)
			{
				if (!ItemMultiselect[surveyItemId].Contains(text))
				{
					ItemMultiselect[surveyItemId].Add(text);
				}
			}
			else
			{
				if (ItemMultiselect[surveyItemId].Contains(text))
				{
					ItemMultiselect[surveyItemId].Remove(text);
				}
			}
		}

		public JavaList<string> GetMultiSelectItems(long surveyItemId)
		{
			// An item with no entry gets a fresh list that is not stored in ItemMultiselect.
			return ItemMultiselect.ContainsKey(surveyItemId)
				? ItemMultiselect[surveyItemId]
				: new JavaList<string>();
		}

		private void BtnBack_Click(object sender, EventArgs e)
		{
			if (Navigating)
			{
				return;
			}

			Navigating = true;

			try
			{
				if (GetCurrentSurveyItem() != null)
				{
					// Back on the first page discards photos and closes the activity without a
					// result.
					if (ViewPager.CurrentItem == 0)
					{
						ClearPhotosAndFinish();
					}
					else
					{
						NavigateBackOrPath();
					}
				}
				else
				{
					// With no current fragment the activity closes without clearing photos.
					Finish();
				}
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyActivity.BtnBack_Click", ex);
				throw;
			}
		}

		private void BtnNext_Click(object sender, EventArgs e)
		{
			try
			{
				if (Navigating)
				{
					return;
				}

				Navigating = true;

				// The button is disabled on every press, whether it saves or navigates.
				BtnNext.Enabled = false;

				if (BtnNext.Text == SurveyActivity.NextBtnTextFinish)
				{
					SaveAndFinish();
				}
				else
				{
					NavigateNextOrPath();
				}
			}
			catch (Exception ex)
			{
				PellaTra.Logic.SharedLogic.LogException(AlleriaApplication.Employee, "SurveyActivity.BtnNext_Click", ex);
				throw;
			}
		}

		private void SaveAndFinish()
		{
			// Marks the final item as visited so its answer is saved with the rest.
			AddSurveyItemToHistory();

			if (!TimeId.HasValue)
			{
				TimeId = DbLogic.GetOpenTime(AlleriaApplication.Employee.EmployeeId).TimeId;
			}
			
			if (!SiteId.HasValue)
			{
				SiteId = DbLogic.GetSite(AlleriaApplication.LoginData.SiteUniqueId).SiteId;
			}
			// Only visited items are saved, each with the same time and site ids.
			foreach (var frag in SurveyFragments.Where(f => SurveyItemHistory.Contains(f.SurveyItemId)))
			{
				frag.SaveAnswer(TimeId.Value, SiteId.Value);
			}

			string surveyTerm = SharedLogic.ApplySurveyFlavour(Resource.String.survey);

			RequestShowToast($"{surveyTerm} \"{Survey.Name}\" completed", ToastLength.Long);

			// Reports success to the caller before closing.
			SetResult(Result.Ok);
			Finish();
		}
		/// <summary>
		/// Rebuilt on every access from the fragments that currently have an instance; definitions
		/// without one are skipped.
		/// </summary>
		private IQueryable<SurveyItemFragment> SurveyFragments => FragmentAdapter.FragmentDefs
			.Where(f => f?.Instance is SurveyItemFragment)
			.Select(f => f.Instance as SurveyItemFragment)
			.AsQueryable();
		private void AddSurveyItemToHistory()
		{
			SurveyItem surveyItem = GetCurrentSurveyItem();

			// In paging mode an id already present is moved to the end so it becomes the latest
			// entry; with paths it stays in place.
			if (!SurveyItemHistory.Contains(surveyItem.SurveyItemId))
			{
				SurveyItemHistory.Add(surveyItem.SurveyItemId);
			}
			else if(!SurveyContainsPaths)
			{
				SurveyItemHistory.Remove(surveyItem.SurveyItemId);
				SurveyItemHistory.Add(surveyItem.SurveyItemId);
			}

		}

		private void ClearPhotos()
		{
			foreach (var fragment in SurveyFragments)
			{
				(fragment as ISurveyControlDestroyPhoto)?.DeletePhoto();
			}
		}

		private void ClearPhotosAndFinish()
		{
			ClearPhotos();
			Finish();
		}

		/// <summary>
		/// Requires a current fragment; with none, the chained access throws a
		/// NullReferenceException.
		/// </summary>
		public long CurrentSurveyItemId => GetCurrentSurveyItem().SurveyItemId;

		public void StoreInHistory()
		{
			AddSurveyItemToHistory();
		}

		public JavaList<string> GetPhotoPathsForItem(long surveyItemId)
		{
			// An item with no photos gets a new empty list that is not stored.
			if (!ItemPhotoPaths.TryGetValue(surveyItemId, out JavaList<string> paths))
			{
				paths = new JavaList<string>();
			}
			return paths;
		}

        #endregion

	}
}
