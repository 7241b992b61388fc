/*
 * Sends an activation code request through ApiLogic.SendActivationCode.
 * RegistrationLogic.HandleActivationResult handles success, and a failure only has its message
 * logged as a warning against the current employee. The task returns no result and has no message
 * ids.
 */
using Android.Util;
using PellaTra.Logic;
using Shared.Api;

namespace PellaTra.Tasks
{
    public class ActivationCodeTask : TaskBase
    {
        public override void Execute()
        {
            ApiLogic.SendActivationCode(RegistrationLogic.HandleActivationResult, failure =>
            {
                SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, $"{nameof(ActivationCodeTask)}.{nameof(Execute)}", failure.msg);
            });
        }

        public override TaskEnum TaskEnum => TaskEnum.ActivationCode;
        public override bool RaiseEvents => true;
        public override int MessageId => 0;
        public override int ErrorMessageId => 0;
        public override string GetResult()
        {
            return null;
        }
    }
}
