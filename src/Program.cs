/*
 * Runs a local HTTP endpoint on localhost port 8233 that reads each request body as JSON, passes
 * its value field to AgentHelper.FunctionProxy, and sends back the returned string as UTF-8 plain
 * text. Main creates one AgentHelper and serves requests one at a time on a single thread, so a
 * slow proxy call delays the next request. An exception while handling a request is logged at
 * Fatal level and the status set to 400, and the response is closed in every case.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Zalvinor.Quamevel.Log;
using static Zalvinor.Quamevel.Agent.Classes;

namespace Zalvinor.Quamevel.Agent
{
    /// <summary>
    /// 마스터 에이전트 시작 클래스
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 웹 페이지의 요청을 받는 주소
        /// </summary>
        private const string AGENT_URL = "http://localhost:8233/QuamevelAgent/";

        /// <summary>
        /// 에이전트 시작 (URL 프로토콜의 인자는 쓰지 않음)
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            // Created once before listening and reused for every request, so any state it keeps
            // carries over between calls.
            AgentHelper agentHelper = new AgentHelper();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(AGENT_URL);
            // Start is not guarded, so Main ends with an exception when the prefix cannot be
            // registered.
            listener.Start();

            // GetContext blocks until a request arrives, and Respond runs synchronously, so
            // requests are answered strictly in arrival order.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Respond(agentHelper, context);
            }
        }

        /// <summary>
        /// 요청 본문(MinionAgentParam)의 value 를 FunctionProxy 에 넘기고 결과를 응답
        /// </summary>
        private static void Respond(AgentHelper agentHelper, HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            // Added before the try so error responses carry it too, letting a page from any origin
            // read the answer.
            response.AddHeader("Access-Control-Allow-Origin", "*");
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                MinionAgentParam param = QuamevelAgentUtil.DeserializeJson<MinionAgentParam>(body);
                // An empty body deserializes to null and a missing value gives null, so both reach
                // FunctionProxy as an empty string.
                byte[] answer = Encoding.UTF8.GetBytes(agentHelper.FunctionProxy(param?.value?.ToString() ?? string.Empty));
                response.ContentType = "text/plain; charset=utf-8";
                // The length is the UTF-8 byte count, not the character count; a Korean character
                // takes three bytes.
                response.ContentLength64 = answer.Length;
                response.OutputStream.Write(answer, 0, answer.Length);
            }
            catch (Exception e)
            {
                QuamevelLog.LogWrite(typeof(Program), QuamevelLog.Level.Fatal, string.Format("요청 처리 오류 : {0}", e.ToString()));
                response.StatusCode = 400;
            }
            finally
            {
                // In finally so a failed request is still answered instead of leaving the client
                // waiting.
                response.Close();
            }
        }
    }
}
