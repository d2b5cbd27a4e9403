// 대체 구현(stand-in): 이 저장소에 없는 스위트의 다른 프로그램, 곧 미니언 에이전트들
// (<AgentName>.exe, 각자의 포트) 과 업데이터 (QuamevelUpdater.exe) 를 대신한다.
// 미니언 이름으로 복사되면 그 에이전트의 포트에서 요청을 받아 복호화한 value 를 그대로 돌려주고,
// QuamevelUpdater.exe 로 복사되면 받은 인자를 작업 폴더의 QuamevelUpdater.log 에 한 줄로 남긴다.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Zalvinor.Quamevel.Agent;
using static Zalvinor.Quamevel.Agent.Classes;

namespace Zalvinor.Quamevel.Agent.Stubs
{
    /// <summary>
    /// 미니언 에이전트와 업데이터 대체 프로그램
    /// </summary>
    public static class MinionAgentStub
    {
        /// <summary>
        /// 미니언 에이전트 이름과 포트 (AgentHelper.SetMinionAgent 와 같음)
        /// </summary>
        private static readonly Dictionary<string, int> minionAgentPorts = new Dictionary<string, int>
        {
            { "QuamevelRemoteApp", 8234 },
            { "QuamevelScrapping", 8235 },
            { "QuamevelPrint", 8236 },
            { "QuamevelInvoice", 17107 },
            { "QuamevelNTS", 8237 },
            { "QuamevelTax", 8238 },
            { "QuamevelYETax", 8239 },
            { "QuamevelCert", 8240 },
            { "QuamevelNeoRS", 8241 },
            { "QuamevelOPStarter", 8242 }
        };

        public static void Main(string[] args)
        {
            string agentName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            if (agentName == "QuamevelUpdater")
            {
                File.AppendAllText("QuamevelUpdater.log", string.Join(" ", args) + Environment.NewLine);
                return;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/{1}/", minionAgentPorts[agentName], agentName));
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                // 이미 같은 에이전트가 포트를 쓰고 있으면 조용히 끝냄
                return;
            }

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                MinionAgentParam param = QuamevelAgentUtil.DeserializeJson<MinionAgentParam>(body);
                byte[] answer = Encoding.UTF8.GetBytes(QuamevelAgentUtil.resultData("0000", QuamevelAgentUtil.AES_decrypt(param.value.ToString())));
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }
    }
}
