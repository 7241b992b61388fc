/*
 * Posts a Biotouch enrollment for the site given to the constructor through
 * ApiLogic.AddBiotouchEnrollment. A failure is only logged as a warning against the current
 * employee, with its message. The task returns no result.
 */
using System;
using Android.Util;
using PellaTra.Logic;
using Shared.Api;

namespace PellaTra.Tasks
{
    public class BiotouchEnrollmentTask : TaskBase
    {
        private readonly Guid _SiteUniqueId;

        public BiotouchEnrollmentTask(Guid SiteUniqueId)
        {
            _SiteUniqueId = SiteUniqueId;
        }

        public override void Execute()
        {
            ApiLogic.AddBiotouchEnrollment(_SiteUniqueId, Failure =>
            {
                SharedLogic.Log(LogPriority.Warn, AlleriaApplication.Employee, $"{nameof(BiotouchEnrollmentTask)}.{nameof(Execute)}", Failure.msg);
            });
        }

        public override TaskEnum TaskEnum => TaskEnum.BiotouchEnrollment;
        public override bool RaiseEvents => true;
        public override int MessageId => Resource.String.UploadingBiotouchEnrollment;

        /// <summary>
        /// No error message id, so failures surface only through the log written in Execute.
        /// </summary>
        public override int ErrorMessageId => 0;
        public override string GetResult()
        {
            return null;
        }
    }
}
