/*
 * Shows the employee's messages on a three-page ViewFlipper: a summary list with header rows per
 * message type, the conversation for a selected group with reply or acknowledge controls, and a
 * schedule detail page for messages tied to a schedule. Tapping a summary row stores its
 * GroupUniqueId and draws the conversation. Drawing the conversation marks incoming messages as
 * read. Replying or acknowledging saves a new local message, marks the group replied and returns
 * to the summary. A data sync is then requested through the host activity whenever unsynced
 * messages remain, and a finished DataSync task redraws both lists.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Interfaces;
using PellaTra.ListAdapters;
using PellaTra.Logic;
using PellaTra.Tasks;

namespace PellaTra.Fragments
{
    public class MainMessageFragment : FragmentBase, IFragmentCallback, ITaskCallback
    {
        /// <summary>
        /// Set in OnAttach from the host context; used to request message syncs after replies and
        /// on back navigation.
        /// </summary>
        private IParentCallback ParentCallback;
        /// <summary>
        /// Group of the conversation shown on the detail page; Guid.Empty until a summary row is
        /// tapped, and every detail query and reply is keyed by it.
        /// </summary>
        private Guid SelectedGroupUniqueId;

        /// <summary>
        /// Wires list clicks and buttons once per inflated view; the lists themselves are filled
        /// later in OnResume.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.message_main, container, false);

                var lstSummary = view.FindViewById<ListView>(Resource.Id.lstMessages);
                var btnDetailReply = view.FindViewById<Button>(Resource.Id.btnReply);
                var btnDetailAcknowledge = view.FindViewById<Button>(Resource.Id.btnAcknowledge);
                var lstDetail = view.FindViewById<ListView>(Resource.Id.lstMessageDetail);

                var btnSummaryMenu = view.FindViewById<ImageButton>(Resource.Id.btnSummaryMenu);

                lstSummary.ItemClick += SummaryList_ItemClick;
                btnDetailReply.Click += BtnDetailReply_Click;
                btnDetailAcknowledge.Click += BtnDetailAcknowledge_Click;
                lstDetail.ItemClick += DetailList_ItemClick;
                // The menu button casts Activity at click time, so it relies on the same host
                // interface that OnAttach already requires.
                btnSummaryMenu.Click += (s, e) => { ((IParentCallback) Activity).RequestShowOptionsMenu(); };

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.OnCreateView", ex);
                throw;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // The cast throws InvalidCastException if the host does not implement IParentCallback,
            // so only such activities can host this fragment.
            ParentCallback = (IParentCallback) context;
        }

        public override void OnResume()
        {
            try
            {
                base.OnResume();
                // Both lists are redrawn on every resume, so a conversation that was open stays
                // current after returning from another screen.
                DrawSummaryList();
                DrawDetailList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.OnResume", ex);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds the summary list from all messages for the current employee, returning quietly
        /// when there is no view, no employee or no list control.
        /// </summary>
        private void DrawSummaryList()
        {
            if (View == null) return;
            if (AlleriaApplication.Employee == null) return;

            //Get a handle on the relevant controls
            var lstMessages = View.FindViewById<ListView>(Resource.Id.lstMessages);

            if (lstMessages == null) return;

            var messages = DbLogic.GetMessages(AlleriaApplication.Employee.EmployeeId);

            // set the summary listing

            var lastType = string.Empty;
            var summaryList = new JavaList<Message>();

            foreach (var m in messages)
            {
                // A header row is inserted whenever the type name changes between consecutive
                // messages, so grouping depends on the order GetMessages returns. Types A, A, B
                // give: header A, A1, A2, header B, B1. A type that comes back later in the list
                // gets a second header.
                if (lastType != m.MessageTypeName)
                {
                    lastType = m.MessageTypeName;
                    // Header rows are marked by MessageId 0, which SummaryList_ItemClick uses to
                    // ignore taps on them.
                    var sumMessage = new Message {MessageId = 0, MessageTypeName = lastType};
                    summaryList.Add(sumMessage);
                }
                summaryList.Add(m);
            }

            var adapter = new MessageSummaryAdapter(Activity, summaryList);
            lstMessages.Adapter = adapter;

            //Clean up
            GC.Collect(0);
        }

        private void SummaryList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var alist = (ListView) sender;
                if (alist == null) return;

                var selected =
                    CommonLogic.ToNetObject<Message>(alist.Adapter.GetItem(e.Position));

                if (selected == null) return;
                // Header rows (MessageId 0) do not open a conversation.
                if (selected.MessageId == 0) return;

                SelectedGroupUniqueId = selected.GroupUniqueId;

                DrawDetailList();

                var flip = View.FindViewById<ViewFlipper>(Resource.Id.viewFlipper);
                // Moves from the summary page (child 0) to the conversation page (child 1).
                flip.ShowNext();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.SummaryList_Click", ex);
                throw;
            }
        }

        private void DetailList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var alist = (ListView) sender;

                var selected =
                    CommonLogic.ToNetObject<Message>(alist.Adapter.GetItem(e.Position));

                // Only messages with a RelatedRecordType, a RelatedRecordId other than 0 and a
                // type name not ending in "Ack" open the detail page; any other tap does nothing.
                if (selected.RelatedRecordType == null || !(selected.RelatedRecordId != 0 &&
                                                           !selected.MessageTypeName.EndsWith("Ack"))) return;

                var detailview = View.FindViewById<FrameLayout>(Resource.Id.svScheduleDetail);
                var lblMessageTitle = View.FindViewById<TextView>(Resource.Id.lblMessageTitle);

                lblMessageTitle.Text = selected.MessageTypeName;

                if (SharedLogic.SupportSchedules)
                {
                    // The record type is compared case-insensitively; only "schedule" records are
                    // handled, and only when schedules are supported.
                    if (selected.RelatedRecordType.ToLower() == "schedule" && selected.RelatedRecordId != null)
                    {
                        var schedule = DbLogic.GetSchedule(selected.RelatedRecordId.Value);
                        if (schedule == null)
                        {
                            //then try to find a deleted schedule instead
                            var deletedSchedule = DbLogic.GetScheduleDeleted(selected.RelatedRecordId.Value);
                            if (deletedSchedule == null) return;
                            lblMessageTitle.Text += Activity.GetText(Resource.String.message_deleted);
                            var tableBuilder = new ScheduleDetailTableBuilder(Activity);
                            tableBuilder.DrawTableDeleted(deletedSchedule, detailview);
                        }
                        else
                        {
                            var tableBuilder = new ScheduleDetailTableBuilder(Activity);
                            tableBuilder.DrawTable(schedule, detailview);
                        }
                        var flip = View.FindViewById<ViewFlipper>(Resource.Id.viewFlipper);
                        // Moves from the conversation (child 1) to the schedule detail page (child
                        // 2).
                        flip.ShowNext();
                    }
                }
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.DetailList_Click", ex);
                throw;
            }
        }

        /// <summary>
        /// Draws the conversation for SelectedGroupUniqueId and sets the reply controls according
        /// to the newest message. Nothing changes if the group has no messages, so the previous
        /// contents remain on screen.
        /// </summary>
        private void DrawDetailList()
        {
            if (View == null) return;
            if (AlleriaApplication.Employee == null) return;

            //Get a handle on the relevant controls
            var lstMessages = View.FindViewById<ListView>(Resource.Id.lstMessageDetail);

            if (lstMessages == null) return;

            var messages = DbLogic.GetMessagesByGroupUniqueId(SelectedGroupUniqueId);

            if (messages.Count == 0) return;

            var adapter = new MessageDetailAdapter(Activity, messages);
            lstMessages.Adapter = adapter;

            var hasResponded = false;
            // The newest message is taken as the last item returned, so this relies on the query
            // returning the group in ascending order.
            var latestMessage = messages.Last();
            var replytype = latestMessage.ReplyTypeId;

            // The employee counts as having responded if they sent the newest message or it
            // already has a RepliedAt time.
            if (latestMessage.SenderEmployeeId == AlleriaApplication.Employee.EmployeeId || latestMessage.RepliedAt != null) hasResponded = true;

            //can't reply to Ack's and if we've already responded ether by clicking on reply or just opening the message's details, don't reply again
            if (latestMessage.MessageTypeName.EndsWith("Ack"))
                replytype = 0;
            else if (hasResponded && replytype == 3) replytype = 0;
            else if (hasResponded && replytype == 2) replytype = 1;

            var lblTitle = View.FindViewById<TextView>(Resource.Id.lblMessageTitle);
            var txtResponse = View.FindViewById<EditText>(Resource.Id.txtReply);
            var btnReply = View.FindViewById<Button>(Resource.Id.btnReply);
            var btnAcknowledge = View.FindViewById<Button>(Resource.Id.btnAcknowledge);

            // The title comes from the first message while the reply type comes from the last, so
            // the two can differ once acknowledgements are added to the group.
            lblTitle.Text = messages[0].MessageTypeName;
            txtResponse.Text = "";
            
            switch (replytype)
            {
                case 0: //no-response
                    txtResponse.Visibility = ViewStates.Gone;
                    btnReply.Visibility = ViewStates.Invisible;
                    btnAcknowledge.Visibility = ViewStates.Gone;
                    break;
                case 1: //needs-response
                    txtResponse.Visibility = ViewStates.Visible;
                    txtResponse.SetHint(Resource.String.prompt_message_required);
                    btnReply.Visibility = ViewStates.Visible;
                    btnAcknowledge.Visibility = ViewStates.Gone;
                    break;
                case 2: //optional-response
                    txtResponse.Visibility = ViewStates.Visible;
                    txtResponse.SetHint(Resource.String.prompt_message_optional);
                    btnReply.Visibility = ViewStates.Visible;
                    btnAcknowledge.Visibility = ViewStates.Gone;
                    break;
                case 3: // acknowledgement-required
                    txtResponse.Visibility = ViewStates.Gone;
                    btnReply.Visibility = ViewStates.Invisible;
                    btnAcknowledge.Visibility = ViewStates.Visible;
                    break;
            }

            // Opening a conversation stamps ReadAt on every unread message the employee did not
            // send and flags it unsynced. Only a later sync sends it.
            foreach (var mesg in messages)
            {
                if (mesg.ReadAt == null && (mesg.SenderEmployeeId != AlleriaApplication.Employee.EmployeeId))
                {
                    mesg.ReadAt = CommonLogic.Fixed(DateTime.Now);
                    mesg.IsInSync = false;
                    DbLogic.SaveMessage(mesg);
                }
            }
        }

        /// <summary>
        /// Shared ending for reply and acknowledge: stamps RepliedAt, and ReadAt where missing, on
        /// every incoming unreplied message in the group. It then redraws the summary, steps back
        /// one page and requests a message sync if anything is unsynced.
        /// </summary>
        private void UpdateRepliedToAndReturn()
        {
            var messages = DbLogic.GetMessagesByGroupUniqueId(SelectedGroupUniqueId);

            foreach (var mesg in messages)
            {
                if (mesg.RepliedAt == null && (mesg.SenderEmployeeId != AlleriaApplication.Employee.EmployeeId))
                {
                    if (mesg.ReadAt == null) mesg.ReadAt = CommonLogic.Fixed(DateTime.Now);
                    mesg.RepliedAt = CommonLogic.Fixed(DateTime.Now);
                    mesg.IsInSync = false;
                    DbLogic.SaveMessage(mesg);
                }
            }

            DrawSummaryList();

            var flip = View.FindViewById<ViewFlipper>(Resource.Id.viewFlipper);
            // Called from the conversation page, so ShowPrevious returns to the summary list.
            flip.ShowPrevious();

            if (DbLogic.GetUnSyncedMessages().Count != 0) ParentCallback.RequestSync(DataSyncFlags.Messages);
        }

        private void BtnDetailReply_Click(object sender, EventArgs e)
        {
            try
            {
                var txtResponse = View.FindViewById<EditText>(Resource.Id.txtReply);
                // Blank or whitespace-only replies are ignored without feedback.
                if (string.IsNullOrWhiteSpace(txtResponse.Text)) return;

                // The first message returned for the group supplies the recipient, site and type
                // name of the reply.
                var lastMessage = DbLogic.GetMessagesByGroupUniqueId(SelectedGroupUniqueId).First();

                var newMessage = new Message
                {
                    GroupUniqueId = lastMessage.GroupUniqueId,
                    IsInSync = false,
                    CreatedAt = DateTime.UtcNow,
                    MessageTypeName = lastMessage.MessageTypeName
                };

                // Replies go back to the other party. If that first message came from someone
                // else, it goes to its sender; otherwise it goes to its receiver.
                if (lastMessage.SenderEmployeeId != AlleriaApplication.Employee.EmployeeId)
                    newMessage.ReceiverEmployeeId = lastMessage.SenderEmployeeId;
                else
                    newMessage.ReceiverEmployeeId = lastMessage.ReceiverEmployeeId;

                newMessage.SiteId = lastMessage.SiteId;
                // A reply is saved with ReplyTypeId 1, so the other party sees a needs-response
                // message.
                newMessage.ReplyTypeId = 1;
                newMessage.SenderEmployeeId = AlleriaApplication.Employee.EmployeeId;
                newMessage.Text = txtResponse.Text;
                newMessage.SenderName = AlleriaApplication.Employee.EmployeeName;

                // The new message is saved with IsInSync false, which makes it count in
                // GetUnSyncedMessages and triggers the sync request in UpdateRepliedToAndReturn.
                DbLogic.SaveMessage(newMessage);

                UpdateRepliedToAndReturn();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.BtnDetailReply_Click", ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one has no try/catch, so exceptions propagate without
        /// being logged.
        /// </summary>
        private void BtnDetailAcknowledge_Click(object sender, EventArgs e)
        {
            var lastMessage = DbLogic.GetMessagesByGroupUniqueId(SelectedGroupUniqueId).First();

            var newMessage = new Message
            {
                GroupUniqueId = lastMessage.GroupUniqueId,
                IsInSync = false,
                CreatedAt = DateTime.UtcNow,
                MessageTypeName = lastMessage.MessageTypeName + " Ack"
            };

            if (lastMessage.SenderEmployeeId != AlleriaApplication.Employee.EmployeeId)
                newMessage.ReceiverEmployeeId = lastMessage.SenderEmployeeId;
            else
                newMessage.ReceiverEmployeeId = lastMessage.ReceiverEmployeeId;

            newMessage.SiteId = lastMessage.SiteId;
            newMessage.ReplyTypeId = 1;
            newMessage.SenderEmployeeId = AlleriaApplication.Employee.EmployeeId;
            // The related record is copied so the acknowledgement stays linked to the same
            // schedule as the message it answers.
            newMessage.RelatedRecordType = lastMessage.RelatedRecordType;
            newMessage.RelatedRecordId = lastMessage.RelatedRecordId;
            newMessage.Text = "Acknowledged";
            newMessage.SenderName = AlleriaApplication.Employee.EmployeeName;

            DbLogic.SaveMessage(newMessage);

            UpdateRepliedToAndReturn();
        }

        /// <summary>
        /// Returns true only on the summary page or for an unknown page index. Otherwise it handles
        /// the press by stepping back one page and returns false.
        /// </summary>
        public override bool OnShortBackPress()
        {
            try
            {
                var flip = View.FindViewById<ViewFlipper>(Resource.Id.viewFlipper);
                switch (flip.DisplayedChild)
                {
                    case 0:
                        //Exit
                        return true;
                    case 1:
                        // Leaving the conversation redraws the summary so read state is updated,
                        // and syncs any read stamps saved by DrawDetailList.
                        DrawSummaryList();
                        flip.ShowPrevious();
                        if (DbLogic.GetUnSyncedMessages().Count != 0) ParentCallback.RequestSync(DataSyncFlags.Messages);
                        return false;
                    case 2:
                        flip.ShowPrevious();
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.OnShortBackPress", ex);
                throw;
            }
        }

        /// <summary>
        /// Unwinds in one call: from the schedule detail page to the conversation, then from the
        /// conversation to the summary. It always returns true.
        /// </summary>
        public override bool OnLongBackPress(bool IsFirstFragment)
        {
            try
            {
                var flip = View.FindViewById<ViewFlipper>(Resource.Id.viewFlipper);
                if (flip.DisplayedChild == 2)
                {
                    flip.ShowPrevious();
                }
                if (flip.DisplayedChild == 1)
                {
                    DrawSummaryList();
                    flip.ShowPrevious();
                    if (DbLogic.GetUnSyncedMessages().Count !=
                        0) ParentCallback.RequestSync(DataSyncFlags.Messages);
                }
                return true;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.OnLongBackPress", ex);
                throw;
            }
        }

        public void TaskStarted(TaskEnum taskEnum)
        {
        }

        //
        // AsyncTask Callbacks
        //
        public void TaskCompleted(TaskEnum taskEnum, string result)
        {
            try
            {
                // Only a finished data sync redraws; other task completions are ignored.
                if (taskEnum != TaskEnum.DataSync) return;
                DrawSummaryList();
                DrawDetailList();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.TaskCompleted", ex);
                throw;
            }
        }

        public void OnFocus()
        {
        }

        public void OnBlur()
        {
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            try
            {
                //Add to options menu
                var item = menu.Add(0, (int) MainMenuEnum.MnuRefresh, 1, Resource.String.title_menu_refresh);
                item.SetIcon(Android.Resource.Drawable.IcMenuRotate);
                item = menu.Add(0, (int) MainMenuEnum.MnuCallCenter, 2, Resource.String.title_menu_callcenter);
                item.SetIcon(Android.Resource.Drawable.IcMenuEdit);
                item = menu.Add(0, (int) MainMenuEnum.MnuHelpdesk, 3, Resource.String.title_menu_helpdesk);
                item.SetIcon(Android.Resource.Drawable.IcMenuCall);
                // The helpdesk item is still added but disabled when no helpdesk number is
                // configured.
                if (string.IsNullOrEmpty(SharedLogic.HelpdeskNumber))
                {
                    item.SetEnabled(false);
                }
                
                item = menu.Add(0, (int) MainMenuEnum.MnuLogout, 4, Resource.String.title_menu_logout);
                item.SetIcon(Android.Resource.Drawable.IcMenuPreferences);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "MainMessageFragment.OnCreateOptionsMenu", ex);
                throw;
            }

            // Runs after the items are added and is skipped if adding them throws, because the
            // catch rethrows.
            base.OnCreateOptionsMenu(menu, inflater);
        }
    }
}
