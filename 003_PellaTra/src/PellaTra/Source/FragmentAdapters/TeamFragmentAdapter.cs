/*
 * Defines a two-tab team pager, PIN then employees, where the employee tab title is the string
 * from SharedLogic.ApplyEmployeeFlavour with a trailing "s".
 */
using Android.Runtime;
using AndroidX.Fragment.App;
using PellaTra.Fragments;
using PellaTra.Logic;
using Java.Lang;

namespace PellaTra.FragmentAdapters
{
    public class TeamFragmentAdapter : FragmentAdapterBase
    {
        public TeamFragmentAdapter(FragmentManager Fm) : base(Fm)
        {
            JavaList<FragmentDef> list = new JavaList<FragmentDef>();

            string title = SharedLogic.ApplyEmployeeFlavour(Resource.String.fragment_title_main_employee) + "s";

            list.Add(new FragmentDef(Resource.String.fragment_title_team_pin, typeof(TeamPinFragment)));
            list.Add(new FragmentDef(title, typeof(TeamEmployeeFragment)));


            FragmentDefs = list;
        }
    }
}
