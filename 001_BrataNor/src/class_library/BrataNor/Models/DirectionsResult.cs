using Android.Runtime;
using System.Collections.Generic;

namespace BrataNor.Models
{
	/// <summary>
	/// Contains the direction results returned
	/// from the Google API call.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class DirectionsResult
	{
		public string status { get; set; }

		// NOTE: THE API RETURNS THE FOLLOWING AS ARRAYS BUT AS WE ARE USING
		// DIRECTLY BETWEEN TWO POINTS THAT WILL NOT HAPPEN, IF YOU WANT YOU 
		// CAN USE THE ARRAYS FOR OTHER REQUESTS.
		public class Polyline
		{
			public string points { get; set; }
		}

		public class Location
		{
			public double lat { get; set; }
			public double lng { get; set; }
		}

		public class Duration
		{
			public string text { get; set; }
			public string value { get; set; }
		}

		public class Distance
		{
			public string text { get; set; }
			public string value { get; set; }
		}

		public class Step
		{
			public Duration duration { get; set; }
			public Distance distance { get; set; }
			public Location end_location { get; set; }
			public Location start_location { get; set; }
			public string html_instructions { get; set; }
			public string maneuver { get; set; }
			public Polyline polyline { get; set; }
		}

		public class Leg
		{
			public Duration duration { get; set; }
			public Distance distance { get; set; }
			public List<Step> steps { get; set; }
		}

		public class Route
		{
			public string copyrights { get; set; }
			public List<Leg> legs { get; set; }
		}

		public List<Route> routes { get; set; }
	}
}
