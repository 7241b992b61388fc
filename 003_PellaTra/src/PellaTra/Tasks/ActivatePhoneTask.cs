/*
 * Activates the device from server-supplied connection details. Execute gets an ID from
 * CommonLogic.GetDeviceIMEI and passes it to ApiLogic.GetActivationDetails with Success and
 * Failure as callbacks. Success decodes the payload, stores user name, password and URL in the
 * default shared preferences, then calls Ping on a new ApiLogic. SetupComplete is set true only
 * when that ping returns true; otherwise the three values are cleared and the flag is set false.
 * Failure only sets the flag false.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.Preference;
using PellaTra.Logic;
using Shared.Api;
using Application = Android.App.Application;
using Exception = System.Exception;

namespace PellaTra.Tasks
{
    public class ActivatePhoneTask : TaskBase
    {
        /// <summary>
        /// Kept from the constructor and used only to read the device ID in Execute.
        /// </summary>
        View View;
        Android.App.Activity Activity;

        public ActivatePhoneTask(Android.App.Activity activity, View view)
        {
            Activity = activity;
            View = view;
        }

        public override void Execute()
        {
            var UniqueId = CommonLogic.GetDeviceIMEI(Activity, View);
            ApiLogic.GetActivationDetails(UniqueId, Success, Failure);
        }

        public override TaskEnum TaskEnum
        {
            get { return TaskEnum.ActivatePhone; }
        }

        public override bool RaiseEvents
        {
            get { return true; }
        }

        public override int MessageId => 0;
        public override int ErrorMessageId => 0;

        public override string GetResult()
        {
            return null;
        }

        private void Success(ActivationData Data)
        {
            // A null result or an empty payload writes nothing, so SetupComplete keeps its earlier
            // value.
            if (Data != null && !string.IsNullOrEmpty(Data.encodeddata))
            {
                var SharedPreferencesEditor = PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit();

                // The decoded text is split on '|': element 0 is the user name, element 1 is
                // decoded a second time to give the password, and element 2 is the URL.
                var ConnectionDetails = CommonLogic.DecodeFrom64(Data.encodeddata).Split('|');
                SharedPreferencesEditor.PutString("Username", ConnectionDetails[0]);
                SharedPreferencesEditor.PutString("Password", CommonLogic.DecodeFrom64(ConnectionDetails[1]));
                SharedPreferencesEditor.PutString("Url", ConnectionDetails[2]);
                // Committed before the ping, so the new values are already stored when Ping runs.
                SharedPreferencesEditor.Commit();

                try
                {
                    var ApiLogic = new ApiLogic();
                    if (ApiLogic.Ping())
                    {
                        SharedPreferencesEditor.PutBoolean("SetupComplete", true).Commit();
                    }
                    else
                    {
                        // A false ping clears all three values through the same editor, so no
                        // partial setup is left.
                        SharedPreferencesEditor.PutString("Username", null);
                        SharedPreferencesEditor.PutString("Password", null);
                        SharedPreferencesEditor.PutString("Url", null);
                        SharedPreferencesEditor.PutBoolean("SetupComplete", false).Commit();
                    }
                }
                catch
                {
                    SharedPreferencesEditor.PutString("Username", null);
                    SharedPreferencesEditor.PutString("Password", null);
                    SharedPreferencesEditor.PutString("Url", null);
                    SharedPreferencesEditor.PutBoolean("SetupComplete", false).Commit();
                }
            }
        }

        private void Failure(ApiResult Result)
        {
            // Only the flag is reset here; any user name, password or URL stored earlier stays in
            // place.
            PreferenceManager.GetDefaultSharedPreferences(Application.Context).Edit().PutBoolean("SetupComplete", false).Commit();
        }
    }
}
