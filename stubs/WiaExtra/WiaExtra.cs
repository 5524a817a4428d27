// Stand-in for the camera maker's WiaExtra library, which is not here, and for the camera behind
// it: the camera is the folder named by WIAEXTRA_DEVICE, its shell is /bin/sh run in that folder,
// and its model and serial number come from WIAEXTRA_MODEL and WIAEXTRA_SERIAL.
// Only the members that UVCTalk calls.
using System;
using System.Diagnostics;
using System.IO;

namespace WiaExtra
{
	public class WiaExtra
	{
		private string _Device;
		private int _ShellTimeout = 120000;
		private int _VendorMode;

		public bool ConnectDevive(IntPtr hWnd)
		{
			var folder = Environment.GetEnvironmentVariable("WIAEXTRA_DEVICE");
			_Device = (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) ? folder : null;
			return IsConnectDevice();
		}

		/// <summary>Connected while the camera's folder is there (unplugging ends it).</summary>
		public bool IsConnectDevice()
		{
			return _Device != null && Directory.Exists(_Device);
		}

		public void DisConnectDevice()
		{
			_Device = null;
		}

		/// <summary>timeout: how long ExecShellCommand waits, in ms.</summary>
		public void SetShellCommandParam(int param, int timeout)
		{
			_ShellTimeout = timeout;
		}

		public void SetVendorMode(int mode)
		{
			_VendorMode = mode;
		}

		/// <summary>
		/// Runs the command line on the camera's shell; its exit status goes into result[0..3],
		/// most significant byte first. Not connected or past the timeout: negative.
		/// </summary>
		public int ExecShellCommand(string command, byte[] result)
		{
			if(!IsConnectDevice())
				return -1;

			// The line goes in on standard input, so it needs no quoting; what it prints stays on the camera.
			var info = new ProcessStartInfo("/bin/sh")
			{
				WorkingDirectory = _Device,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using(var process = Process.Start(info))
			{
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				process.StandardInput.WriteLine(command);
				process.StandardInput.Close();
				if(!process.WaitForExit(_ShellTimeout))
				{
					process.Kill();
					return -2;
				}
				var status = process.ExitCode;
				for(var i = 0; i < 4; i++)
				{
					result[i] = (byte)(status >> (24 - i * 8));
				}
			}
			return 0;
		}

		/// <summary>Copies the camera's file src to the local dst; returns the bytes copied, or negative.</summary>
		public int PullFileToFile(string src, string dst)
		{
			if(!IsConnectDevice())
				return -1;

			try
			{
				var data = File.ReadAllBytes(Path.Combine(_Device, src.TrimStart('/', '\\')));
				File.WriteAllBytes(dst, data);
				return data.Length;
			}
			catch(Exception)
			{
				return -2;
			}
		}

		/// <summary>
		/// Copies as much of the device-info block as fits into buffer and returns the block's length.
		/// </summary>
		public int GetDeviceInfoToBuffer(byte[] buffer)
		{
			if(!IsConnectDevice())
				return -1;

			var block = new MemoryStream();
			var writer = new BinaryWriter(block);	// little-endian
			writer.Write((UInt16)100);	// StandardVersion
			writer.Write((UInt32)0);	// VendorExtensionID
			writer.Write((UInt16)0);	// VendorExtensionVersion
			WriteString(writer, string.Empty);	// VendorExtensionDesc
			writer.Write((UInt16)0);	// FunctionalMode
			for(var i = 0; i < 5; i++)
			{
				writer.Write((UInt32)0);	// operations, events, properties, capture and image formats: none
			}
			WriteString(writer, string.Empty);	// Manufacturer
			WriteString(writer, Environment.GetEnvironmentVariable("WIAEXTRA_MODEL"));
			WriteString(writer, string.Empty);	// DeviceVersion
			WriteString(writer, Environment.GetEnvironmentVariable("WIAEXTRA_SERIAL"));

			var bytes = block.ToArray();
			Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
			return bytes.Length;
		}

		/// <summary>One byte counting the UTF-16 units with a closing NUL (0 when empty), then those units.</summary>
		private static void WriteString(BinaryWriter writer, string text)
		{
			if(string.IsNullOrEmpty(text))
			{
				writer.Write((byte)0);
				return;
			}
			text += "\0";
			writer.Write((byte)text.Length);
			foreach(var unit in text)
			{
				writer.Write((UInt16)unit);
			}
		}
	}
}
