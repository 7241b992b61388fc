/*
 * Adds team members by PIN on the team's PIN page. The hosting activity must implement ITeam. The
 * PIN must parse as an int. AddEmployee reports its outcome in a ref message: only the exact text
 * "OK" means success, and any other text is shown as the field's error. On success the field is
 * cleared and a toast shows the team's new size.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using PellaTra.Interfaces;
using PellaTra.Logic;
using System;

namespace PellaTra.Fragments
{
    public class TeamPinFragment : FragmentBase
    {
        private ITeam Team;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            Team = (ITeam)context;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                var view = inflater.Inflate(Resource.Layout.team_pin, container, false);

                view.FindViewById<Button>(Resource.Id.btnTeamAdd).Click += BtnAdd_Click;
                // Cancel finishes the team without adding anyone.
                view.FindViewById<Button>(Resource.Id.btnTeamCancel).Click += (sender, e) => Team.FinishTeam();

                return view;
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TeamPinFragment.OnCreateView", ex);
                throw;
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                var txtPin = View.FindViewById<EditText>(Resource.Id.txtTeamPin);

                // Whitespace is trimmed first: " 1234 " parses, "0012" becomes 12, and "12a4" or
                // an empty field shows the invalid-PIN error.
                if (!int.TryParse(txtPin.Text.Trim(), out int pin))
                {
                    txtPin.Error = GetText(Resource.String.pin_not_valid);
                    return;
                }

                var message = string.Empty;
                Team.AddEmployee(pin, ref message);

                // The check is exact and case-sensitive, so any other text, including an empty
                // message, counts as a failure.
                if (message != "OK")
                {
                    txtPin.Error = message;
                    return;
                }

                txtPin.Error = null;
                txtPin.Text = string.Empty;
                ((IParentCallback)Activity).RequestShowToast(string.Format(GetText(Resource.String.team_added), Team.Count()), ToastLength.Short);
            }
            catch (Exception ex)
            {
                SharedLogic.LogException(AlleriaApplication.Employee, "TeamPinFragment.BtnAdd_Click", ex);
                throw;
            }
        }
    }
}
