/*
 * Exposes a single string-driven entry point to COM callers and routes each request to the device
 * wrapper. PtpFunc splits its argument into a timeout and a command, then chooses between file
 * pull, disconnect, model and serial lookup, or shell execution, and returns the CommandResult as
 * an int.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UVCTalk
{
	/// <summary>
	/// AutoDual lets COM clients call the public methods through both early and late binding.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public sealed class ForDllInterface
	{
		private WiaWrapper _Wia = new WiaWrapper();

		public int PtpFunc(ref string arg, ref string ret1, ref string ret2, ref string ret3)
		{
			int ret = (int)Constant.CommandResult.UNKNOWN_ERROR;
			// The expected form is a timeout in milliseconds followed by the command, such as
			// "5000 GetModelAndSerialNumber"; with fewer than two tokens or a non-numeric timeout,
			// nothing runs and UNKNOWN_ERROR (1) is returned.
			var strVals = arg.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
			int timeout;
			var cmds = string.Empty;
			var retstr = new string[] { string.Empty };

			for(int i = 1; i < strVals.Length; i++)
			{
				if (i != 1) cmds += " ";
				cmds += strVals[i];
			}
			Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, "Function : " + cmds + " (" + arg + ")");
			if (1 < strVals.Length && int.TryParse(strVals[0], out timeout))
			{
				// The remaining tokens, rejoined with single spaces, are sent as one shell command
				// line.
				retstr[0] = cmds;
				// PullFileDirect expects source and destination paths as the third and fourth
				// tokens; without them nothing is pulled and 1 is returned.
				if(strVals[1] == "PullFileDirect")
				{
					if(3 < strVals.Length)
					{
						var srcpath = strVals[2];
						var dstpath = strVals[3];

						ret = (int)_Wia.PullFile(timeout, srcpath, dstpath);
					}
				}else if(strVals[1] == "DISCONNECTDEVICE")
				{
					_Wia.DisConnectDevice();
					ret = (int)Constant.CommandResult.RESULT_OK;
				}
				else
				{
					//（ブート可否確認(PP mode) 向け)
					if (strVals[1] == "GetModelAndSerialNumber")
					{
						DeviceInfoData deviceInfoData;
						ret = (int)_Wia.GetDeviceInfoData(timeout, out deviceInfoData);
						ret1 = deviceInfoData.Model;
						ret2 = deviceInfoData.SerialNumber;
					}
					else
					{
						ret = (int)_Wia.ExecShellCommands(timeout, retstr, ref ret1, ref ret2, ref ret3);
					}
				}

				// Any result other than OK drops the connection, so the next call starts with a
				// fresh ConnectDevice.
				if(ret != (int)Constant.CommandResult.RESULT_OK)
				{
					_Wia.DisConnectDevice();
				}
			}

			Logger.RollingLogger.Instance.Write(GetType().FullName, MethodBase.GetCurrentMethod().Name, string.Format("Function : {0} (result = {1}, {2}, {3})", cmds, ret1, ret2, ret3));

			return ret;
		}

		/// <summary>
		/// JIGのShell-Commamdコマンドを処理
		/// </summary>
		/// <param name="commands">コマンド列</param>
		/// <returns>trueならあっているone </returns>
		private bool ExecuteJIGCommand(IEnumerable<string> commands)
		{
			var retstr = string.Empty;
			// Uses a 120000 ms timeout and one shared string for all three outputs; only the
			// returned code decides the result.
			var ret = _Wia.ExecShellCommands(120000, commands, ref retstr, ref retstr, ref retstr);
			if(ret != Constant.CommandResult.RESULT_OK)
			{
				return false;
			}
			return true;
		}
	}
}
