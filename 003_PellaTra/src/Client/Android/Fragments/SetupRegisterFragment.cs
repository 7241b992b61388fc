/*
 * Collects a region, an environment, a company reference and a PIN, turns the region and
 * environment choices into a service base URL, and queues a phone registration task. The register
 * button is enabled only while every field has a non-blank value. When the fragment resumes, the
 * region is preselected from the network country code. On click, the details are stored,
 * activation credentials and the URL are written to default shared preferences, and
 * RegisterPhoneTask is queued. TaskCompleted later reads the SetupComplete and SetupMessage
 * preferences, then either finishes the host activity or shows the failure and clears the stored
 * details.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Preference;
using PellaTra.Interfaces;
using PellaTra.Logic;
using PellaTra.Tasks;
using System;
using System.Linq;

namespace PellaTra.Fragments
{
    public class SetupRegisterFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        private IParentCallback ParentCallback;

        private const string ApiLiveNZ = @"https://live-nz.example/mobileoem/api/";
        private const string ApiLiveAU = @"https://live-au.example/mobileoem/api/";
        private const string ApiLiveUK = @"https://live-uk.example/mobileoem/api/";
        private const string ApiStagingNZ = @"https://staging-nz.example/mobileoem/api/";
        private const string ApiStagingAU = @"https://staging-au.example/mobileoem/api/";
        private const string ApiStagingUK = @"https://staging-uk.example/mobileoem/api/";
        /// <summary>
        /// Read once when the type initialises, with the environment variable taking precedence
        /// over the built-in development address. The Dev region uses this value whatever the
        /// environment spinner shows.
        /// </summary>
        private static readonly string ApiDev = Environment.GetEnvironmentVariable("PELLATRA_API_DEV") ?? "http://192.168.70.34/trunk_mobileoemdata/api/";

        /// <summary>
        /// Base64-encoded values. They are decoded at click time and saved as the Username and
        /// Password preferences.
        /// </summary>
        private const string ActFirst = @"cGVsbGF0cmEtYWN0aXZhdGlvbg==";
        private const string ActSecond = @"U3RhbmRJbi1BY3RpdmF0ZS0yMDI0";

        /// <summary>
        /// These are matched against the upper-cased network country code, so the two-letter and
        /// three-letter forms select the same region.
        /// </summary>
        private const string RegionAlpha2NZ = @"NZ";
        private const string RegionAlpha2AU = @"AU";
        private const string RegionAlpha3NZ = @"NZL";
        private const string RegionAlpha3AU = @"AUS";

        /// <summary>
        /// Positions in the region spinner. They must follow the order of the
        /// register_country_options array.
        /// </summary>
        private const int RegionIndexNZ = 0;
        private const int RegionIndexAU = 1;
        private const int RegionIndexUK = 2;
        private const int RegionIndexDev = 3;

        /// <summary>
        /// Positions in the environment spinner. Any other position makes the URL helpers return
        /// null.
        /// </summary>
        private const int EnvironmentIndexLive = 0;
        private const int EnvironmentIndexStaging = 1;

        private TextView TxtEnvironment;
        private Spinner SpnRegion;
        private Spinner SpnEnvironment;
        private EditText EditTxtCompRef;
        private EditText EditTxtPin;
        private Button BtnRegister;
        /// <summary>
        /// Shown when registration starts and dismissed in TaskCompleted.
        /// </summary>
        private ProgressDialog ProgDgWorking;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.fragment_register, container, false);

                TxtEnvironment = view.FindViewById<TextView>(Resource.Id.txtenv);

                var regions = Resources.GetStringArray(Resource.Array.register_country_options).ToList();
                var adaptRegion = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, regions);

                adaptRegion.SetDropDownViewResource(Android.Resource.Layout.SimpleDropDownItem1Line);

                SpnRegion = view.FindViewById<Spinner>(Resource.Id.spncountry);
                SpnRegion.Adapter = adaptRegion;
                SpnRegion.ItemSelected += SpnRegion_ItemSelected;

                var adaptEnv = ArrayAdapter.CreateFromResource(Activity, Resource.Array.register_environment_options, Android.Resource.Layout.SimpleSpinnerItem);
                adaptEnv.SetDropDownViewResource(Android.Resource.Layout.SimpleDropDownItem1Line);

                SpnEnvironment = view.FindViewById<Spinner>(Resource.Id.spnenv);
                SpnEnvironment.Adapter = adaptEnv;

                BtnRegister = view.FindViewById<Button>(Resource.Id.btnregister);
                // Starts disabled. ValidateFields enables it once every field has content.
                BtnRegister.Enabled = false;
                BtnRegister.Click += BtnRegister_Click;

                EditTxtCompRef = view.FindViewById<EditText>(Resource.Id.txtcomp);
                // Edits to either text field trigger revalidation. Spinner changes do not, so the
                // button state follows the text fields.
                EditTxtCompRef.AfterTextChanged += EditTxtCompRef_AfterTextChanged;

                EditTxtPin = view.FindViewById<EditText>(Resource.Id.txtpin);
                EditTxtPin.AfterTextChanged += EditTxtPin_AfterTextChanged;

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(null, $"{nameof(SetupRegisterFragment)}.{nameof(OnCreateView)}", ex);
                throw;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            ParentCallback = (IParentCallback)context;
        }

        private void SpnRegion_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();

                // A null code leaves the spinner at its current selection.
                var networkCountryIso = CommonLogic.GetNetworkCountryIso();
                if (networkCountryIso != null)
                {
                    switch (networkCountryIso.ToUpper())
                    {
                        case RegionAlpha2NZ:
                        case RegionAlpha3NZ:
                            SpnRegion.SetSelection(RegionIndexNZ);
                            break;
                        case RegionAlpha2AU:
                        case RegionAlpha3AU:
                            SpnRegion.SetSelection(RegionIndexAU);
                            break;
                        // Any other code, such as US, falls back to UK. The Dev index is never
                        // chosen automatically.
                        default:
                            SpnRegion.SetSelection(RegionIndexUK);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(null, $"{nameof(SetupRegisterFragment)}.{nameof(OnResume)}", ex);
                throw;
            }
        }

        private bool ValidateFields()
        {
            // Whitespace-only text counts as empty, so a PIN of two spaces keeps the button
            // disabled.
            if (string.IsNullOrWhiteSpace((string)SpnRegion.SelectedItem) ||
                string.IsNullOrWhiteSpace((string)SpnEnvironment.SelectedItem) ||
                string.IsNullOrWhiteSpace(EditTxtCompRef.Text) ||
                string.IsNullOrWhiteSpace(EditTxtPin.Text))
            {
                BtnRegister.Enabled = false;
                return false;
            }

            BtnRegister.Enabled = true;
            return true;
        }

        /// <summary>
        /// Maps the environment position to the NZ live or staging URL, or to null for any other
        /// position.
        /// </summary>
        private string GetNZTargetURL()
        {
            switch (SpnEnvironment.SelectedItemPosition)
            {
                case EnvironmentIndexLive:
                    return ApiLiveNZ;
                case EnvironmentIndexStaging:
                    return ApiStagingNZ;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same mapping as GetNZTargetURL, using the AU URLs.
        /// </summary>
        private string GetAUTargetURL()
        {
            switch (SpnEnvironment.SelectedItemPosition)
            {
                case EnvironmentIndexLive:
                    return ApiLiveAU;
                case EnvironmentIndexStaging:
                    return ApiStagingAU;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same mapping as GetNZTargetURL, using the UK URLs.
        /// </summary>
        private string GetUKTargetURL()
        {
            switch (SpnEnvironment.SelectedItemPosition)
            {
                case EnvironmentIndexLive:
                    return ApiLiveUK;
                case EnvironmentIndexStaging:
                    return ApiStagingUK;
                default:
                    return null;
            }
        }

        private void EditTxtPin_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            ValidateFields();
        }

        private void EditTxtCompRef_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            ValidateFields();
        }

        private void BtnRegister_Click(object sender, EventArgs e)
        {
            // Checked again at click time. An invalid form returns before any dialog, storage or
            // preference change.
            if (!ValidateFields())
            {
                return;
            }

            try
            {
                // The blocking dialog stays up until TaskCompleted dismisses it.
                ProgDgWorking = DialogLogic.ShowBlockingProgressDialog(Activity, null, GetString(Resource.String.awaiting_validation));

                // The company reference and PIN are stored trimmed, so leading and trailing spaces
                // are not kept.
                RegistrationLogic.StoreDetails(EditTxtCompRef.Text.Trim(), EditTxtPin.Text.Trim());

                // Stays empty if the region position is outside 0 to 3. It becomes null if the
                // environment position is neither live nor staging.
                var targetUrl = string.Empty;

                switch (SpnRegion.SelectedItemPosition)
                {
                    case RegionIndexNZ:
                        targetUrl = GetNZTargetURL();
                        break;
                    case RegionIndexAU:
                        targetUrl = GetAUTargetURL();
                        break;
                    case RegionIndexUK:
                        targetUrl = GetUKTargetURL();
                        break;
                    case RegionIndexDev:
                        targetUrl = ApiDev;
                        break;
                }

                var edit = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();

                edit.PutString("Username", CommonLogic.DecodeFrom64(ActFirst));
                edit.PutString("Password", CommonLogic.DecodeFrom64(ActSecond));
                edit.PutString("Url", targetUrl);
                // Commit writes synchronously, so these preferences are saved before the task is
                // queued.
                edit.Commit();

                TaskQueue.Instance.Queue(new RegisterPhoneTask());
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(null, $"{nameof(SetupRegisterFragment)}.{nameof(BtnRegister_Click)}", ex);
                throw;
            }
        }

        public void OnBlur()
        {

        }

        public void OnFocus()
        {

        }

        public void TaskStarted(TaskEnum taskEnum)
        {

        }

        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                // Only completion of the registration task is handled. Other task types return at
                // once.
                if (taskEnum != TaskEnum.RegisterPhone)
                {
                    return;
                }

                var settings = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

                // Success is read from the SetupComplete preference, not from the result string.
                if (settings.GetBoolean("SetupComplete", false))
                {
                    var edit = settings.Edit();

                    // Marks the device as awaiting verification before the host activity is asked
                    // to finish.
                    edit.PutBoolean("AwaitingVerification", true);
                    edit.Commit();
                    ParentCallback.RequestFinish();
                }
                else
                {
                    // Uses the stored SetupMessage when present and the generic failure_details
                    // text otherwise, then clears the stored registration details before showing
                    // the alert.
                    var failureMessageResult = settings.GetString("SetupMessage", GetString(Resource.String.failure_details));
                    RegistrationLogic.ClearAll();
                    DialogLogic.ShowSimpleAlertDialog(Activity, GetString(Resource.String.failure_description), failureMessageResult, null);
                }

                // The dialog is dismissed on both paths, after the finish request or after the
                // alert.
                if (ProgDgWorking != null && ProgDgWorking.IsShowing)
                {
                    ProgDgWorking.Dismiss();
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(null, $"{nameof(SetupRegisterFragment)}.OnTaskCompleted", ex);
                throw;
            }
        }
    }
}
