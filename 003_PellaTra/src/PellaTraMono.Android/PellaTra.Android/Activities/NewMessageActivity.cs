/*
 * Lets the logged-in employee type a free-text message. BtnSend_Click stores it locally and then
 * requests a message sync, and Cancel just closes the screen.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Db;
using PellaTra.Logic;
using System;

namespace PellaTra.Activities
{
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class NewMessageActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                this.SetContentView(Resource.Layout.frmsend);

                var btnSend = FindViewById<Button>(Resource.Id.buttonSend);
                var btnCancel = FindViewById<Button>(Resource.Id.buttonCancel);
                var txtMessage = FindViewById<EditText>(Resource.Id.textMessageText);

                // Events
                btnSend.Click += BtnSend_Click;
                btnCancel.Click += BtnCancel_Click;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "NewMessageActivity.OnCreate", ex);
                throw;
            }
        }

        private void EditText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
        }

        private void BtnSend_Click(object sender, System.EventArgs e)
        {
            try
            {
                var txtMessage = FindViewById<EditText>(Resource.Id.textMessageText);
                //  Don;t send empty messages
                if (!string.IsNullOrWhiteSpace(txtMessage.Text))
                {
                    Message message = new Message();
                    // Each message gets a fresh group id and starts as not in sync. Receiver and
                    // site are left at 0 and the reply type is Admin. The sender id and name come
                    // from the current employee.
                    message.GroupUniqueId = Guid.NewGuid();
                    message.IsInSync = false;
                    message.CreatedAt = DateTime.UtcNow;
                    message.MessageTypeName = GetText(Resource.String.newmessages_typetext_client);
                    message.ReceiverEmployeeId = 0;
                    message.SiteId = 0;
                    message.ReplyTypeId = (int)ReplyTypeEnum.Admin;
                    message.SenderEmployeeId = AlleriaApplication.Employee.EmployeeId;
                    message.Text = txtMessage.Text;
                    message.SenderName = AlleriaApplication.Employee.EmployeeName;

                    // Saving comes before the sync request, so the new message is stored before
                    // the Messages sync is requested.
                    DbLogic.SaveMessage(message);
                    RequestSync(Tasks.DataSyncFlags.Messages);
                }

                Finish();
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "NewMessageActivity.BtnSend_Click", ex);
                throw;
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Finish();
        }
    }
}
