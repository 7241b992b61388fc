/*
 * Reads and writes local SQLite rows for messages, NFC tags, expenses, expense types and
 * excursions through the shared Helper.Connection, and merges batches of incoming data into them.
 * Lists are wrapped in Android JavaList objects. The three Sync methods share one pattern: open a
 * transaction point, convert every incoming item, insert, update or delete per item, commit, then
 * pass the highest rvno seen to SetLast. SetLast stores that number in a company setting named by
 * the resource argument only when it exceeds the stored value. The GetUnSynced methods return rows
 * with IsInSync false, and merged incoming rows are saved with IsInSync true.
 */
using Android.App;
using Android.Content;
using PellaTra.Db;
using PellaTra.Helpers;
using Newtonsoft.Json;
using Shared.Api;
using SQLite;
using System.Globalization;
using System;
using System.Linq;
using System.Threading;

namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        public static Android.Runtime.JavaList< Message> GetMessagesByGroupUniqueId(Guid groupUniqueId)
		{
            // Only messages of the group where the logged-in employee is sender or receiver are
            // returned, oldest CreatedAt first.
            return new Android.Runtime.JavaList<Message>(Helper.Connection.Table<Message>().Where(p => p.GroupUniqueId == groupUniqueId && (p.SenderEmployeeId == AlleriaApplication.Employee.EmployeeId || p.ReceiverEmployeeId == AlleriaApplication.Employee.EmployeeId)).OrderBy(p => p.CreatedAt));
        }

        public static void SaveMessage(Message myMessage)
		{
            // A new record carries MessageId 0 and is inserted first. Update then runs for new and
            // existing records alike, so an existing record is written only by Update.
            if (myMessage.MessageId == 0)
                Helper.Connection.Insert(myMessage);
            Helper.Connection.Update(myMessage);
        }

        public static Android.Runtime.JavaList< Message> GetUnSyncedMessages()
		{
            return new Android.Runtime.JavaList<Message>(Helper.Connection.Table<Message>().Where(p => p.IsInSync == false).OrderBy(p=>p.MessageId));
		}

        public static void SyncMessages(Android.Runtime.JavaList< MessageData> myData, CancellationToken token, string resource)
        {
            // last tracks the highest rvno among processed items and stays NoLatestRv when none
            // raise it, in which case SetLast writes nothing. A null or empty batch returns before
            // SetLast is reached.
            long last = NoLatestRv;
            if (myData == null || myData.Count == 0)
                return;
            try
            {
                // Every insert, update and delete below happens inside this transaction point, so
                // a thrown exception undoes the whole batch in the finally block.
                Helper.Connection.SaveTransactionPoint();
                // Items that ParsingHelper cannot convert are logged and filtered out, so one
                // malformed item does not abort the batch. Such an item then finds no match below
                // and, unless deleted, gets a fresh Message holding only its RemoteId before its
                // fields are copied.
                var eTrackerRecs = myData.Select(f =>
                {
                    try
                    {
                        return ParsingHelper.MessageDataToMessage(f);
                    }
                    catch (Exception ex)
                    {
                        SharedLogic.LogException(AlleriaApplication.Employee, "DbLogic.SyncMessages", ex);

                        return null;
                    }
                }).Where(myRec => myRec != null).ToList();

                foreach (var myItem in myData)
                {
                    // Cancellation stops the loop but still falls through to Commit, so items
                    // processed so far are kept and last covers only them. For rvno 5, 9, 7 with a
                    // cancel before the third item, last is 9.
                    if (token.IsCancellationRequested) break;
                    if (last < myItem.rvno)
                        last = myItem.rvno;

                    // The match is looked up by RemoteId among the converted incoming records, not
                    // in the local table.
                    var myNewItem = eTrackerRecs.FirstOrDefault(p => p.RemoteId == myItem.id);
                    if (myNewItem == null)
                    {
                        // A deleted item with no match is skipped, so nothing is inserted only to
                        // be removed.
                        if (myItem.isdeleted) continue;
                        myNewItem = new Message() { RemoteId = myItem.id };
                        Helper.Connection.Insert(myNewItem);
                    }
                    if (myItem.isdeleted)
                        Helper.Connection.Delete(myNewItem);
                    else
					{
                        myNewItem.GroupUniqueId = myItem.groupuniqueid;
                        myNewItem.MessageTypeName = myItem.messagetypename;
                        myNewItem.ReplyTypeId = myItem.replytypeid;
                        myNewItem.SenderEmployeeId = myItem.senderpeopleid;
                        myNewItem.ReceiverEmployeeId = myItem.receiverpeopleid;
                        myNewItem.SiteId = myItem.siteid;
                        myNewItem.Text = myItem.text;
                        myNewItem.RelatedRecordId = myItem.relatedrecordid;
                        myNewItem.RelatedRecordType = myItem.relatedrecordtype;
                        myNewItem.CreatedAt = CommonLogic.ParseDate(myItem.createdatdatetime);
						myNewItem.ReadAt = CommonLogic.TryParseDate(myItem.readatdatetime);
						myNewItem.RepliedAt = CommonLogic.TryParseDate(myItem.repliedatdatetime);
                        // Marking the row in sync keeps it out of GetUnSyncedMessages.
                        myNewItem.IsInSync = true;
                        myNewItem.RvNo = myItem.rvno;
                        myNewItem.SenderName = myItem.sendername;
                        Helper.Connection.Update(myNewItem);
                    }
                }
                Helper.Connection.Commit();
            }
            finally
            {
                // IsInTransaction is still true here only when Commit was not reached because an
                // exception was thrown. The rollback discards the batch and the exception
                // propagates, so SetLast below runs only after a successful commit.
                if (Helper.Connection.IsInTransaction)
                    Helper.Connection.Rollback();
            }
            SetLast(resource, last);
        }

        public static Android.Runtime.JavaList< NfcTag> GetUnSyncedNfcTags()
		{
            // No ordering is applied here, unlike the unsynced messages and expenses.
            return new Android.Runtime.JavaList<NfcTag>(Helper.Connection.Table<NfcTag>().Where(p => p.IsInSync == false));
        }

        public static void SaveNfcTag(NfcTag myTag)
				{
            // Same insert-then-update pattern as SaveMessage, keyed on NfcTagId 0.
            if (myTag.NfcTagId == 0)
                Helper.Connection.Insert(myTag);
            Helper.Connection.Update(myTag);
        }

        public static void DeleteOldNfcTag() {

            // Synced tags are loaded into a list first and then deleted one at a time; unsynced
            // tags are left in place.
            var nfcTags = Helper.Connection.Table<NfcTag>().Where(x => x.IsInSync).ToList ();
            foreach (var nfcTag in nfcTags) {
                Helper.Connection.Delete (nfcTag);
            }

        }

        public static Expense GetExpense(int expenseId)
				{
            // Returns null when no expense has this id.
            return Helper.Connection.Table<Expense>().FirstOrDefault(p => p.ExpenseId == expenseId);
		}

        public static Android.Runtime.JavaList< Expense> GetExpenses(long employeeId)
				{
            // ToList runs the employee filter in SQLite and the sort in memory: Status ascending,
            // then Date newest first within a status. For statuses 1, 0, 1 the status 0 row comes
            // first.
            return new Android.Runtime.JavaList<Expense>(Helper.Connection.Table<Expense>().Where(p => p.EmployeeId == employeeId).ToList().OrderBy(p => p.Status).ThenByDescending(p => p.Date));
		}

        public static void SaveExpense(Expense myExpense)
				{
            if (myExpense.ExpenseId == 0)
                Helper.Connection.Insert(myExpense);
            Helper.Connection.Update(myExpense);
        }

        public static void DeleteExpense(Expense myExpense)
				{
            // A null expense is ignored instead of being passed to Delete.
            if (myExpense == null) return;
            Helper.Connection.Delete(myExpense);
		}

        public static Android.Runtime.JavaList< Expense> GetUnSyncedExpenses()
		{
            // Besides IsInSync false, Status must be greater than 0, so expenses with Status 0 or
            // below are never returned here. Results are ordered by ExpenseId.
            return new Android.Runtime.JavaList<Expense>(Helper.Connection.Table<Expense>().Where(p => p.IsInSync == false && p.Status>0).OrderBy(p => p.ExpenseId));
		}

        public static void SyncExpenses(Android.Runtime.JavaList< ExpenseData> myData, CancellationToken token, string resource)
        {
            long last = NoLatestRv;
            if (myData == null || myData.Count == 0)
                return;
            try
            {
                // Same transaction, conversion and per-item merge as SyncMessages, with expenses
                // matched by RemoteId.
                Helper.Connection.SaveTransactionPoint();
                var eTrackerRecs = myData.Select(f =>
                {
                    try
                    {
                        return ParsingHelper.ExpenseDataToExpense(f);
                    }
                    catch (Exception ex)
                    {
                        SharedLogic.LogException(AlleriaApplication.Employee, "DbLogic.SyncExpenses", ex);
                        
                        return null;
                    }
                }).Where(myRec => myRec != null).ToList();

                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested) break;
                    if (last < myItem.rvno)
                        last = myItem.rvno;

                    var myNewItem = eTrackerRecs.FirstOrDefault(p => p.RemoteId == myItem.id);
                    if (myNewItem == null)
                    {
                        if (myItem.isdeleted) continue;
                        myNewItem = new Expense() { RemoteId = myItem.id };
                        Helper.Connection.Insert(myNewItem);
                    }
                    if (myItem.isdeleted)
                        Helper.Connection.Delete(myNewItem);
                    else
                    {
                        myNewItem.Date = CommonLogic.ParseDate(myItem.datetime);
                        myNewItem.EmployeeId = myItem.peopleid;
                        myNewItem.ExpenseTypeId = myItem.expensetypeid;
                        myNewItem.Status = myItem.status;
                        myNewItem.StatusDate = CommonLogic.TryParseDate(myItem.statusdatetime);
                        myNewItem.SiteId = myItem.siteid;
                        myNewItem.Value = myItem.value;
                        myNewItem.Notes = myItem.notes;
                        // Setting IsInSync true keeps the row out of GetUnSyncedExpenses.
                        myNewItem.IsInSync = true;
                        myNewItem.RvNo = myItem.rvno;
                        Helper.Connection.Update(myNewItem);
                    }
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction)
                    Helper.Connection.Rollback();
            }
            SetLast(resource, last);
        }

        public static ExpenseType GetExpenseType(long expenseTypeId)
        {
            // Returns null when no type has this id.
            return Helper.Connection.Table<ExpenseType>().FirstOrDefault(p => p.ExpenseTypeId == expenseTypeId);
        }

        public static ExpenseType GetExpenseTypeByText(string text)
        {
            // Exact match on Description. With several types sharing a description the first
            // returned row wins, and null comes back when none matches.
            return Helper.Connection.Table<ExpenseType>().FirstOrDefault(p => p.Description == text);
        }

        public static Android.Runtime.JavaList< ExpenseType> GetExpenseTypes()
		{
            // Inactive types are left out of this list, though GetExpenseType and
            // GetExpenseTypeByText still find them.
            return new Android.Runtime.JavaList<ExpenseType>(Helper.Connection.Table<ExpenseType>().Where(p => p.IsActive).OrderBy(p => p.Description));
		}

        public static void SyncExpenseTypes(Android.Runtime.JavaList< ExpenseTypeData> myData, CancellationToken token, string resource)
        {
            long last = NoLatestRv;
            if (myData == null || myData.Count == 0)
                return;
            try
            {
                Helper.Connection.SaveTransactionPoint();
                // Conversion failures are logged under DbLogic.SyncExpenseTypes and dropped, as in
                // the other Sync methods.
                var eTrackerRecs = myData.Select(f =>
                {
                    try
                    {
                        return ParsingHelper.ExpenseTypeDataToExpenseType(f);
                    }
                    catch (Exception ex)
                    {
                        SharedLogic.LogException(AlleriaApplication.Employee, "DbLogic.SyncExpenseTypes", ex);

                        return null;
                    }
                }).Where(myRec => myRec != null).ToList();

                foreach (var myItem in myData)
                {
                    if (token.IsCancellationRequested) break;
                    if (last < myItem.rvno)
                        last = myItem.rvno;

                    // Unlike messages and expenses, expense types are matched on ExpenseTypeId
                    // itself, and a new row stores the incoming id directly as its ExpenseTypeId.
                    var myNewItem = eTrackerRecs.FirstOrDefault(p => p.ExpenseTypeId == myItem.id);
                    if (myNewItem == null)
                    {
                        if (myItem.isdeleted) continue;
                        myNewItem = new ExpenseType() { ExpenseTypeId = myItem.id };
                        Helper.Connection.Insert(myNewItem);
                    }
                    if (myItem.isdeleted)
                        Helper.Connection.Delete(myNewItem);
                    else
                    {
                        // A type arriving with isactive false is kept and updated, and
                        // GetExpenseTypes then leaves it out.
                        myNewItem.IsActive = myItem.isactive;
                        myNewItem.Description = myItem.description;
                        myNewItem.RvNo = myItem.rvno;
                        Helper.Connection.Update(myNewItem);
                    }
                }
                Helper.Connection.Commit();
            }
            finally
            {
                if (Helper.Connection.IsInTransaction)
                    Helper.Connection.Rollback();
            }
            SetLast(resource, last);
        }

        static void SetLast(string resource, long last)
        {
            // last equal to NoLatestRv means no processed item raised it, so nothing is written.
            if (last == NoLatestRv) return;
            // The stored value only moves forward. With 12 stored, a last of 9 writes nothing,
            // while a last of 15 sets the setting to "15", formatted in invariant culture.
            var lastSynced = GetCompanySetting<long>(resource, NoLatestRv);
            if (last > lastSynced)
                SetCompanySetting(resource, last.ToString(CultureInfo.InvariantCulture));
        }

        public static Excursion GetExcursion(int excursionId)
				{
            // Returns null when no excursion has this id.
            return Helper.Connection.Table<Excursion>().FirstOrDefault(p => p.ExcursionId == excursionId);
		}
	}
}
