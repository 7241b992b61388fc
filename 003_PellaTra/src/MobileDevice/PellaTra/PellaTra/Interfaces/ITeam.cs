/*
 * Internal team contract that counts, finishes, syncs transactions, logs in, adds and removes
 * employees, and returns TeamActivity.TeamEmployeeDetail items as a list, by index or by id;
 * AddEmployee reports back through its ref Message.
 */
using PellaTra.Activities;
using Java.Lang;
using Android.Runtime;

namespace PellaTra.Interfaces
{
    internal interface ITeam
    {
        int    Count();
        void   FinishTeam();
        void   SyncTransactions();
        void   LoginEmployee(long EmployeeId);
        void   RemoveEmployee(long EmployeeId);
        void   AddEmployee(int PinNo, ref string Message);
        JavaList<TeamActivity.TeamEmployeeDetail> GetEmployeeList();
        TeamActivity.TeamEmployeeDetail GetEmployeeByIndex(int Index);
        TeamActivity.TeamEmployeeDetail GetTeamEmployeeDetail(long EmployeeId);
    }
}
