/*
 * Looks up one site by its unique id through ApiLogic and keeps the returned SiteData, which
 * GetResult hands back as JSON. Execute clears any earlier result first. A failure is logged as a
 * warning and leaves the result null.
 */
namespace PellaTra.Tasks
{
	public class QuerySiteTask : TaskBase
	{
		private Shared.Api.SiteData _Result;
		private readonly System.Guid _SiteUniqueId;

		public QuerySiteTask(System.Guid SiteUniqueId)
		{
			_SiteUniqueId = SiteUniqueId;
		}

		public override void Execute()
		{
			_Result = null;

			ApiLogic.GetNfcSite(_SiteUniqueId
				, delegate(Shared.Api.SiteData Success) { _Result = Success; }
				, delegate(Shared.Api.ApiResult Failure)
				  {
					  Logic.SharedLogic.Log(Android.Util.LogPriority.Warn, AlleriaApplication.Employee, "QuerySiteTask.Execute", Failure.msg);
					  _Result = null;
				  }
			);
		}

		public override TaskEnum TaskEnum { get { return TaskEnum.QuerySite; } }

		public override bool RaiseEvents { get { return true; } }

		public override int MessageId { get { return Resource.String.message_count_syncing; } }
		public override int ErrorMessageId { get { return 0; } }

		public override string GetResult()
		{
			// A null result, whether from a failure or because Execute has not run, gives null
			// rather than a JSON string.
			return _Result == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(_Result);
		}
	}
}
