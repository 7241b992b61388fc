/*
 * Carries out one server command chosen by its command name and returns true if it was applied. A
 * change-endpoint command validates the URL and saves it in the default shared preferences. A
 * force-update command queues a full data sync. Anything else, including a null command, is logged
 * as a warning and returns false.
 */
using System;
using Android.App;
using Android.Util;
using AndroidX.Preference;
using PellaTra.Tasks;
using Shared.Api;

namespace PellaTra.Logic
{
    // Runs a phone command from the server; true when it was carried out
    public static class CommandLogic
    {
        public static bool RunCommand(ServiceData command)
        {
            switch (command?.command)
            {
                case CommandConstants.COMMAND_CHANGE_ENDPOINT:
                    // The result reports only whether the URL passed validation and was written.
                    return ChangeEndpoint(command.data);

                case CommandConstants.COMMAND_FORCE_UPDATE:
                    // True means the sync task was queued, not that the sync has finished.
                    TaskQueue.Instance.Queue(new DataSyncTask(DataSyncFlags.All));
                    return true;

                default:
                    // Kiosk and OS access commands: this app has no kiosk mode
                    SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, "CommandLogic.RunCommand", $"Command not supported: {command?.command}");
                    return false;
            }
        }

        private static bool ChangeEndpoint(string url)
        {
            // Requires an absolute http or https URL after trimming, so an ftp address or a
            // relative path is rejected and nothing is stored.
            if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out Uri endpoint) || (endpoint.Scheme != Uri.UriSchemeHttp && endpoint.Scheme != Uri.UriSchemeHttps))
            {
                return false;
            }

            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // The previous "Url" goes to "OldUrl" before the new one is written, and is null if
            // none was stored. Commit writes synchronously before returning.
            preferences.Edit()
                .PutString("OldUrl", preferences.GetString("Url", null))
                .PutString("Url", url.Trim())
                .Commit();

            return true;
        }
    }
}
