// Stand-in for Android.Runtime.PreserveAttribute (Mono.Android): tells the linker to keep members; nothing to do here.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers;
		public bool Conditional;
	}
}
