/*
 * Reports the device's last known location for an employee through ApiLogic. It reads the cached
 * GPS and network fixes, lets SharedLogic pick the better one, and sends it for the current
 * employee. When no employee is set, it sends it for the single employee stored locally. If any
 * piece is missing, the task ends without sending.
 */
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using PellaTra.Db;
using PellaTra.Logic;
using Application = Android.App.Application;

namespace PellaTra.Tasks
{
	public class SendLocationTask : TaskBase
	{
		public override void Execute()
		{
			var LocationService = Application.Context.GetSystemService(Context.LocationService) as LocationManager;
			
			if (LocationService == null)
			{
				return;
			}

			var MyGpsLocation = LocationService.GetLastKnownLocation(LocationManager.GpsProvider);
			var MyNetworkLocation = LocationService.GetLastKnownLocation(LocationManager.NetworkProvider);

			// With both fixes null there is nothing to choose from. A single null fix is passed on
			// for DetermineBetterLocation to handle.
			if (MyGpsLocation == null && MyNetworkLocation == null)
			{
				return;
			}

			var MyLocation = SharedLogic.DetermineBetterLocation(MyGpsLocation, MyNetworkLocation);

			if (MyLocation == null)
			{
				return;
			}

			if (AlleriaApplication.Employee != null)
			{
				ApiLogic.AddLocation(MyLocation, AlleriaApplication.Employee.EmployeeId);
			}
			else
			{
				var MyEmployees = DbLogic.GetEmployees();

				// With zero or several stored employees the owner is unclear, so nothing is sent.
				if (MyEmployees.Count == 1)
				{
					ApiLogic.AddLocation(MyLocation, MyEmployees[0].EmployeeId);
				}
			}
		}

		public override TaskEnum TaskEnum { get { return TaskEnum.Location; } }

		public override bool RaiseEvents { get { return false; } }

		public override int MessageId { get { return Resource.String.message_count_location_update; } }
		public override int ErrorMessageId { get { return 0; } }

		public override string GetResult()
		{
			return null;
		}
	}
}
