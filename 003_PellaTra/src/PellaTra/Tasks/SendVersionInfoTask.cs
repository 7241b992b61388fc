/*
 * Sends version information for this application id through ApiLogic and logs a warning on
 * failure. There is no success callback, and the task raises no events and returns no result.
 */
using PellaTra.Logic;
using Shared.Api;

namespace PellaTra.Tasks
{
	public class SendVersionInfoTask : TaskBase
	{
		public override void Execute()
		{
			ApiLogic.AddVersionInfo(AlleriaApplication.ApplicationId
				, delegate(ApiResult failure)
				  {
					  SharedLogic.Log(Android.Util.LogPriority.Warn, AlleriaApplication.Employee, "SendVersionInfoTask.Execute", failure.msg);
				  }
			);
		}

		public override TaskEnum TaskEnum { get { return TaskEnum.VersionInfo; } }

		public override bool RaiseEvents { get { return false; } }
		public override int MessageId { get { return 0; } }
		public override int ErrorMessageId { get { return 0; } }

		public override string GetResult()
		{
			return null;
		}
	}
}
