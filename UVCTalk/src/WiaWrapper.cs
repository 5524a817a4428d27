/*
 * Runs shell commands, file pulls and device-information reads through a WIA-based device manager,
 * one call at a time. Each public device method waits on the shared event, connects on demand
 * through ConnectDevice, calls the manager, and sets the event again in finally, so early returns
 * still release the next caller. Command output goes to both the rolling logger and the Model log.
 * The manager, the log model and the event are static, so every instance shares one connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UVCTalk.Properties;
using WiaExtra;

namespace UVCTalk
{
	/// <summary>
	/// Derives from Control so that its window Handle can be passed to the device manager when
	/// connecting.
	/// </summary>
	internal class WiaWrapper : Control
	{
		public bool IsConnectDevice 
		{
			get{ return _WiaManager.IsConnectDevice(); }
			private set { }
		}

        /// <summary>
        /// These commands run without the device: clear empties the Model log, and sleep pauses for
        /// the given number of milliseconds.
        /// </summary>
        private readonly Dictionary<string, Action<string>> _LocalCommandActionTable = new Dictionary<string, Action<string>>()
        {
			{ "clear", prm => { _Model.ClearLogData();} },
			{ "sleep", SleepCommandAction }
		};

		private static WiaExtra.WiaExtra _WiaManager = new WiaExtra.WiaExtra();
		private static Model _Model = Model.Instance;
		/// <summary>
		/// Starts signalled. Each device call's wait lets one caller through and resets it, and
		/// the call sets it again in finally, so calls to the device run one after another.
		/// </summary>
		private static AutoResetEvent _Signal = new AutoResetEvent(true);

		private static Action<string> SleepCommandAction = time =>
		{
			int ms;
			// A missing, non-numeric or negative argument makes sleep return at once.
			if(int.TryParse(time, out ms) && 0 <= ms)
			{
				Thread.Sleep(ms);
			}
		};

		public bool ConnectDevice(int timeout = 120000)
		{
			var ret = false;

			// An open connection only has its command parameters set again with the new timeout.
			if(IsConnectDevice)
			{
				_WiaManager.SetShellCommandParam(100, timeout);
				ret = true;
			}
			else
			{
				if(_WiaManager.ConnectDevive(Handle))
				{
					_WiaManager.SetShellCommandParam(100, timeout);
					_WiaManager.SetVendorMode(1);
				}
				// Returns the connection state read after the attempt, not the connect call's own
				// result.
				ret = IsConnectDevice;
			}

			return ret;
		}

		public void DisConnectDevice()
		{
			_WiaManager.DisConnectDevice();
		}
		
		public Constant.CommandResult ExecShellCommands(int timeout, IEnumerable<string> commands, ref string retstr1, ref string retstr2, ref string retstr3)
		{
			var ret = Constant.CommandResult.RESULT_OK;

			_Signal.WaitOne();
			_Signal.Reset();
			try
			{
				foreach(var line in commands)
				{
					Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, "Command : " + line);

					if (line == "")
						continue;

					//ローカルで動作するコマンド判定
					if (ExecLocalCommand(line))
						continue;
						
					// The device reply is read as four bytes and shown as eight hex digits, so 00
					// 01 0A FF becomes 00010AFF; enable-rshell is always reported as 00000000.
					var recvData = new byte[4];
					if(!ConnectDevice(timeout))
					{
						// A failed connect returns COMMAND_ERROR at once, and the finally block
						// still sets the event.
						return Constant.CommandResult.COMMAND_ERROR;
					}
					var ans = _WiaManager.ExecShellCommand(line, recvData);
					if(0 <= ans)
					{
						if (line == "enable-rshell")
						{
							_Model.AddLogData(line, "00000000");
						}
						else
						{
							_Model.AddLogData(line, recvData[0].ToString("X2") + recvData[1].ToString("X2") + recvData[2].ToString("X2") + recvData[3].ToString("X2"));
						}
						ret = Constant.CommandResult.RESULT_OK;
					}
					else
					{
						ret = Constant.CommandResult.COMMAND_ERROR;
						break;
					}
					//エンジニアモード可否確認向け
					if (line == "enable-rshell")
					{
						retstr1 = "00000000";
					}
					else
					{
						retstr1 = string.Format("{0}",
							recvData[0].ToString("X2") + recvData[1].ToString("X2") + recvData[2].ToString("X2") + recvData[3].ToString("X2"));
					}
					// retstr1 holds only the latest reply, while retstr2 and retstr3 append each
					// command and its result code with no separator.
					retstr2 = retstr2 + line;
					retstr3 = retstr3 + ((int)ret).ToString("D");
					Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, string.Format("Command : {0} (result = {1}, {2}, {3})", line, retstr1, retstr2, retstr3));

				}
			}
			finally
			{
				_Signal.Set();
			}

			return ret;
		}

		public Constant.CommandResult PullFile(int timeout, string srcpath, string dstpath)
		{
			var ret = Constant.CommandResult.RESULT_OK;

			_Signal.WaitOne();
			_Signal.Reset();
			try
			{
				Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, "Pull file : " + srcpath + ", " + dstpath);

				if(!ConnectDevice(timeout))
				{
					return Constant.CommandResult.COMMAND_ERROR;
				}
				var ans = _WiaManager.PullFileToFile(srcpath, dstpath);

				if(0 <= ans)
				{
					ret = Constant.CommandResult.RESULT_OK;
				}
				else
				{
					ret = Constant.CommandResult.COMMAND_ERROR;
				}
				Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, "Pull file (result = " + ans + ")");

			}
			finally
			{
				_Signal.Set();
			}

			return ret;
		}

		public Constant.CommandResult GetDeviceInfoData(int timeout, out DeviceInfoData deviceInfoData)
		{
			var ret = Constant.CommandResult.RESULT_OK;

			// Assigned before waiting so the out parameter has a value on every return path,
			// including a failed connect.
			deviceInfoData = new DeviceInfoData();

			_Signal.WaitOne();
			_Signal.Reset();
			try
			{
				if(!ConnectDevice(timeout))
				{
					return Constant.CommandResult.COMMAND_ERROR;
				}

				Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, "Get device information");
				var bytes = new byte[512];
				var ans = _WiaManager.GetDeviceInfoToBuffer(bytes);

				if(0 <= ans)
				{
					// RESULT_OK reflects only the device read; how far parsing got shows in which
					// properties TryParse filled.
					DeviceInfoData.TryParse(bytes, out deviceInfoData);
					ret = Constant.CommandResult.RESULT_OK;
				}
				else
				{
					ret = Constant.CommandResult.COMMAND_ERROR;
				}
				Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, "Get device information (result = " + ans + ", " + BitConverter.ToString(bytes).Replace("-", string.Empty) + ")");
			}
			finally
			{
				_Signal.Set();
			}

			return ret;
		}

		private bool ExecLocalCommand(string line)
		{
			var ret = false;

			// Splits on ASCII space, full-width space and tab, lowercases the first token before
			// the table lookup, and passes only the second token as the argument, so "Sleep 500"
			// sleeps 500 ms.
			var args = line.Split(new char[] { ' ', '　', '\t' }, StringSplitOptions.RemoveEmptyEntries);

			if(args.Count() <= 0)
				return false;

			var cmd = args[0].ToLower();
			if(_LocalCommandActionTable.ContainsKey(cmd))
			{
				ret = true;
				_LocalCommandActionTable[cmd].Invoke((1 < args.Count() ? args[1] : string.Empty));
			}

			return ret;
		}
	}
}
