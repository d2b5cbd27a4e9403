using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using static Zalvinor.Quamevel.Agent.Classes;

namespace Zalvinor.Quamevel.Agent
{
    /// <summary>
    /// 에이전트 공통 기능 (레지스트리, 프로세스, 암호화, JSON, 에이전트 호출)
    /// </summary>
    public static class QuamevelAgentUtil
    {
        /// <summary>
        /// 요청 암호화 키 (AES-256)
        /// </summary>
        private const string AES_KEY = "QuamevelAgentAES256EncryptKey!@#";
        /// <summary>
        /// 요청 암호화 초기화 벡터
        /// </summary>
        private const string AES_IV = "QuamevelAgentIV!";
        /// <summary>
        /// 마스터 에이전트 포트
        /// </summary>
        private const int AGENT_PORT = 8233;

        /// <summary>
        /// 시스템 드라이브 문자 (콜론 제외)
        /// </summary>
        public static readonly string systemDrive = (Environment.GetEnvironmentVariable("SystemDrive") ?? "C").TrimEnd(':');

        /// <summary>
        /// 레지스트리 루트 키
        /// </summary>
        public enum RegistryBasicKey
        {
            LOCAL_MACHINE
        }

        /// <summary>
        /// QuamevelAgent.exe 가 있는 폴더
        /// </summary>
        private static string AgentFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// 루트 키 열기
        /// </summary>
        private static RegistryKey OpenBaseKey(RegistryBasicKey root)
        {
            // 쓰이는 루트 키는 LOCAL_MACHINE 하나
            return Registry.LocalMachine;
        }

        /// <summary>
        /// 레지스트리 값 읽기
        /// </summary>
        /// <returns>값 문자열, 키나 값이 없으면 "NULL"</returns>
        public static string RegistryRead(RegistryBasicKey root, string subKey, string name)
        {
            using (RegistryKey key = OpenBaseKey(root).OpenSubKey(subKey))
            {
                object value = key?.GetValue(name);
                return value == null ? "NULL" : value.ToString();
            }
        }

        /// <summary>
        /// 레지스트리 값 쓰기 (키가 없으면 만듦)
        /// </summary>
        public static void RegistryWrite(RegistryBasicKey root, string subKey, string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = OpenBaseKey(root).CreateSubKey(subKey))
            {
                key.SetValue(name, value, kind);
            }
        }

        /// <summary>
        /// HKEY_USERS 아래 모든 사용자 하이브에 DWORD 값 쓰기
        /// </summary>
        public static void SetRegistryForAllUsers(string subKey, string name, int data)
        {
            foreach (string sid in Registry.Users.GetSubKeyNames())
            {
                // 사용자 하이브가 아닌 클래스 하이브는 건너뜀
                if (sid.EndsWith("_Classes"))
                    continue;

                using (RegistryKey key = Registry.Users.CreateSubKey(sid + "\\" + subKey))
                {
                    key.SetValue(name, data, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// 이름이 같은 프로세스 모두 종료
        /// </summary>
        public static void ProcessKillByName(string name)
        {
            foreach (Process process in Process.GetProcessesByName(name))
            {
                process.Kill();
            }
        }

        /// <summary>
        /// 에이전트 포트 인바운드 방화벽 규칙 추가 (이미 있으면 그대로 둠)
        /// </summary>
        public static void InBoundRule()
        {
            if (RunNetsh("advfirewall firewall show rule name=\"QuamevelAgent\"") != 0)
            {
                RunNetsh(string.Format("advfirewall firewall add rule name=\"QuamevelAgent\" dir=in action=allow protocol=TCP localport={0}", AGENT_PORT));
            }
        }

        /// <summary>
        /// netsh 실행 후 종료 코드 반환
        /// </summary>
        private static int RunNetsh(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("netsh", arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// AES 알고리즘 (AES-256-CBC, PKCS7)
        /// </summary>
        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Encoding.UTF8.GetBytes(AES_KEY);
            aes.IV = Encoding.UTF8.GetBytes(AES_IV);
            return aes;
        }

        /// <summary>
        /// 문자열 AES 암호화 (Base64 결과)
        /// </summary>
        public static string AES_encrypt(string text)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Base64 AES 암호문 복호화
        /// </summary>
        public static string AES_decrypt(string text)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>
        /// 객체를 JSON 문자열로 변환
        /// </summary>
        public static string SerializeJSon(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// JSON 문자열을 객체로 변환
        /// </summary>
        public static T DeserializeJson<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// 결과 코드와 메시지를 URL 인코딩한 결과 JSON
        /// </summary>
        public static string resultData(string code, string msg)
        {
            ResultObject resultObject = new ResultObject();
            resultObject.resultCode = HttpUtility.UrlEncode(code);
            resultObject.resultMsg = HttpUtility.UrlEncode(msg, Encoding.UTF8).Replace("+", "%20");
            return SerializeJSon(resultObject);
        }

        /// <summary>
        /// 에이전트 프로그램 경로 (QuamevelAgent.exe 옆의 <AgentName>.exe)
        /// </summary>
        private static string AgentPath(string agentName)
        {
            return Path.Combine(AgentFolder, agentName + ".exe");
        }

        /// <summary>
        /// 에이전트 프로그램 설치 여부
        /// </summary>
        public static bool AgentExists(string agentName)
        {
            return File.Exists(AgentPath(agentName));
        }

        /// <summary>
        /// 에이전트 실행 (이미 실행 중이면 그대로 둠)
        /// </summary>
        /// <returns>설치되어 있지 않으면 false</returns>
        public static bool ExecuteAgent(string agentName)
        {
            if (!AgentExists(agentName))
                return false;

            if (Process.GetProcessesByName(agentName).Length == 0)
            {
                Process.Start(AgentPath(agentName));
            }
            return true;
        }

        /// <summary>
        /// 에이전트가 포트를 열 때까지 (제한 시간 안에서) 다시 시도하며 요청을 보내고 응답을 받음
        /// </summary>
        /// <param name="url">에이전트 주소</param>
        /// <param name="port">에이전트 포트 (url 에 들어 있음)</param>
        /// <param name="body">요청 JSON</param>
        /// <param name="timeout">제한 시간 (밀리초)</param>
        public static string RequestClientAgent(string url, int port, string body, int timeout)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                try
                {
                    return Post(url, body, timeout);
                }
                catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure && DateTime.Now < deadline)
                {
                    // 방금 실행한 에이전트가 아직 포트를 열지 않음
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// JSON 본문 POST 후 응답 문자열 반환
        /// </summary>
        private static string Post(string url, string body, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 업데이터 실행
        /// </summary>
        public static void ExecuteUpdater(string webPortalURL, string agentName, string tokenID)
        {
            Process.Start(AgentPath("QuamevelUpdater"), string.Format("\"{0}\" \"{1}\" \"{2}\"", webPortalURL, agentName, tokenID));
        }
    }
}
