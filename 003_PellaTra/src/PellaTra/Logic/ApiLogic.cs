/*
 * Talks to the server over HTTP, blocking the caller on each request. Send reads the base URL and
 * Basic credentials from the default preferences for every request and returns either a failure or
 * the answer's body. Call turns a body into the expected type and hands it to the ok or fail
 * callback. Download asks for only the rows newer than a watermark kept in company settings under
 * the resource's name. Uploads turn local rows into the server's data shapes before posting them.
 */
using Android.App;
using Android.Runtime;
using AndroidX.Preference;
using Newtonsoft.Json;
using PellaTra.Db;
using PellaTra.Enums;
using Shared.Api;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace PellaTra.Logic
{
	internal class ApiLogic
	{
		/// <summary>
		/// One client shared by every instance, so each request, upload or download, gets the same
		/// 60-second limit.
		/// </summary>
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

		/// <summary>
		/// Given to every send, so cancelling it aborts the request in progress.
		/// </summary>
		readonly CancellationToken Token;

		/// <summary>
		/// With no token, a request can only end by finishing, failing or timing out.
		/// </summary>
		public ApiLogic() : this(CancellationToken.None)
		{
		}

		public ApiLogic(CancellationToken token)
		{
			Token = token;
		}

		#region HTTP

		// the failure, or null with the answer's body in text
		ApiResult Send(HttpMethod method, string path, object body, out string text)
		{
			// Left null when the request throws before any body is read.
			text = null;
			var prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			// The path is added straight after the stored base with no slash between them, so
			// "time/42" follows the base text as it is.
			using var request = new HttpRequestMessage(method, prefs.GetString(RegistrationLogic.KeyUrl, null) + path);
			var username = prefs.GetString(RegistrationLogic.KeyUserName, null);
			// The Basic header is added only when a user name is stored; a missing password is
			// sent as an empty string.
			if (username != null)
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + prefs.GetString(RegistrationLogic.KeyPassword, null))));
			// Without a body, no content is attached, which is how GETs and the bare POSTs are
			// sent.
			if (body != null)
				request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			try
			{
				// Blocks the calling thread until headers and body have arrived.
				using var response = Client.Send(request, Token);
				using var reader = new StreamReader(response.Content.ReadAsStream(Token));
				// The body is read for errors too, so it can go into the failure message.
				text = reader.ReadToEnd();
				// A failed status gives a message such as "404 Not Found" followed by the body;
				// success returns null.
				return response.IsSuccessStatusCode ? null : new ApiResult { msg = $"{(int)response.StatusCode} {response.ReasonPhrase} {text}" };
			}
			catch (OperationCanceledException) when (!Token.IsCancellationRequested)
			{
				// HttpClient reports its own timeout as a cancellation while this token is not
				// cancelled. The filter turns that case into a TimeoutException naming the
				// request, and a real cancellation passes through unchanged.
				throw new TimeoutException(method + " " + path + " timed out");
			}
			catch (HttpRequestException ex)
			{
				// Network failures come back as a failure result rather than an exception.
				return new ApiResult { msg = ex.Message };
			}
		}

		/// <summary>
		/// Exactly one of the callbacks runs, and either may be null; an exception from
		/// deserializing propagates to the caller.
		/// </summary>
		void Call<T>(HttpMethod method, string path, object body, Action<T> ok, Action<ApiResult> fail)
		{
			var failure = Send(method, path, body, out var text);
			if (failure != null)
				fail?.Invoke(failure);
			else
				ok?.Invoke(JsonConvert.DeserializeObject<T>(text));
		}

		void Download<T>(string resource, bool extra, Action<JavaList<T>> ok, Action<ApiResult> fail)
		{
			// The watermark is the company setting named like the resource, or -1 when absent, so
			// a first sync asks for everything, as in "site?rvno=-1".
			var path = resource + "?rvno=" + DbLogic.GetCompanySetting<long>(resource, -1);
			// Resources with an extra watermark add it under the LAST_EXTRA suffix, for example
			// "people?rvno=120&rvnoextra=-1".
			if (extra)
				path += "&rvnoextra=" + DbLogic.GetCompanySetting<long>(resource + SharedLogic.LAST_EXTRA, -1);
			// The list is wrapped in a JavaList before ok is called.
			Call<List<T>>(HttpMethod.Get, path, null, list => ok(new JavaList<T>(list)), fail);
		}

		void Download<T>(string resource, bool extra, Action<JavaList<T>, CancellationToken, string> ok, Action<ApiResult> fail)
		{
			// Passes this instance's token and the resource name along with the list.
			Download<T>(resource, extra, list => ok(list, Token, resource), fail);
		}

		void Post(string resource, object body, Action<ApiResult> ok, Action<ApiResult> fail)
		{
			// A successful answer must deserialize as an ApiResult.
			Call(HttpMethod.Post, resource, body, ok, fail);
		}

		void Put(string resource, long id, object body, Action<ApiResult> ok, Action<ApiResult> fail)
		{
			// Puts to resource/id, for example "time/42" for RemoteId 42.
			Call(HttpMethod.Put, resource + "/" + id, body, ok, fail);
		}

		static string Date(DateTime date)
		{
			// Writes the clock time to the second with no zone or fraction, using the invariant
			// culture so digits and separators do not change with the phone's locale.
			return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
		}

		static string Date(DateTime? date)
		{
			// A null date stays null instead of becoming text.
			return date == null ? null : Date(date.Value);
		}

		#endregion

		#region Downloads

		/// <summary>
		/// Each download passes its resource name to Download. Only people, site and schedule use
		/// the extra watermark.
		/// </summary>
		public void GetPhoneSettings(Action<JavaList<PhoneSettingData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("phonesetting", false, ok, fail);
		public void GetCompanySettings(Action<JavaList<CompanySettingData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("companysetting", false, ok, fail);
		public void GetEmployees(Action<JavaList<PeopleData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("people", true, ok, fail);
		public void GetEmployeeTrips(Action<JavaList<PeopleTripData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("peopletrip", false, ok, fail);
		public void GetSites(Action<JavaList<SiteData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("site", true, ok, fail);
		public void GetTimes(Action<JavaList<TimeData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("time", false, ok, fail);
		public void GetTimeX(Action<JavaList<TimeXData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("timex", false, ok, fail);
		public void GetTimeXDefs(Action<JavaList<TimeXDefData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("timexdef", false, ok, fail);
		public void GetSchedules(Action<JavaList<ScheduleData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("schedule", true, ok, fail);
		public void GetMessages(Action<JavaList<MessageData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("message", false, ok, fail);
		public void GetExpenseTypes(Action<JavaList<ExpenseTypeData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("expensetype", false, ok, fail);
		public void GetExpenses(Action<JavaList<ExpenseData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("expense", false, ok, fail);
		public void GetExcursions(Action<JavaList<ExcursionData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("excursion", false, ok, fail);
		public void GetSurveys(Action<JavaList<SurveyData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("survey", false, ok, fail);
		public void GetSurveySiteLinks(Action<JavaList<SurveySiteLinkData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("surveysitelink", false, ok, fail);
		public void GetSurveyItems(Action<JavaList<SurveyItemData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("surveyitem", false, ok, fail);
		public void GetSurveyItemPaths(Action<JavaList<SurveyItemPathData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("surveyitempath", false, ok, fail);
		public void GetAudits(Action<JavaList<AuditData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("audit", false, ok, fail);
		public void GetAuditItems(Action<JavaList<AuditItemData>, CancellationToken, string> ok, Action<ApiResult> fail) => Download("audititem", false, ok, fail);

		// DbLogic.SyncCommands keeps its watermark under "service"
		public void GetCommands(Action<JavaList<ServiceData>> ok, Action<ApiResult> fail) => Download("service", false, ok, fail);

		/// <summary>
		/// Fetches one site by its guid with no watermark.
		/// </summary>
		public void GetNfcSite(Guid siteUniqueId, Action<SiteData> ok, Action<ApiResult> fail) => Call(HttpMethod.Get, "site/" + siteUniqueId, null, ok, fail);

		/// <summary>
		/// Blocks and returns null on any failure, since no fail callback is given.
		/// </summary>
		public AuditData GetAuditData(int auditId)
		{
			AuditData auditData = null;
			Call<AuditData>(HttpMethod.Get, "audit/" + auditId, null, data => auditData = data, null);
			return auditData;
		}

		#endregion

		#region Uploads

		/// <summary>
		/// Guids become strings and nullable dates become null, and the server id travels as id.
		/// </summary>
		static TimeData ToData(Time time) => new TimeData
		{
			id = time.RemoteId,
			peopleid = time.EmployeeId,
			logindatetime = Date(time.LoginDateTime),
			logoutdatetime = Date(time.LogoutDateTime),
			insiteuniqueid = time.InSiteUniqueId?.ToString(),
			insiteref = time.InSiteRef,
			inunknownsitetype = time.InUnknownSiteType,
			intripaction = time.InTripAction,
			inlocation = time.InLocation,
			inattributes = time.InAttributes,
			outsiteuniqueid = time.OutSiteUniqueId?.ToString(),
			outsiteref = time.OutSiteRef,
			outunknownsitetype = time.OutUnknownSiteType,
			outtripaction = time.OutTripAction,
			outlocation = time.OutLocation,
			outattributes = time.OutAttributes,
			workcodes = time.WorkCodes,
			matchedscheduleid = time.MatchedScheduleId,
			isautologgedout = time.IsAutoLoggedOut,
			uniqueid = time.UniqueId.ToString(),
			autologouthours = time.AutoLogoutHours
		};

		/// <summary>
		/// Takes the transaction id from the owning time's RemoteId, and sends a null excursion id
		/// when there is no excursion.
		/// </summary>
		static TimeXData ToData(Time time, Excursion excursion, TimeX timeX) => new TimeXData
		{
			id = timeX.RemoteId,
			transactionid = time.RemoteId,
			extradataitemid = timeX.TimeXDefId,
			extradatalistid = timeX.TimeXDefListId,
			datacode = timeX.DataCode,
			datavalue = timeX.DataValue,
			datainout = timeX.DataInOut,
			excursionid = excursion?.RemoteId
		};

		static MessageData ToData(Message message) => new MessageData
		{
			id = message.RemoteId,
			groupuniqueid = message.GroupUniqueId,
			messagetypename = message.MessageTypeName,
			replytypeid = message.ReplyTypeId,
			sendername = message.SenderName,
			senderpeopleid = message.SenderEmployeeId,
			receiverpeopleid = message.ReceiverEmployeeId,
			siteid = message.SiteId,
			text = message.Text,
			relatedrecordid = message.RelatedRecordId,
			relatedrecordtype = message.RelatedRecordType,
			createdatdatetime = Date(message.CreatedAt),
			readatdatetime = Date(message.ReadAt),
			repliedatdatetime = Date(message.RepliedAt)
		};

		static ExpenseData ToData(Expense expense) => new ExpenseData
		{
			id = expense.RemoteId,
			peopleid = expense.EmployeeId,
			expensetypeid = expense.ExpenseTypeId,
			datetime = Date(expense.Date),
			value = expense.Value,
			notes = expense.Notes,
			siteid = expense.SiteId,
			status = expense.Status,
			statusdatetime = Date(expense.StatusDate)
		};

		static ExcursionData ToData(Time time, Excursion excursion) => new ExcursionData
		{
			id = excursion.RemoteId,
			transactionid = time.RemoteId,
			startdatetime = Date(excursion.StartDate),
			enddatetime = Date(excursion.EndDate)
		};

		/// <summary>
		/// Each Add posts a new record, and each Update puts to the same resource under the
		/// record's RemoteId.
		/// </summary>
		public void AddTime(Time time, Action<ApiResult> ok, Action<ApiResult> fail) => Post("time", ToData(time), ok, fail);
		public void UpdateTime(Time time, Action<ApiResult> ok, Action<ApiResult> fail) => Put("time", time.RemoteId, ToData(time), ok, fail);
		public void AddTimeX(Time time, Excursion excursion, TimeX timeX, Action<ApiResult> ok, Action<ApiResult> fail) => Post("timex", ToData(time, excursion, timeX), ok, fail);
		public void UpdateTimeX(Time time, Excursion excursion, TimeX timeX, Action<ApiResult> ok, Action<ApiResult> fail) => Put("timex", timeX.RemoteId, ToData(time, excursion, timeX), ok, fail);
		/// <summary>
		/// Sends the employee's id and current trip flag with no local row behind them.
		/// </summary>
		public void AddEmployeeTrip(Employee employee, Action<ApiResult> ok, Action<ApiResult> fail) => Post("peopletrip", new PeopleTripData { peopleid = employee.EmployeeId, active = employee.IsTripActive }, ok, fail);
		public void AddMessage(Message message, Action<ApiResult> ok, Action<ApiResult> fail) => Post("message", ToData(message), ok, fail);
		public void UpdateMessage(Message message, Action<ApiResult> ok, Action<ApiResult> fail) => Put("message", message.RemoteId, ToData(message), ok, fail);
		public void AddExpense(Expense expense, Action<ApiResult> ok, Action<ApiResult> fail) => Post("expense", ToData(expense), ok, fail);
		public void UpdateExpense(Expense expense, Action<ApiResult> ok, Action<ApiResult> fail) => Put("expense", expense.RemoteId, ToData(expense), ok, fail);
		public void AddNfcTag(NfcTag tag, Action<ApiResult> ok, Action<ApiResult> fail) => Post("nfctag", new NfcTagData { nfctagid = tag.TagId, siteuniqueid = tag.SiteUniqueId.ToString() }, ok, fail);
		public void AddExcursion(Time time, Excursion excursion, Action<ApiResult> ok, Action<ApiResult> fail) => Post("excursion", ToData(time, excursion), ok, fail);
		public void UpdateExcursion(Time time, Excursion excursion, Action<ApiResult> ok, Action<ApiResult> fail) => Put("excursion", excursion.RemoteId, ToData(time, excursion), ok, fail);

		/// <summary>
		/// The stored Response goes out as the score, and the time's RemoteId as the transaction.
		/// </summary>
		public void AddSurveyItemResponse(Time time, SurveyItemResponse response, Action<ApiResult> ok, Action<ApiResult> fail) => Post("surveyitemresponse", new SurveyItemResponseData
		{
			surveyitemid = response.SurveyItemId,
			peopleid = response.PeopleId,
			siteid = response.SiteId,
			transactionid = time.RemoteId,
			score = response.Response
		}, ok, fail);

		/// <summary>
		/// The file is read while the body is built, so a missing file throws here instead of
		/// reaching fail.
		/// </summary>
		public void AddSurveyItemResponsePhoto(SurveyItemResponsePhoto photo, Action<ApiResult> ok, Action<ApiResult> fail) => Post("photo", new PhotoData
		{
			imagedata = File.ReadAllBytes(photo.FullPath),
			peopleid = photo.PeopleId,
			linkid = photo.RemoteSurveyItemResponseId,
			linktype = (short)PhotoLinkType.Survey,
			datetaken = Date(photo.DateTaken)
		}, ok, fail);

		public void AddAuditResponse(AuditResponse response, Action<ApiResult> ok, Action<ApiResult> fail) => Post("auditresponse", new AuditResponseData
		{
			auditresponseuniqueid = response.AuditResponseUniqueId,
			auditid = response.AuditId,
			peopleid = response.PeopleId,
			siteid = response.SiteId,
			transactionid = response.TransactionId,
			rvno = response.RvNo
		}, ok, fail);

		/// <summary>
		/// A blank FullPath sends no image; otherwise the whole file goes inline.
		/// </summary>
		public void AddAuditResponseItem(AuditResponse response, AuditResponseItem item, Action<ApiResult> ok, Action<ApiResult> fail) => Post("auditresponseitem", new AuditResponseItemData
		{
			auditresponseitemuniqueid = item.AuditResponseItemUniqueId,
			auditresponseid = response.RemoteId,
			audititemid = item.AuditItemId,
			response = item.Response,
			imagedata = string.IsNullOrEmpty(item.FullPath) ? null : File.ReadAllBytes(item.FullPath)
		}, ok, fail);

		/// <summary>
		/// Unlike the survey photo, this sends no people id.
		/// </summary>
		public void AddAuditResponseItemPhoto(AuditResponseItemPhoto photo, Action<ApiResult> ok, Action<ApiResult> fail) => Post("photo", new PhotoData
		{
			imagedata = File.ReadAllBytes(photo.FullPath),
			linkid = photo.RemoteAuditResponseItemId,
			linktype = (short)PhotoLinkType.Audit,
			datetaken = Date(photo.DateTaken)
		}, ok, fail);

		/// <summary>
		/// Sends the command back to service/{phonecommandid} and ignores the result either way.
		/// </summary>
		public void AcknowledgeCommand(ServiceData command) => Put("service", command.phonecommandid, command, null, null);

		/// <summary>
		/// Only failures are reported; success is not passed back.
		/// </summary>
		public void AddVersionInfo(ApplicationIdEnum applicationId, Action<ApiResult> fail) => Post("version", new ApplicationData
		{
			id = (int)applicationId,
			appname = applicationId.ToString(),
			currentversion = CommonLogic.GetVersionName(),
			packagename = Application.Context.PackageName
		}, null, fail);

		public void AddToastRegistration(ApplicationIdEnum applicationId, string registrationId, Action<ApiResult> ok, Action<ApiResult> fail) => Post("pushchannel", new PushChannelData
		{
			channeluri = registrationId,
			appid = (int)applicationId,
			version = CommonLogic.GetVersionName(),
			os = "Android"
		}, ok, fail);

		public void AddAppLog(ApplicationIdEnum applicationId, AppLog log, Action<ApiResult> ok, Action<ApiResult> fail) => Post("applog", new AppLogData
		{
			appid = (int)applicationId,
			appversion = CommonLogic.GetVersionName(),
			logdate = Date(log.LogDate),
			peopleid = log.EmployeeId,
			context = log.Context,
			logtype = log.LogType,
			message = log.Message,
			os = "Android"
		}, ok, fail);

		/// <summary>
		/// Coordinates use the invariant culture so the decimal point stays a dot, and the fix time
		/// in Unix milliseconds becomes local time. The result is ignored.
		/// </summary>
		public void AddLocation(Android.Locations.Location location, long employeeId) => Post("location", new LocationData
		{
			peopleid = employeeId,
			lastlocation = location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture),
			lastprovider = location.Provider,
			lastfixat = Date(DateTimeOffset.FromUnixTimeMilliseconds(location.Time).LocalDateTime),
			lastaccuracy = location.Accuracy
		}, null, null);

		/// <summary>
		/// The people id comes from AlleriaApplication.Employee at the time of the call.
		/// </summary>
		public void AddBiotouchEnrollment(Guid siteUniqueId, Action<ApiResult> fail) => Post("biotouchenrollment", new BiotouchEnrollmentData
		{
			peopleid = AlleriaApplication.Employee.EmployeeId,
			siteuniqueid = siteUniqueId.ToString()
		}, null, fail);

		#endregion

		#region Registration

		// sent with the activation account's credentials
		public void GetRegistrationDetails(Action<ActivationData> ok, Action<ApiResult> fail)
		{
			// The company reference and pin are read back from RegistrationLogic.
			RegistrationLogic.RetrieveDetails(out var companyReferenceNo, out var pin);
			// A pin that is not a number is sent as 0.
			int.TryParse(pin, out var pinNo);
			Call(HttpMethod.Post, "registration", new RegistrationRequestData
			{
				companyreferenceno = companyReferenceNo,
				pin = pinNo,
				errorcount = AlleriaApplication.RegistrationDetailsNotFoundCount
			}, ok, fail);
		}

		/// <summary>
		/// True only for a success status; a timeout still throws.
		/// </summary>
		public bool CompleteRegistration() => Send(HttpMethod.Post, "registration/complete", null, out _) == null;

		public void SendActivationCode(Action<ActivationResultData> ok, Action<ApiResult> fail)
		{
			RegistrationLogic.RetrieveActivationCode(out var activationCode);
			// The body is an anonymous object that serializes to a single activationcode field.
			Call(HttpMethod.Post, "registration/verify", new { activationcode = activationCode }, ok, fail);
		}

		/// <summary>
		/// The device id is escaped for the path, and a null id becomes an empty segment.
		/// </summary>
		public void GetActivationDetails(string deviceId, Action<ActivationData> ok, Action<ApiResult> fail) => Call(HttpMethod.Get, "activation/" + Uri.EscapeDataString(deviceId ?? ""), null, ok, fail);

		/// <summary>
		/// True when the server answers with a success status.
		/// </summary>
		public bool Ping() => Send(HttpMethod.Get, "ping", null, out _) == null;

		#endregion
	}
}
