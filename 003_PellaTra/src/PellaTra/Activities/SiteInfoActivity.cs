/*
 * Shows one site's details as a two-column table of labels and values. OnCreate parses the site id
 * from the intent's "Id" string extra and picks the title bar background from the product flavour.
 * It then loads the site from the local database and adds rows for name, reference number,
 * combined address and id number, plus a contact number row unless HideSiteNumber is set.
 * CreateSiteRow builds each row and sizes both cells from GetDisplayWidth. An unknown site ends
 * the activity with Result.Canceled, and any exception is logged and rethrown.
 */
using System;

using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using AndroidX.Core.Widget;

using PellaTra.Db;
using PellaTra.Logic;

namespace PellaTra.Activities
{
    [Activity]
    public class SiteInfoActivity : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                // Get the site details.
                long siteId;
                // A missing extra becomes "-1", which parses, so the flow continues to the
                // database lookup; only a non-numeric extra returns here, before any layout is
                // set.
                if (!long.TryParse(Intent.GetStringExtra("Id") ?? "-1", out siteId))
                {
                    return;
                }

                SetContentView(Resource.Layout.SiteView);

                // Only the exact result "ETN" keeps the default title bar; any other flavour gets
                // the alternative drawable.
                string productFlavour = SharedLogic.ApplyProductFlavour("ETN");
                LinearLayout titleBar = FindViewById<LinearLayout>(Resource.Id.titleBar);
                if (productFlavour == "ETN")
                {
                    titleBar.SetBackgroundResource(Resource.Drawable.app_title_bar);
                }
                else
                {
                    titleBar.SetBackgroundResource(Resource.Drawable.eteamz_app_title_bar);
                }

                TextView txtViewTitle = FindViewById<TextView>(Resource.Id.txtViewTitle);
                txtViewTitle.Text = SharedLogic.ApplySiteFlavour(Resource.String.Site);

                Site dbSite = DbLogic.GetSite(siteId);
                // A missing site sets Result.Canceled and finishes before any rows are added.
                if (dbSite == null)
                {
                    SetResult(Result.Canceled);
                    Finish();
                    return;
                }

                TableLayout tableLayout = FindViewById<TableLayout>(Resource.Id.tableLayout);

                string siteNameKey = SharedLogic.ApplySiteFlavour(Resource.String.SiteName);
                string refNoKey = SharedLogic.ApplySiteFlavour(Resource.String.SiteCustomerCode);
                string addrKey = SharedLogic.ApplySiteFlavour(Resource.String.Address);
                string idNoKey = SharedLogic.ApplySiteFlavour(Resource.String.SiteIdNumber);

                string siteNameValue = dbSite.SiteName;
                string refNoValue = dbSite.ReferenceNo;
                string idNoValue = dbSite.IdNumber;
                string addrValue = dbSite.Address1;
                // Address1 is the first line; Address2, City and Postcode are each appended on a
                // new line only when non-empty. For example, Address1 "A", empty Address2, City
                // "C" and Postcode "P" give "A\nC\nP".
                addrValue += (dbSite.Address2 != null && !string.IsNullOrEmpty(dbSite.Address2)) ? "\n" + dbSite.Address2 : string.Empty;
                addrValue += (dbSite.City != null && !string.IsNullOrEmpty(dbSite.City)) ? "\n" + dbSite.City : string.Empty;
                addrValue += (dbSite.Postcode != null && !string.IsNullOrEmpty(dbSite.Postcode)) ? "\n" + dbSite.Postcode : string.Empty;

                TableRow rowSiteName = CreateSiteRow(siteNameKey, siteNameValue, Resource.Style.activityTableCellStyle);
                tableLayout.AddView(rowSiteName);

                TableRow rowRef = CreateSiteRow(refNoKey, refNoValue, Resource.Style.activityTableCellStyle);
                tableLayout.AddView(rowRef);

                TableRow rowAddress = CreateSiteRow(addrKey, addrValue, Resource.Style.activityTableCellStyle);
                tableLayout.AddView(rowAddress);

                TableRow rowId = CreateSiteRow(idNoKey, idNoValue, Resource.Style.activityTableCellStyle);
                tableLayout.AddView(rowId);

                // The contact number row is added last, and only when HideSiteNumber is false.
                if (!AlleriaApplication.HideSiteNumber)
                {
                    string contactNoKey = SharedLogic.ApplySiteFlavour(Resource.String.ContactNumber);
                    TableRow rowContactNo = CreateSiteRow(contactNoKey, dbSite.ContactNumber, Resource.Style.activityTableCellStyle);
                    tableLayout.AddView(rowContactNo);
                }

                // Requests a generation-0 garbage collection once all rows are built.
                GC.Collect(0);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "SiteActivity.OnCreate", ex);
                throw;
            }
        }

        private TableRow CreateSiteRow(string key, string value, int textStyle)
        {
            try
            {
                // For example, a display 1080 pixels wide gives 1070, and each of the two cells is
                // set to 535 pixels. The width is read again for every row.
                int screenWidth = GetDisplayWidth() - 10; // Allow for padding.

                TableRow tableRow = new TableRow(this);
                // The row fills its parent and spans two columns, matching the key and value cells
                // added below.
                TableRow.LayoutParams layoutParamsRow = new TableRow.LayoutParams(TableRow.LayoutParams.FillParent) { Span = 2 };
                tableRow.LayoutParameters = layoutParamsRow;

                TextView txtKey = new TextView(this)
                {
                    Text = key
                };
                TableRow.LayoutParams layoutParamsCell = new TableRow.LayoutParams(TableRow.LayoutParams.FillParent);
                txtKey.SetWidth(screenWidth / 2);
                txtKey.LayoutParameters = layoutParamsCell;
                // Both cells take the same text appearance passed in by the caller.
                TextViewCompat.SetTextAppearance(txtKey, textStyle);
                tableRow.AddView(txtKey);

                TextView txtValue = new TextView(this)
                {
                    Text = value
                };
                TableRow.LayoutParams layoutParamsValue = new TableRow.LayoutParams(TableRow.LayoutParams.FillParent);
                txtValue.SetWidth(screenWidth / 2);
                txtValue.LayoutParameters = layoutParamsValue;
                TextViewCompat.SetTextAppearance(txtValue, textStyle);
                tableRow.AddView(txtValue);

                return tableRow;
            }
            catch (Exception ex)
            {
                // Logged with the current employee, then rethrown, so OnCreate's own handler logs
                // it a second time.
                SharedLogic.LogException(AlleriaApplication.Employee, "SiteActivity.CreateSiteRow", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns only the horizontal size in pixels; the height is filled in but never used.
        /// </summary>
        private int GetDisplayWidth()
        {
            var size = new Point();
            try
            {
                WindowManager.DefaultDisplay.GetSize(size);
            }
            catch (Java.Lang.NoSuchMethodError)
            { // Mainly for Xiaomi which does not appear to have a getSize method.
                // When GetSize throws NoSuchMethodError, Width and Height are read directly from
                // the display instead.
                size.X = WindowManager.DefaultDisplay.Width;
                size.Y = WindowManager.DefaultDisplay.Height;
            }
            return size.X;
        }
    }
}
