/*
 * Keeps the local SQLite tables for extra time data, their definitions and option lists, and
 * messages in step with records received from the server, and answers the UI's lookups on those
 * tables. The two Sync methods share one pattern. They run inside a transaction, stop early on
 * cancellation, and record the highest row version they saw through SetLast so the next sync can
 * resume from it. GetTimeXDefs picks the definitions that apply to a person, a site and a screen.
 * DeleteOldTimeX removes synced values whose Time row is gone.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Helpers;
using Shared.Api;
using static PellaTra.Logic.SharedLogic;
using System;
using System.Linq;
using System.Threading;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static TimeX GetTimeX(int timeId, long timeXDefId, short dataInOut)
        {
            // Returns null when no row matches all three keys, so callers must handle a value that
            // has not been recorded yet.
            return Helper.Connection.Table<TimeX>().FirstOrDefault(p => p.TimeId == timeId && p.TimeXDefId == timeXDefId && p.DataInOut == dataInOut);
        }

        public static void SaveTimeX(TimeX myTimeX)
        {
            // A zero key marks a row not yet stored; it is inserted first, and the Update below
            // then runs for new and existing rows alike.
            if (myTimeX.TimeXId == 0)
            {
                Helper.Connection.Insert(myTimeX);
            }
            Helper.Connection.Update(myTimeX);
        }

        public static JavaList<TimeX> GetUnSyncedTimeX()
        {
            // Rows flagged as not in sync are the local changes still waiting to be uploaded.
            return new JavaList<TimeX>(Helper.Connection.Table<TimeX>().Where(p => p.IsInSync == false));
        }

        public static void SyncTimeX(JavaList<TimeXData> data, CancellationToken token, string resource)
        {
            // Starts from NoLatestRv so that SetLast receives the highest rvno actually processed;
            // if the loop is cancelled, only versions seen before the break count.
            var myLast = NoLatestRv;
            if (data != null && data.Count != 0)
            {
                try
                {
                    // Everything up to Commit is one unit: if any step throws, the finally block
                    // rolls it all back and SetLast is skipped.
                    Helper.Connection.SaveTransactionPoint();

                    // The incoming items are converted once, and converted records that come back
                    // null are dropped before the loop searches them by RemoteId.
                    var mySource = data
                        .Select(item => item.ToDb())
                        .Where(item => item != null)
                        .ToList();

                    foreach (var item in data)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            if (myLast < item.rvno)
                            {
                                myLast = item.rvno;
                            }

                            var myResult = mySource.FirstOrDefault(p => p.RemoteId == item.id);
                            // With no converted record for this remote id, an empty row carrying
                            // only RemoteId is inserted so that it has a local key before the
                            // fields are filled.
                            if (myResult == null)
                            {
                                myResult = new TimeX
                                {
                                    RemoteId = item.id
                                };
                                Helper.Connection.Insert(myResult);
                            }

                            var myTime = GetAll<Time>().FirstOrDefault(t => t.RemoteId == item.transactionid);
                            // Fields are copied and the row saved only when the parent Time has
                            // already been synced locally; otherwise this item's values are not
                            // copied.
                            if (myTime != null)
                            {
                                myResult.TimeId = myTime.TimeId;
                                myResult.TimeXDefId = item.extradataitemid;
                                myResult.TimeXDefListId = item.extradatalistid;
                                myResult.DataCode = item.datacode;
                                myResult.DataValue = item.datavalue;
                                myResult.DataInOut = item.datainout;
                                myResult.IsInSync = true;
                                myResult.RvNo = item.rvno;

                                // The excursion link is optional: when no matching Excursion
                                // exists, ExcursionId keeps whatever value it already had.
                                var myExcursion = GetAll<Excursion>().FirstOrDefault(e => e.RemoteId == item.excursionid);
                                if (myExcursion != null)
                                {
                                    myResult.ExcursionId = myExcursion.ExcursionId;
                                }

                                Helper.Connection.Update(myResult);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    Helper.Connection.Commit();
                }
                finally
                {
                    // Still being in a transaction here means Commit was never reached, which
                    // happens only when an exception was thrown.
                    if (Helper.Connection.IsInTransaction)
                    {
                        Helper.Connection.Rollback();
                    }
                }

                SetLast(resource, myLast);
            }
        }

        public static void DeleteOldTimeX()
        {
            // ToList materializes the candidates before any Delete runs, and only synced rows are
            // checked, so unsent local values are never removed here.
            foreach (var timex in Helper.Connection.Table<TimeX>().Where(p => p.IsInSync == true).ToList()
                .Select(myItem => new { myItem, myTime = GetTime(myItem.TimeId) })
                .Where(b => b.myTime == null)
                .Select(b => b.myItem))
            {
                Helper.Connection.Delete(timex);
            }
        }

        public static JavaList<TimeXDef> GetTimeXDefs(TimeXDefFilterEnum timeXDefFilter, Guid? siteUniqueId, Guid peopleUniqueId)
        {
            // Sorted by DataOrder up front, so the result keeps the display order and the loop
            // only has to filter.
            var timeXDefs = Helper.Connection.Table<TimeXDef>().OrderBy(p => p.DataOrder).ToList();

            var myResult = new JavaList<TimeXDef>();
            foreach (var item in timeXDefs)
            {
                // A definition with no person or site applies to everyone. A site-specific one
                // needs a matching non-null siteUniqueId; for example, a definition tied to site X
                // is excluded when siteUniqueId is null.
                if ((item.PeopleUniqueId == null || item.PeopleUniqueId == peopleUniqueId) && (item.SiteUniqueId == null || (siteUniqueId != null && item.SiteUniqueId == siteUniqueId)))
                {
                    // Definitions whose label begins with CALCULATED, in any letter case, are
                    // never returned.
                    if (!item.DataLabel.StartsWith("CALCULATED", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The continue statements skip to the next definition; any filter value
                        // not listed here lets every remaining definition through.
                        switch (timeXDefFilter)
                        {
                            case TimeXDefFilterEnum.ShowOnLogIn:
                                if (!item.ShowOnLogIn)
                                {
                                    continue;
                                }
                                break;
                            case TimeXDefFilterEnum.ShowOnLogOut:
                                if (!item.ShowOnLogOut)
                                {
                                    continue;
                                }
                                break;
                            case TimeXDefFilterEnum.ShowOnExcursion:
                                if (!item.ShowOnExcursion)
                                {
                                    continue;
                                }
                                break;
                        }
                        myResult.Add(item);
                    }
                }
            }

            return myResult;
        }

        public static JavaList<TimeXDefList> GetTimeXDefLists(long timeXDefId)
        {
            return new JavaList<TimeXDefList>(Helper.Connection.Table<TimeXDefList>().Where(p => p.TimeXDefId == timeXDefId));
        }

        public static TimeXDefList GetTimeXDefListByText(long timeXDefId, string text)
        {
            // First throws InvalidOperationException when no option has this exact text, unlike
            // the FirstOrDefault lookups elsewhere.
            return Helper.Connection.Table<TimeXDefList>().First(p => p.TimeXDefId == timeXDefId && p.Text == text);
        }

        public static void SyncTimeXDefs(JavaList<TimeXDefData> myData, CancellationToken token, string resource)
        {
            var myLast = NoLatestRv;

            if (myData != null && myData.Count != 0)
            {
                try
                {
                    Helper.Connection.SaveTransactionPoint();

                    var mySource = myData
                        .Select(myItem => myItem.ToDb())
                        .Where(myRec => myRec != null)
                        .ToList();

                    foreach (var myItem in myData)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            if (myLast < myItem.rvno)
                            {
                                myLast = myItem.rvno;
                            }

                            // Matching is done against the converted incoming records by
                            // TimeXDefId, which is taken directly from the server id.
                            var myResult = mySource.FirstOrDefault(p => p.TimeXDefId == myItem.id);
                            if (myResult == null)
                            {
                                // A deletion for a definition that has no record is simply
                                // skipped, and no empty row is created for it.
                                if (myItem.isdeleted)
                                {
                                    continue;
                                }

                                myResult = new TimeXDef { TimeXDefId = myItem.id };
                                Helper.Connection.Insert(myResult);
                            }

                            if (myItem.isdeleted)
                            {
                                // Deleting a definition also deletes its option lists, so no
                                // orphaned list rows remain.
                                Helper.Connection.Delete(myResult);
                                foreach (var list in GetTimeXDefLists(myResult.TimeXDefId))
                                {
                                    Helper.Connection.Delete(list);
                                }
                                continue;
                            }

                            myResult.DataLabel = myItem.datalabel;
                            myResult.DataPrompt = myItem.dataprompt;
                            myResult.DataOrder = myItem.dataorder;
                            myResult.DataType = myItem.datatype;
                            myResult.MaxValue = myItem.maxvalue;
                            myResult.MinValue = myItem.minvalue;
                            myResult.ListPromptForValue = myItem.listpromptforvalue;
                            myResult.ListPromptText = myItem.listprompttext;
                            if (myItem.peopleuniqueid != null)
                            {
                                // new Guid throws FormatException on a malformed string, and that
                                // exception rolls back the whole batch.
                                myResult.PeopleUniqueId = new Guid(myItem.peopleuniqueid);
                            }
                            else
                            {
                                myResult.PeopleUniqueId = null;
                            }
                            myResult.RvNo = myItem.rvno;
                            myResult.ShowOnLogIn = myItem.showonlogin;
                            myResult.ShowOnLogOut = myItem.showonlogout;
                            myResult.ShowOnExcursion = myItem.showonexcursion;
                            if (myItem.siteuniqueid != null)
                            {
                                myResult.SiteUniqueId = new Guid(myItem.siteuniqueid);
                            }
                            else
                            {
                                myResult.SiteUniqueId = null;
                            }

                            Helper.Connection.Update(myResult);

                            // Option lists are replaced, not merged: every existing row for the
                            // definition is deleted and the incoming list is inserted fresh. A
                            // null list therefore leaves the definition with no options.
                            foreach (var list in GetTimeXDefLists(myResult.TimeXDefId))
                            {
                                Helper.Connection.Delete(list);
                            }
                            if (myItem.list != null)
                            {
                                foreach (var list in myItem.list)
                                {
                                    // The list row keeps the server's id as its key and links to
                                    // the definition through the server id.
                                    var myDef = new TimeXDefList { TimeXDefListId = list.id, TimeXDefId = myItem.id, Text = list.description, Value = list.code };
                                    Helper.Connection.Insert(myDef);
                                    Helper.Connection.Update(myDef);
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    Helper.Connection.Commit();
                }
                finally
                {
                    if (Helper.Connection.IsInTransaction)
                    {
                        Helper.Connection.Rollback();
                    }
                }

                SetLast(resource, myLast);
            }
        }

        public static Message GetMessage(int messageId)
        {
            return Helper.Connection.Table<Message>().FirstOrDefault(p => p.MessageId == messageId);
        }

        public static JavaList<Message> GetMessages(long? employeeId)
        {
            // Only messages created in the last three months of local time are returned.
            var cutoffDate = DateTime.Now.AddMonths(-3);
            var mylst = Helper.Connection.Table<Message>()
                .Where(p => (p.SenderEmployeeId == employeeId || p.ReceiverEmployeeId == employeeId) && p.CreatedAt > cutoffDate)
                .ToList()
                .OrderBy(p => p.MessageTypeName).ThenByDescending(p => p.CreatedAt);

            var myList = new JavaList<Message>();
            foreach (var myResult in mylst)
            {
                // Keeps only the first message met for each GroupUniqueId, so a conversation
                // appears once. If all of a group's messages share one type, the one kept is the
                // newest.
                if (!myList.Any(p => p.GroupUniqueId == myResult.GroupUniqueId))
                {
                    myList.Add(myResult);
                }
            }

            return new JavaList<Message>(myList);
        }
    }
}
