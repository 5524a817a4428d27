// Does the factory test jig's part: one ForDllInterface for the whole run, and for each line of
// standard input ("timeout command [params]") one PtpFunc call, printed as "ret | ret1 | ret2 | ret3".
using System;

namespace Example
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			var dll = new UVCTalk.ForDllInterface();
			string arg;
			while((arg = Console.ReadLine()) != null)
			{
				string ret1 = string.Empty, ret2 = string.Empty, ret3 = string.Empty;
				var ret = dll.PtpFunc(ref arg, ref ret1, ref ret2, ref ret3);
				Console.WriteLine("{0} | {1} | {2} | {3}", ret, ret1, ret2, ret3);
			}
		}
	}
}
