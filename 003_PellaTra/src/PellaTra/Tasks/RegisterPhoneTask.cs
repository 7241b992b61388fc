/*
 * Fetches registration details through ApiLogic and logs any failure as a warning. This task
 * produces no result string and supplies no message ids.
 */
using Android.Util;
using PellaTra.Logic;
using Shared.Api;

namespace PellaTra.Tasks
{
	public class RegisterPhoneTask : TaskBase
	{
		public override void Execute()
		{
			// The method group is the success callback, so RegistrationLogic processes the
			// returned details and this task keeps nothing.
			ApiLogic.GetRegistrationDetails(RegistrationLogic.HandleRegistrationResult
				, delegate(ApiResult failure)
				  {
					  SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, "RegisterPhoneTask.Execute", failure.msg);
				  }
			);
		}

		public override TaskEnum TaskEnum { get { return TaskEnum.RegisterPhone; } }

		public override bool RaiseEvents { get { return true; } }

		public override int MessageId { get { return 0; } }
		public override int ErrorMessageId { get { return 0; } }

		public override string GetResult()
		{
			return null;
		}
	}
}
