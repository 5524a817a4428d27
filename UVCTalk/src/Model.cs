/*
 * Keeps one in-memory text log and a most-recent-first command history, shared by every user of
 * Model.Instance. AddLogData appends an entry, records its command, and then drops the oldest
 * lines so the log fits the scrollback setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UVCTalk
{
	/// <summary>
	/// シングルトン(モデルクラス) :
	/// [使い方]
	/// Modelクラスのインスタンスを取得するには、下記のように記述する。
	/// var instance = Model.Instance;
	/// </summary>
	internal class Model
	{
		/// <summary>Ring Bufferサイズ</summary>
		private const int LOG_DATA_SIZE = int.MaxValue;

		/// <summary>自クラスインスタンス</summary>
		private static Model _Instance = new Model();

		/// <summary>コマンド履歴</summary>
		public List<string> Commands { get; private set; }
		/// <summary>ログデータ</summary>
		public string LogData { get; private set; }

		/// <summary>コンストラクタ(内部のみ使用)</summary>
		private Model()
		{
			Commands = new List<string>();
			LogData = string.Empty;
		}

		/// <summary>
		/// シングルトン(モデルクラス)初期化
		/// </summary>
		public static Model Instance { get { return _Instance; } }

		/// <summary>
		/// ログへの書き込み処理
		/// </summary>
		/// <param name="cmd">コマンド文字列</param>
		/// <param name="data">ログに出力する文字列</param>
		public void AddLogData(string cmd, string data)
		{
			// Null or empty data adds nothing, not even a history entry.
			if(!string.IsNullOrEmpty(data))
			{
				if(string.IsNullOrEmpty(cmd))
				{
					LogData = LogData + data + "\n";
				}
				else
				{
					AddCommand(cmd);
					LogData = LogData + "->" + cmd + "\n" + data + "\n";
				}
				AdjustLogDataLineSize();

				// After the line trim, keeps only the last LOG_DATA_SIZE characters.
				var diff = LogData.Length - LOG_DATA_SIZE;
				if(0 < diff)
				{
					LogData = LogData.Substring(diff);
				}
			}
		}
		/// <summary>
		/// 現在のスクロールバックバッファの行数に合わせてログの内容を調整する
		/// </summary>
		public void AdjustLogDataLineSize()
		{
			// Counts lines by newline characters; with 5 lines and a limit of 3, diff is 2 and the
			// loop moves idx just past the second newline, which drops the two oldest lines.
			var LogDataLineSize = Array.FindAll(LogData.ToCharArray(), c => c == '\n').Count();
			var diff = LogDataLineSize - Properties.Settings.Default.ScrollBaffer;
			if(0 < diff)
			{
				var idx = 0;
				for(var i = 0; i < diff; i++)
				{
					idx = LogData.IndexOf('\n', idx) + 1;
				}
				LogData = LogData.Substring(idx);
			}
		}

		/// <summary>
		/// ログのクリア処理
		/// </summary>
		public void ClearLogData()
		{
			LogData = string.Empty;
		}

		/// <summary>
		/// コマンド履歴追加処理
		/// </summary>
		/// <param name="cmd">コマンド文字列</param>
		private void AddCommand(string cmd)
		{
			// Removing an existing copy first keeps each command in the list only once, moved to
			// the front when reused.
			if(Commands.Contains(cmd))
			{
				Commands.Remove(cmd);
			}
			Commands.Insert(0, cmd);
		}
	}
}
