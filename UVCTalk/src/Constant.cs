/*
 * Shared constants for the library and the result codes the device methods return; PtpFunc casts a
 * CommandResult to int before returning it to COM callers, so these numbers are what those callers
 * see.
 */
namespace UVCTalk
{
	public static class Constant
	{
		/// <summary>切断戻り値</summary>
		internal const int RETURN_CODE_DISCONNECT = -5;

		/// <summary>通信バッファサイズ</summary>
		internal const int DATA_SIZE = 16384; //16KB

		/// <summary>スリープコマンド時のスリープ時間(固定値)</summary>
		internal const int SLEEP_TIME = 1000;//1000ms = 1Sec

		/// <summary>文字コード</summary>
		internal const string ENCODE = "Shift_JIS";

		/// <summary>コマンド実行結果</summary>
        public enum CommandResult : int
        {
            /// <summary>コマンド実行成功</summary>
            RESULT_OK = 0,
            /// <summary>不明エラー</summary>
            UNKNOWN_ERROR = 1,
            /// <summary>コマンド接続時エラー</summary>
            CONNECT_ERROR = 2,
            /// <summary>所定の値以外の戻り値が返ってきた場合(今回対象の機種では所定の値以外返ってこないのでエラー判定を行う)</summary>
            COMMAND_ERROR = 3,
        }
    }
}
