using System;
using System.IO;
using System.Text;

namespace Zalvinor.Quamevel.Log
{
    /// <summary>
    /// 로그를 하루 한 파일로 남기는 로거
    /// </summary>
    public static class QuamevelLog
    {
        /// <summary>
        /// 로그 수준
        /// </summary>
        public enum Level
        {
            Info,
            Fatal
        }

        /// <summary>
        /// 파일 쓰기 동기화 객체
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// 로거 이름 (로그 파일 이름 앞부분)
        /// </summary>
        private static string loggerName;
        /// <summary>
        /// 로그 폴더 경로
        /// </summary>
        private static string logFolderPath;

        /// <summary>
        /// 로거 초기화
        /// </summary>
        /// <param name="name">로거 이름</param>
        /// <param name="logFilePath">로그 폴더 경로</param>
        /// <param name="rootPath">제품 설치 경로 (이 로거는 쓰지 않음)</param>
        public static void initLogger(string name, string logFilePath, string rootPath)
        {
            lock (lockObject)
            {
                Directory.CreateDirectory(logFilePath);
                loggerName = name;
                logFolderPath = logFilePath;
            }
        }

        /// <summary>
        /// 보관 기간이 지난 로그 파일 삭제
        /// </summary>
        /// <param name="logFilePath">로그 폴더 경로</param>
        /// <param name="days">보관 일수</param>
        public static void Delete(string logFilePath, int days)
        {
            if (!Directory.Exists(logFilePath))
                return;

            DateTime limit = DateTime.Now.AddDays(-days);
            foreach (string file in Directory.GetFiles(logFilePath, "*.log"))
            {
                if (File.GetLastWriteTime(file) < limit)
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// 로그 한 줄 쓰기
        /// </summary>
        /// <param name="type">로그를 남기는 클래스 타입</param>
        /// <param name="level">로그 수준</param>
        /// <param name="message">메시지</param>
        public static void LogWrite(Type type, Level level, string message)
        {
            lock (lockObject)
            {
                if (logFolderPath == null)
                    return;

                DateTime now = DateTime.Now;
                string filePath = Path.Combine(logFolderPath, string.Format("{0}_{1:yyyyMMdd}.log", loggerName, now));
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} - {3}{4}", now, level, type.Name, message, Environment.NewLine);
                File.AppendAllText(filePath, line, Encoding.UTF8);
            }
        }
    }
}
