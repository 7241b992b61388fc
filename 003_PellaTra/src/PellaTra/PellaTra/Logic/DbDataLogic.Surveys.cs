/*
 * Copies surveys, their site links, and survey items with their paths from data objects into local
 * tables, and creates a default local response for a survey item. Each insert method upserts by
 * the record's id: look up, insert a key-only row when missing, set the fields, then Update.
 * InsertSurvey and InsertSurveyItem also replace their child rows: they delete every stored link
 * or path of the parent and then upsert the incoming ones. Only InsertSurvey wraps this work in a
 * transaction.
 */
using System.Linq;
using PellaTra.Db;
using Shared.Api;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static Survey InsertSurvey(SurveyData myItem)
        {
            // The lookup runs before the transaction. The insert, the field writes and the
            // site-link replacement inside it commit together, or are all rolled back if any of
            // them throws.
            var survey = Helper.Connection.Table<Survey>().FirstOrDefault(p => p.SurveyId == myItem.id);

            Helper.Connection.RunInTransaction(() =>
            {
                if (survey == null)
                {
                    survey = new Survey
                    {
                        SurveyId = myItem.id
                    };
                    Helper.Connection.Insert(survey);
                }

                survey.EmpId = myItem.empId;
                survey.LocId = myItem.locId;
                survey.LastUpdate = myItem.lastUpdate;
                survey.ModuleIds = myItem.moduleIds;
                survey.IsActive = myItem.isactive;
                survey.KalenderUID = myItem.kalenderUID;
                survey.LastUpdateEmp = myItem.lastUpdateEmp;
                survey.Paused = myItem.paused;
                survey.Title = myItem.title;
                survey.SurveySites = myItem.surveySites;
                survey.AuditTemplateUID = myItem.auditTemplateUID;
                survey.AuditLocId = myItem.auditLocId;
                survey.Objects = myItem.objects;
                survey.HesSurvey = myItem.hesSurvey;
                survey.AuditTemplateName = myItem.auditTemplateName;
                survey.AuditLocName = myItem.auditLocName;
                survey.Comments = myItem.comments;

                Helper.Connection.Update(survey);

                // All links stored for this survey are first read into a list, so the deletes do
                // not run while the query is still being enumerated. The links are then removed,
                // and the incoming list fully replaces them.
                var surveySites =
                    Helper.Connection.Table<SurveySiteLink>()
                        .Where(p => p.SurveyId == myItem.id)
                        .ToList();

                foreach (SurveySiteLink surveySiteLink in surveySites)
                {
                    Helper.Connection.Delete(surveySiteLink);
                }


                // A null surveySites leaves the survey with no links. Each incoming link is looked
                // up by its own id; after the delete above, a match can only be a link stored
                // under another SurveyId, which then takes the surveyid given in the link data.
                if (myItem.surveySites != null)
                {
                    foreach (SurveySiteLinkData surveySiteLink in myItem.surveySites)
                    {
                        var surveySiteLinkFromDb =
                            Helper.Connection.Table<SurveySiteLink>().FirstOrDefault(p => p.SurveySiteLinkId == surveySiteLink.id);

                        if (surveySiteLinkFromDb == null)
                        {
                            surveySiteLinkFromDb = new SurveySiteLink { SurveySiteLinkId = surveySiteLink.id };
                            Helper.Connection.Insert(surveySiteLinkFromDb);
                        }

                        surveySiteLinkFromDb.SiteName = surveySiteLink.siteName;
                        surveySiteLinkFromDb.SiteAddress = surveySiteLink.siteAddress;
                        surveySiteLinkFromDb.SurveyId = surveySiteLink.surveyid;
                        surveySiteLinkFromDb.EmpId = surveySiteLink.empId;
                        surveySiteLinkFromDb.IsActive = surveySiteLink.isActive;

                        Helper.Connection.Update(surveySiteLinkFromDb);
                    }
                }
            });

            // survey was assigned inside the lambda, so after the transaction it holds the stored
            // entity.
            return survey;
        }

        /// <summary>
        /// Upserts a single link on its own, outside any transaction and without touching the other
        /// links of its survey.
        /// </summary>
        public static SurveySiteLink InsertSurveySiteLink(SurveySiteLinkData myItem)
        {
            var surveySiteLink = Helper.Connection.Table<SurveySiteLink>().FirstOrDefault(p => p.SurveySiteLinkId == myItem.id);

            if (surveySiteLink == null)
            {
                surveySiteLink = new SurveySiteLink
                {
                    SurveySiteLinkId = myItem.id
                };
                Helper.Connection.Insert(surveySiteLink);
            }

            surveySiteLink.SiteName = myItem.siteName;
            surveySiteLink.SiteAddress = myItem.siteAddress;
            surveySiteLink.SurveyId = myItem.surveyid;
            surveySiteLink.EmpId = myItem.empId;
            surveySiteLink.IsActive = myItem.isActive;

            Helper.Connection.Update(surveySiteLink);

            return surveySiteLink;
        }


        public static SurveyItem InsertSurveyItem(SurveyItemData myItem)
        {
            var surveyItem = Helper.Connection.Table<SurveyItem>().FirstOrDefault(p => p.SurveyItemId == myItem.id);

            if (surveyItem == null)
            {
                surveyItem = new SurveyItem
                {
                    SurveyItemId = myItem.id
                };
                Helper.Connection.Insert(surveyItem);
            }

            surveyItem.OrderNumber = myItem.OrderNumber;
            surveyItem.SurveyItemPaths = myItem.SurveyItemPaths;
            surveyItem.SurveyItemOptions = myItem.SurveyItemOptions;

            // Even order numbers are shown on Monday and odd ones on Tuesday, so 4 gives Monday
            // only and 7 Tuesday only. C# % keeps the sign, so -3 % 2 is -1 and a negative odd
            // number is shown on neither day.
            surveyItem.ShownMonday = surveyItem.OrderNumber % 2 == 0;
            surveyItem.ShownTuesday = surveyItem.OrderNumber % 2 > 0;

            Helper.Connection.Update(surveyItem);

            // Paths are replaced the same way as site links: all stored paths of this item are
            // listed and deleted, then the incoming ones are upserted by path id.
            var surveyItemPaths =
            Helper.Connection.Table<SurveyItemPath>()
                .Where(p => p.SurveyItemId == myItem.id)
                .ToList();

            foreach (SurveyItemPath surveyItemPath in surveyItemPaths)
            {
                Helper.Connection.Delete(surveyItemPath);
            }

            if (myItem.SurveyItemPaths != null)
            {
                foreach (SurveyItemPathData surveyItemPath in myItem.SurveyItemPaths)
                {
                    var surveyitemPathfromDb =
                        Helper.Connection.Table<SurveyItemPath>().FirstOrDefault(p => p.SurveyItemPathId == surveyItemPath.id);

                    if (surveyitemPathfromDb == null)
                    {
                        surveyitemPathfromDb = new SurveyItemPath { SurveyItemPathId = surveyItemPath.id };
                        Helper.Connection.Insert(surveyitemPathfromDb);
                    }

                    surveyitemPathfromDb.TemplateName = surveyItemPath.TemplateName;
                    surveyitemPathfromDb.TemplatePath = surveyItemPath.TemplatePath;
                    surveyitemPathfromDb.SurveyItemId = surveyItemPath.surveyitemid;
                    surveyitemPathfromDb.Checked = surveyItemPath.Checked;

                    Helper.Connection.Update(surveyitemPathfromDb);
                }
            }

            Helper.Connection.Update(surveyItem);

            // The parent survey, looked up by myItem.surveyid, gets that same id written into its
            // SurveyItems field; a missing survey is skipped.
            var currentSurvey = Helper.Connection.Table<Survey>().FirstOrDefault(s => s.SurveyId == myItem.surveyid);
            if (currentSurvey != null)
            {
                currentSurvey.SurveyItems = myItem.surveyid;

                Helper.Connection.Update(currentSurvey);
            }

            return surveyItem;
        }

        /// <summary>
        /// Returns the response for the survey item, creating it first from survey and item values
        /// plus fixed defaults. An existing response is matched by SurveyItemId alone, whatever its
        /// EmpId, and is returned with its stored values, which the Update below writes back
        /// unchanged.
        /// </summary>
        public static SurveyItemResponse FillSurveyItemResponse(Survey survey, SurveyItem surveyItem)
        {
            var surveyItemResponse = Helper.Connection.Table<SurveyItemResponse>().FirstOrDefault(p => p.SurveyItemId == surveyItem.SurveyItemId);

            if (surveyItemResponse == null)
            {
                // SurveyItemPathUID joins the item id and the employee id with a hyphen; for
                // example, item 15 and employee 7 give "15-7".
                surveyItemResponse = new SurveyItemResponse
                {
                    SurveyItemId = surveyItem.SurveyItemId,
                    EmpId = surveyItem.EmpId,
                    SurveyItemPathUID = surveyItem.SurveyItemId + "-" + surveyItem.EmpId,
                    Lat = survey.Lat,
                    Long = survey.Long,
                    BatteryLevel = 0,
                    SurveyItemAnswer = "",
                    ImageList = "",
                    SurveyId = surveyItem.SurveyId,
                    SiteId = survey.LocId,
                    LocType = 1,
                    KalenderId = survey.KalenderUID,
                    Result = true,
                    Status = 0,
                    Locked = false,
                    Sync = false,
                    Email = "",
                    LastUpdate = survey.LastUpdate,
                    LastUpdateEmp = survey.LastUpdateEmp,
                    IsActive = surveyItem.IsActive,
                    Paused = false,
                    ModuleIds = 24
                };
                Helper.Connection.Insert(surveyItemResponse);
            }

            Helper.Connection.Update(surveyItemResponse);
            return surveyItemResponse;
        }
    }
}
