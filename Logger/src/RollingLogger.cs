using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Logger
{
    public sealed class RollingLogger
    {
        private const int logFileMaxSize = 5242880; //5MB
        private static readonly string log1Name = "Log.1.log";
        private static readonly string log2Name = "Log.2.log";
        private static readonly string logTimeStampFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private static System.Text.Encoding logEncode = new System.Text.UTF8Encoding(false);

        private string targetLogName;

        #region Singleton
        private static RollingLogger instance = new RollingLogger();
        public static RollingLogger Instance => instance;

        private RollingLogger()
        {
            LogBaseName = string.Empty;
            SaveDirectory = string.Empty;
        }
        #endregion

        public string LogBaseName { get; set; }
        public string SaveDirectory { get; set; }

        #region Private Methods
        /// <summary>
        /// logName는 "D:\Test\Service.1.log" 형식
        /// </summary>
        private DateTime GetLastLogTime(string logName)
        {
            DateTime dt;

            try
            {
                string searchKey = "<log time=\"";
                string[] logList = File.ReadAllLines(logName);
                string logmsg = logList.LastOrDefault(n => n.Contains(searchKey));
                int start = searchKey.Length;
                // Assumes the matching line starts with the search key and that the stamp is
                // exactly as long as the format string (20 chars, e.g. "2024-01-02T03:04:05Z"); a
                // null line or a shorter one throws and falls to the catch.
                string logTimeStr = logmsg.Substring(start, logTimeStampFormat.Length);
                dt = DateTime.Parse(logTimeStr);
            }
            catch
            {
                // A missing, empty or unparsable file counts as oldest, so the other file wins the
                // comparison.
                dt = new DateTime(0);
            }

            return dt;
        }

        private long GetFileSize(string logName)
        {
            if (!File.Exists(logName))
                return 0;

            return new FileInfo(logName).Length;
        }

        /// <summary>
        /// logFileMaxSize 보다 큰 로그인지 체크하고
        /// 작은 것을 targetLogName 으로 지정한다.
        /// </summary>
        private void SelectLogFile()
        {
            string log1 = Path.Combine(SaveDirectory, this.LogBaseName + log1Name);
            string log2 = Path.Combine(SaveDirectory, this.LogBaseName + log2Name);
            DateTime lastTime1 = GetLastLogTime(log1);
            DateTime lastTime2 = GetLastLogTime(log2);

            // The file holding the newer last entry is the active one; on a tie, including both
            // files empty or missing, log1 is chosen.
            if (lastTime1 >= lastTime2)
            {
                if (GetFileSize(log1) >= logFileMaxSize)
                {
                    targetLogName = log2;

                    // Truncating before the first append means the switched-to file starts over
                    // instead of growing past the limit with old entries.
                    File.WriteAllText(targetLogName, string.Empty, logEncode); //log2를 초기화한다.
                }
                else
                {
                    targetLogName = log1;
                    if (!string.IsNullOrEmpty(SaveDirectory) && !Directory.Exists(SaveDirectory))
                        Directory.CreateDirectory(SaveDirectory);
                }
            }
            else //lastTime1 < lastTime2
            {
                if (GetFileSize(log2) >= logFileMaxSize)
                {
                    targetLogName = log1;
                    File.WriteAllText(targetLogName, string.Empty, logEncode); //log1을 초기화한다.
                }
                else
                {
                    targetLogName = log2;
                    if (!string.IsNullOrEmpty(SaveDirectory) && !Directory.Exists(SaveDirectory))
                        Directory.CreateDirectory(SaveDirectory);
                }
            }
        }
        #endregion

        /// <summary>
        /// Every failure, including an unwritable folder or invalid path, is swallowed, so a lost
        /// entry is never reported to the caller.
        /// </summary>
        public void Write(string className, string procName, string message)
        {
            try
            {
                //로그파일 선택
                if (string.IsNullOrEmpty(targetLogName))
                {
                    SelectLogFile();
                }
                else
                {
                    //로그가 크기 미만인지 확인
                    if (GetFileSize(targetLogName) >= logFileMaxSize)
                        SelectLogFile();
                }

                // Uses the assembly that called Write, so each calling program tags its entries
                // with its own file name as the element name.
                string xmlName = Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().Location);
                xmlName = xmlName.Replace(" ", "_"); //exe 파일명에 공백을 허용하지 않는다.
                string eventString = className + " " + procName;
                string currTime = DateTime.UtcNow.ToString(logTimeStampFormat);
                XElement elm = new XElement("log",
                    new XAttribute("time", currTime),
                    new XElement(xmlName,
                        new XElement("event", eventString),
                        new XElement("message", message)));

                // One element per line keeps the time attribute on the line GetLastLogTime
                // searches.
                File.AppendAllText(targetLogName, elm.ToString() + Environment.NewLine, logEncode);
            }
            catch
            {
            }
        }
    }
}
