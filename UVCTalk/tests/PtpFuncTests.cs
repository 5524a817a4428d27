using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace UVCTalk.Tests
{
	// The camera connection is static in WiaWrapper and the stand-in reads the environment.
	[Collection("Camera")]
	public class PtpFuncTests : IDisposable
	{
		private readonly string _Camera = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N"));
		private readonly ForDllInterface _Jig = new ForDllInterface();

		public PtpFuncTests()
		{
			Directory.CreateDirectory(_Camera);
			// The camera is this folder, and shell commands run in it.
			Environment.SetEnvironmentVariable("WIAEXTRA_DEVICE", _Camera);
		}

		public void Dispose()
		{
			// The connection is static. Disconnecting lets the next test connect to its own
			// folder.
			Call("1000 DISCONNECTDEVICE");
			Directory.Delete(_Camera, true);
		}

		private string[] Call(string arg)
		{
			string ret1 = string.Empty, ret2 = string.Empty, ret3 = string.Empty;
			// The status is the return value. ret1 to ret3 come back by ref.
			var ret = _Jig.PtpFunc(ref arg, ref ret1, ref ret2, ref ret3);
			return new[] { ret.ToString(), ret1, ret2, ret3 };
		}

		[Fact]
		public void ShellCommandReturnsExitStatusAndIsLogged()
		{
			File.WriteAllText(Path.Combine(_Camera, "a b.txt"), "x");

			// ret1 is the exit status as eight hex digits, and ret2 echoes the command.
			Assert.Equal(new[] { "0", "00000003", "test -f 'a b.txt' && exit 3", "0" }, Call("5000 test -f 'a b.txt' && exit 3"));
			Assert.EndsWith("->test -f 'a b.txt' && exit 3\n00000003\n", Model.Instance.LogData);
			Assert.Equal("test -f 'a b.txt' && exit 3", Model.Instance.Commands[0]);
			// The log is XML, so & is stored as &amp;.
			Assert.Contains("Function : test -f 'a b.txt' &amp;&amp; exit 3 (5000 ", File.ReadAllText(Path.Combine(Logger.RollingLogger.Instance.SaveDirectory, "Log.1.log")));
		}

		[Fact]
		public void ClearAndSleepRunWithoutCamera()
		{
			// This folder does not exist, so there is no camera. clear and sleep must still return
			// 0.
			Environment.SetEnvironmentVariable("WIAEXTRA_DEVICE", _Camera + "-none");
			Model.Instance.AddLogData(null, "old");

			Assert.Equal("0", Call("5000 clear")[0]);
			Assert.Equal(string.Empty, Model.Instance.LogData);
			var watch = Stopwatch.StartNew();
			Assert.Equal("0", Call("5000 sleep 300")[0]);
			Assert.InRange(watch.ElapsedMilliseconds, 300, 5000);
			// A sleep value that is unparseable or negative still gives 0.
			Assert.Equal(new[] { "0", "0" }, new[] { Call("5000 sleep abc")[0], Call("5000 sleep -5")[0] });
		}

		[Fact]
		public void CallsFromSeveralThreadsRunOneAfterAnother()
		{
			Environment.SetEnvironmentVariable("WIAEXTRA_DEVICE", _Camera + "-none");
			var calls = Enumerable.Range(0, 8).Select(n => new Thread(() => Call("5000 sleep 100"))).ToList();
			var watch = Stopwatch.StartNew();
			calls.ForEach(call => call.Start());
			calls.ForEach(call => call.Join());
			// 8 calls × 100 ms gives the 800 ms floor only if the calls do not overlap.
			Assert.InRange(watch.ElapsedMilliseconds, 800, 10000);
		}

		[Fact]
		public void GetModelAndSerialNumberReadsDeviceInfo()
		{
			Environment.SetEnvironmentVariable("WIAEXTRA_MODEL", "CAM-100");
			Environment.SetEnvironmentVariable("WIAEXTRA_SERIAL", "SN0042");

			var result = Call("5000 GetModelAndSerialNumber");
			Assert.Equal(new[] { "0", "CAM-100", "SN0042" }, new[] { result[0], result[1], result[2] });
		}

		[Fact]
		public void PullFileDirectCopiesCameraFileAndMissingSourceGives3()
		{
			Directory.CreateDirectory(Path.Combine(_Camera, "DCIM"));
			File.WriteAllBytes(Path.Combine(_Camera, "DCIM", "p.jpg"), new byte[] { 1, 2, 3, 250 });
			var dst = Path.Combine(_Camera, "pulled.jpg");

			Assert.Equal("0", Call("5000 PullFileDirect /DCIM/p.jpg " + dst)[0]);
			Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(dst));
			Assert.Equal("3", Call("5000 PullFileDirect /DCIM/none.jpg " + dst)[0]);
		}

		[Fact]
		public void DisconnectThenNextCallConnectsAgain()
		{
			// A new WiaWrapper sees the same static connection.
			var wia = new WiaWrapper();
			Call("5000 exit 0");
			Assert.True(wia.IsConnectDevice);

			Assert.Equal("0", Call("5000 DISCONNECTDEVICE")[0]);
			Assert.False(wia.IsConnectDevice);
			Assert.Equal("0", Call("5000 exit 0")[0]);
			Assert.True(wia.IsConnectDevice);
		}

		[Fact]
		public void BadArgGives1AndRunsNothingAndNoCameraGives3()
		{
			// The first token must be a number and a command must follow. Otherwise the call gives
			// 1 and runs nothing.
			Assert.Equal("1", Call("abc touch ran")[0]);
			Assert.Equal("1", Call("5000")[0]);
			Assert.False(File.Exists(Path.Combine(_Camera, "ran")));

			Environment.SetEnvironmentVariable("WIAEXTRA_DEVICE", _Camera + "-none");
			// With no camera the call gives 3 and does not connect.
			Assert.Equal("3", Call("5000 touch ran")[0]);
			Assert.False(new WiaWrapper().IsConnectDevice);
		}
	}
}
