// Stand-in for the phone: starts the app on the Android stand-in and takes what a user does, one command a line.
using System;
using System.IO;

namespace PellaTra.Device
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var dataDir = Path.Combine(Path.GetTempPath(), "pellatra-device-" + Environment.ProcessId);
			for (var i = 0; i < args.Length - 1; i++)
			{
				if (args[i] == "--data") dataDir = Path.GetFullPath(args[i + 1]);
			}
			var phone = new Phone(dataDir);
			Console.WriteLine(phone.Screen());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line == "quit") break;
				Console.WriteLine("> " + line);
				Console.WriteLine(phone.Run(line));
			}
			return 0;
		}
	}
}
