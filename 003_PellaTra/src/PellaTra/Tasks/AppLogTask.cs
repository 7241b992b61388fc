/*
 * Uploads locally stored app logs one at a time through ApiLogic.AddAppLog, tagged with the
 * application ID. Each log is deleted from the local database only in its own success callback.
 */
using PellaTra.Db;
using PellaTra.Logic;
using Shared.Api;

namespace PellaTra.Tasks
{
    public class AppLogTask : TaskBase
    {
        public override void Execute()
        {
            var AppLogs = DbLogic.GetAppLogs();
            // With no stored logs, no API call is made.
            if (AppLogs.Count == 0)
            {
                return;
            }

            foreach (var ThisAppLog in AppLogs)
            {
                ApiLogic.AddAppLog(AlleriaApplication.ApplicationId, ThisAppLog, 
                    Success =>
                    {
                        DbLogic.DeleteAppLog(ThisAppLog);
                    },
                    Error => { }
                    );
            }
        }

        public override TaskEnum TaskEnum { get { return TaskEnum.AppLog; } }
        public override bool RaiseEvents { get { return true; } }
        public override int MessageId => Resource.String.UploadingAppLogs;
        public override int ErrorMessageId => Resource.String.AppLogUploadFailure;
        public override string GetResult()
        {
            return null;
        }
    }
}
