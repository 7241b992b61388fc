/*
 * Saves and clears registration and activation state in the app's default shared preferences.
 * HandleRegistrationResult decodes the server's activation payload into a username, password and
 * URL, then asks the API to complete registration, and marks setup complete only when that call
 * succeeds. On any other outcome it clears those credentials and marks setup incomplete.
 * HandleActivationResult records the verification outcome, and ClearAll resets every key used
 * here.
 */
using Android.Content;
using AndroidX.Preference;
using PellaTra.Helpers;
using Shared.Api;
using System;
using String = System.String;


namespace PellaTra.Logic
{
    /// <summary>
    /// All state lives in preferences under the keys below, so readers elsewhere must use the same
    /// constants.
    /// </summary>
    public static class RegistrationLogic
    {
        #region REGISTRATION KEYS
        #region SETUP
        /// <summary>
        /// Setup keys hold the details the user enters, the activation code, the last setup message
        /// and the completion flag.
        /// </summary>
        public const string KeyCompanyRef = "CompRef";
        public const string KeyPin = "Pin";
        public const string KeyActivationCode = "ActivationCode";
        public const string KeySetupMessage = "SetupMessage";
        public const string KeySetupComplete = "SetupComplete";
        #endregion

        #region VERIFICATION
        /// <summary>
        /// Verification keys track whether activation is pending, complete or invalid, plus the
        /// server's message.
        /// </summary>
        public const string KeyAwaitingVerification = "AwaitingVerification";
        public const string KeyVerificationComplete = "VerificationComplete";
        public const string KeyVerificationMessage = "VerificationMessage";
        public const string KeyVerificationInvalid = "VerificationInvalid";
        #endregion
        #region SETTINGS
        /// <summary>
        /// Credentials and server URL that HandleRegistrationResult decodes from the activation
        /// payload.
        /// </summary>
        public const string KeyUserName = "Username";
        public const string KeyPassword = "Password";
        public const string KeyUrl = "Url";
        #endregion
        #endregion

        /// <summary>
        /// Both values are written and committed together in one edit.
        /// </summary>
        public static void StoreDetails(string companyReferenceNo, string pin)
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutString(KeyCompanyRef, companyReferenceNo);
            editor.PutString(KeyPin, pin);
            editor.Commit();
        }

        public static void StoreActivationCode(string activationCode)
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutString(KeyActivationCode, activationCode);
            editor.Commit();
        }
        /// <summary>
        /// Keys never stored read back as empty strings, not null.
        /// </summary>
        public static void RetrieveDetails(out string companyReferenceNo, out string pin)
        {
            var sharedPrefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            companyReferenceNo = sharedPrefs.GetString(KeyCompanyRef, string.Empty);
            pin = sharedPrefs.GetString(KeyPin, string.Empty);
        }

        public static void RetrieveActivationCode(out string activationCode)
        {
            var sharedPrefs = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
            activationCode = sharedPrefs.GetString(KeyActivationCode, string.Empty);
        }

        /// <summary>
        /// Resets every key in one editor. ClearVerificationDetails is given the same editor, so it
        /// does not commit by itself and the single Commit below applies everything at once.
        /// </summary>
        public static void ClearAll()
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            editor.PutString(KeyCompanyRef, null);
            editor.PutString(KeyPin, null);
            editor.PutString(KeyActivationCode, null);
            editor.PutString(KeySetupMessage, null);
            editor.PutBoolean(KeySetupComplete, false);
            editor.PutBoolean(KeyAwaitingVerification, false);
            ClearVerificationDetails(editor);
            editor.PutString(KeyUserName, null);
            editor.PutString(KeyPassword, null);
            editor.PutString(KeyUrl, null);
            editor.Commit();
        }

        /// <summary>
        /// Commits only when it had to create its own editor. A caller that passes an editor stays
        /// in charge of committing it.
        /// </summary>
        public static void ClearVerificationDetails(ISharedPreferencesEditor editor = null)
        {
            var callCommit = false;
            if (editor == null)
            {
                editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
                callCommit = true;
            }

            // Clear down values for verification
            editor.PutBoolean(KeyVerificationComplete, false);
            editor.PutString(KeyVerificationMessage, null);
            editor.PutBoolean(KeyVerificationInvalid, false);

            if (callCommit)
            {
                editor.Commit();
            }
        }

        public static void HandleRegistrationResult(ActivationData activationData)
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
            // Clears the previous setup message first, so a stale message never outlives a new
            // result.
            editor.PutString(KeySetupMessage, null);
            if (activationData != null && activationData.result == true && !string.IsNullOrEmpty(activationData.encodeddata))
            {
                // After decoding, the payload must split on '|' into at least three parts:
                // username, a password that is itself base64-encoded, and URL. For example,
                // "a|b|c" stores username a, the decoded b and URL c.
                var myData = CommonLogic.DecodeFrom64(activationData.encodeddata).Split('|');

                editor.PutString(KeyUserName, myData[0]);
                editor.PutString(KeyPassword, CommonLogic.DecodeFrom64(myData[1]));
                editor.PutString(KeyUrl, myData[2]);
                // The credentials are committed before the API call, so they are already stored
                // when CompleteRegistration runs.
                editor.Commit();

                try
                {
                    var api = new ApiLogic();

                    // Only a true result marks setup complete and resets the not-found counter. A
                    // false result or an exception falls through to the failure path below.
                    if (api.CompleteRegistration())
                    {
                        AlleriaApplication.RegistrationDetailsNotFoundCount = 0;
                        editor.PutBoolean(KeySetupComplete, true);
                        editor.Commit();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // After logging, control continues to the code that clears the credentials
                    // just stored.
                    SharedLogic.LogException(AlleriaApplication.Employee, "RegistrationLogic.HandleRegistrationResult", ex);
                }


            }
            else if (activationData != null && activationData.result == false && !string.IsNullOrEmpty(activationData.message))
            {
                                // A failed result that carries a message keeps that message for
                                // display.
                                editor.PutString(KeySetupMessage, activationData.message);
            }
            // Takes the server's error count when a result exists, and otherwise keeps the current
            // count.
            AlleriaApplication.RegistrationDetailsNotFoundCount = activationData?.errorcount ?? AlleriaApplication.RegistrationDetailsNotFoundCount;
            // Every path that reaches this point ends with setup incomplete and the username,
            // password and URL removed.
            editor.PutBoolean(KeySetupComplete, false);
            editor.PutString(KeyUserName, null);
            editor.PutString(KeyPassword, null);
            editor.PutString(KeyUrl, null);
            editor.Commit();

        }

        /// <summary>
        /// A null result changes nothing. Otherwise awaiting verification is always set to the
        /// opposite of the result, alongside the message and the invalid flag.
        /// </summary>
        public static void HandleActivationResult(ActivationResultData activationResult)
        {
            if (activationResult != null)
            {
                var editor = PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
                editor.PutBoolean(KeyVerificationComplete, activationResult.result);
                editor.PutBoolean(KeyAwaitingVerification, !activationResult.result);
                editor.PutString(KeyVerificationMessage, activationResult.message);
                editor.PutBoolean(KeyVerificationInvalid, activationResult.invalid);
                editor.Commit();
            }
        }
    }
}
