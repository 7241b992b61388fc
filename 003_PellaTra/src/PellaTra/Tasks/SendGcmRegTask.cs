/*
 * Sends the device's push registration id to the server, using a sent flag kept by GoogleHelper.
 * If the flag is already set, it does nothing. Otherwise it posts the id with the application id.
 */
using PellaTra.Logic;
using Shared.Api;

namespace PellaTra.Tasks
{
	public class SendGcmRegTask : TaskBase
	{
		public override void Execute()
		{
			if (AlleriaApplication.GoogleHelper.IsSentToServer())
			{
				return;
			}

			var myRegistrationId = AlleriaApplication.GoogleHelper.GetRegistrationId();

			ApiLogic.AddToastRegistration(AlleriaApplication.ApplicationId, myRegistrationId
				, delegate(ApiResult Success)
				  {
					  // The flag is set only here, so after a failure a later run posts again.
					  AlleriaApplication.GoogleHelper.MarkAsSentToServer();
				  }
				, delegate(ApiResult Failure)
				  {
					  SharedLogic.Log(Android.Util.LogPriority.Warn, AlleriaApplication.Employee, "SendGcmRegTask.Execute", Failure.msg);
				  }
			);
		}

		public override TaskEnum TaskEnum { get { return TaskEnum.GcmRegistration; } }

		public override bool RaiseEvents { get { return false; } }
		public override int MessageId { get { return 0; } }
		public override int ErrorMessageId { get { return 0; } }

		public override string GetResult()
		{
			return null;
		}
	}
}
