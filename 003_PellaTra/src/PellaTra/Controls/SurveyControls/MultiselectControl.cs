/*
 * Survey control for a multi-select item, built from the item's pipe-delimited MultiSelectOptions
 * string: the first segment is the maximum number of selections and the rest are option texts.
 * Checked state is not kept in the list but in the fragment's SurveyContext, keyed by the item id
 * and option text. Each toggle writes there and reruns validation, and Validate and GetResponse
 * read the same store back.
 */
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Fragments;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;

namespace PellaTra.Controls.SurveyControls
{
    public class MultiselectControl : SurveyControlBase, ISurveyControlGetResponse
    {
		#region Member variables

		/// <summary>
		/// Stays 1 when the first segment of the options string does not parse as an integer.
		/// </summary>
		private int SelectionMaxCount = 1;

        #endregion

        #region Constructor

        public MultiselectControl(SurveyItemFragment fragment, SurveyItem item) : base(fragment, item)
        {
	        Inflate(Context, Resource.Layout.Control_MultiSelect, this);
	        Init();
        }

        #endregion
        #region Private methods

		private void Init()
        {
	        //Determine the maximum number of selections
	        if (int.TryParse(Item.MultiSelectOptions.Split('|').FirstOrDefault(), out int tempVal))
	        {
		        // For example "3|Red|Green|Blue" allows up to three selections.
		        SelectionMaxCount = tempVal;
	        }

            SetupControls();
        }

		private void SetupControls()
		{
            var lvOptions = FindViewById<ListView>(Resource.Id.lvMultiselectOptions);

            var adapter = new MultiselectAdapter(Fragment.Activity, GetMultiselectList());
            adapter.OptionCheckChanged += option =>
            {
                // The store is written before validation runs, so Validate sees the new state.
                Fragment.SurveyContext.SetMultiSelectItem(Item.SurveyItemId, option.Text, option.Checked);

                // The toggled option is passed on as the sender.
                ValidateEvent(option, null);
            };

            lvOptions.Adapter = adapter;

        }

        private JavaList<MultiselectAdapter.MultiSelectOption> GetMultiselectList()
		{
			var options = new JavaList<MultiselectAdapter.MultiSelectOption>();

            // Skip(1) drops the max-count segment; ids are 1-based in list order, and checked
            // state is restored from SurveyContext so a re-created control shows earlier choices.
            foreach (var option in Item.MultiSelectOptions.Split('|').Skip(1))
			{
				options.Add(new MultiselectAdapter.MultiSelectOption
				{
					Id = options.Count + 1,
					Text = option,
					Checked = Fragment.SurveyContext.IsMultiSelectItemChecked(Item.SurveyItemId, option)
				});
			}

			return options;
		}

        #endregion

        #region Public methods

        public override bool Validate()
        {
	        var selected = Fragment.SurveyContext.GetMultiSelectItems(Item.SurveyItemId);
	        // Selecting more than the maximum fails; zero selections passes.
	        return selected.Count <= SelectionMaxCount;
        }

        public string GetResponse()
        {
	        var selected = Fragment.SurveyContext.GetMultiSelectItems(Item.SurveyItemId);

	        // Selected texts are joined in the order they are defined, not the order they were
	        // picked: with "2|A|B|C" and B then A selected, the result is "A~B"; with nothing
	        // selected it is "-".
	        return selected.Count == 0 
		        ? "-" 
		        : string.Join("~", Item.MultiSelectOptions.Split('|').Skip(1).Where(t => selected.Contains(t)));
        }

        #endregion

    }
}
