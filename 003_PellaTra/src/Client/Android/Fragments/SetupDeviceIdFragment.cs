/*
 * Shows this device's identifier and lets the user copy it to the clipboard by tapping either the
 * copy label or the identifier itself. OnCreateView inflates the layout and wires both taps to
 * CopyDeviceId. Each time the fragment resumes, OnResume fetches the identifier again. If the
 * identifier is missing, or made only of zeros or only of asterisks, the instructions switch to a
 * failure text and a placeholder is shown instead. Both lifecycle methods log any exception and
 * then rethrow it.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;
using System.Linq;

namespace PellaTra.Fragments
{
    public class SetupDeviceIdFragment : FragmentBase, IFragmentCallback
    {
        /// <summary>
        /// Holds the last copy toast so that a repeated tap can cancel it before the next one is
        /// shown.
        /// </summary>
        private Toast ToastCopy;
        private TextView TxtInstructions;
        private TextView TxtCopy;
        private TextView TxtDeviceId;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.fragment_device_id, container, false);

                TxtInstructions = view.FindViewById<TextView>(Resource.Id.txtinstructions);
                TxtCopy = view.FindViewById<TextView>(Resource.Id.txtcopy);
                TxtDeviceId = view.FindViewById<TextView>(Resource.Id.txtdeviceid);

                // Both labels share one handler, so a tap on either performs the same copy.
                TxtCopy.Click += CopyDeviceId;
                TxtDeviceId.Click += CopyDeviceId;

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(null, $"{nameof(SetupDeviceIdFragment)}.{nameof(OnCreateView)}", ex);
                throw;
            }
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();

                var uniqueDeviceId = CommonLogic.GetDeviceIMEI(Activity, View);

                // An identifier made only of '0' characters or only of '*' characters takes the
                // same failure branch as an empty one.
                if (!string.IsNullOrEmpty(uniqueDeviceId) && !(Enumerable.All(uniqueDeviceId, x => x == '0') || Enumerable.All(uniqueDeviceId, x => x == '*')))
                {
                    TxtDeviceId.Text = uniqueDeviceId;
                }
                else
                {
                    TxtInstructions.Text = GetString(Resource.String.device_id_instructions_failure);
                    TxtDeviceId.Text = GetText(Resource.String.device_id_placeholder);
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(null, $"{nameof(SetupDeviceIdFragment)}.{nameof(OnResume)}", ex);
                throw;
            }
        }

        private void CopyDeviceId(object sender, EventArgs e)
        {
            // Copies whatever the label currently holds, which after a failed lookup is the
            // placeholder text.
            SharedLogic.CopyTextToClipboard(Activity, TxtDeviceId.Text);

            if (ToastCopy != null)
            {
                ToastCopy.Cancel();
                ToastCopy = null;
            }

            ToastCopy = Toast.MakeText(Activity, Resource.String.toast_copy_to_clipboard, ToastLength.Short);
            ToastCopy.Show();
        }

        /// <summary>
        /// Focus and blur do nothing here, so the identifier is only refreshed in OnResume.
        /// </summary>
        public void OnFocus()
        {

        }

        public void OnBlur()
        {

        }
    }
}
