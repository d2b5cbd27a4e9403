/*
 * Exercises AgentHelper.FunctionProxy end to end: each request is written as JSON, AES-encrypted
 * with QuamevelAgentUtil, passed to the proxy, and the JSON answer parsed with its message
 * URL-decoded. Minion agents are faked by copies of /bin/true or shell scripts placed in the agent
 * folder and by one-shot HttpListeners on the minion ports, which capture what the proxy forwards.
 * The tests change the real registry, the hosts file and the log folder, and all share one static
 * AgentHelper.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zalvinor.Quamevel.Agent;

namespace Zalvinor.Quamevel.Agent.Tests
{
    /// <summary>
    /// AgentHelper.FunctionProxy 가 처리하는 요청과 에이전트 시작 테스트
    /// </summary>
    public class AgentHelperTests : IDisposable
    {
        /// <summary>
        /// Listeners opened by ServeOnce, kept so Dispose can close them after the test and free
        /// their ports for later tests.
        /// </summary>
        private readonly List<HttpListener> listeners = new List<HttpListener>();
        /// <summary>
        /// Static, so every test goes through the same instance, as the agent's Main does.
        /// </summary>
        private static readonly AgentHelper agentHelper = new AgentHelper();
        private static readonly string agentFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE where the NeoRS tests read and clear RS10AgentID.
        /// </summary>
        private const string RS10_KEY = @"SOFTWARE\zalvinor\quamevel\rs10";

        private static JObject Call(string json)
        {
            // Only for JSON answers; the forwarding test calls FunctionProxy directly because a
            // minion's raw answer such as "scrapped" is returned unchanged.
            return JObject.Parse(agentHelper.FunctionProxy(QuamevelAgentUtil.AES_encrypt(json)));
        }

        private static string Msg(JObject result)
        {
            // Reverses the URL encoding of resultMsg, in which spaces appear as %20; for example
            // "a%20b" becomes "a b".
            return Uri.UnescapeDataString(result.Value<string>("resultMsg"));
        }

        /// <summary>
        /// 에이전트 폴더에 실행 파일을 둔다 (/bin/true 복사본, script 가 있으면 그 내용의 셸 스크립트)
        /// </summary>
        private static void Install(string fileName, string script = null)
        {
            string path = Path.Combine(agentFolder, fileName);
            // A copy of /bin/true makes the agent look installed, and launching it exits at once;
            // overwrite is on so reruns do not fail.
            File.Copy("/bin/true", path, true);
            if (script != null)
                File.WriteAllText(path, script);
        }

        /// <summary>
        /// 미니언 포트에서 요청 하나를 받아 answer 로 응답하고 받은 본문을 돌려준다
        /// </summary>
        private Task<string> ServeOnce(int port, string agentName, string answer)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/{1}/", port, agentName));
            // Started before the proxy is called so the forwarded request is not refused.
            listener.Start();
            listeners.Add(listener);
            // Runs in the background because the test thread is itself blocked in FunctionProxy
            // waiting for this reply.
            return Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                // Closing ends the response, which lets the proxy's read of the answer finish.
                context.Response.Close();
                return body;
            });
        }

        public void Dispose()
        {
            foreach (HttpListener listener in listeners)
            {
                // Frees the prefix so a later test can listen on the same port, and ends a
                // GetContext still waiting for a request that never came.
                listener.Close();
            }
        }

        private static JObject ForwardedRequest(Task<string> received)
        {
            // Bounded at ten seconds so a request that never arrives fails the test instead of
            // hanging.
            Assert.True(received.Wait(10000));
            JObject map = JObject.Parse(received.Result);
            // The forwarded value is encrypted again; after decryption every '*' becomes ':' so
            // the text can be parsed as JSON.
            return JObject.Parse(QuamevelAgentUtil.AES_decrypt(map.Value<string>("value")).Replace("*", ":"));
        }

        [Fact]
        public void Start_LogsStartAndAnswersPostsOn8233()
        {
            // A fresh empty folder, because the log is later looked up in its first subfolder.
            string workFolder = Path.Combine(Path.GetTempPath(), "QuamevelAgentStart" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workFolder);
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(agentFolder, "QuamevelAgent.exe"));
            startInfo.WorkingDirectory = workFolder;
            startInfo.UseShellExecute = false;
            using (Process agent = Process.Start(startInfo))
            {
                try
                {
                    // The inner request uses '*' between names and values and asks the agent for
                    // its own status.
                    string body = "{\"agent\":\"QuamevelAgent\",\"value\":\"" + QuamevelAgentUtil.AES_encrypt("{\"MainMethod\"*\"GetMinionAgentStatus\",\"AgentName\"*\"QuamevelAgent\"}") + "\"}";
                    string answer = null;
                    // Up to 100 tries 300 ms apart, about 30 seconds, while the new process opens
                    // port 8233; a refused connection throws WebException.
                    for (int i = 0; answer == null && i < 100; i++)
                    {
                        try
                        {
                            answer = new WebClient().UploadString("http://localhost:8233/QuamevelAgent/", body);
                        }
                        catch (WebException)
                        {
                            Thread.Sleep(300);
                        }
                    }
                    Assert.Equal("1.0.1.5", Msg(JObject.Parse(answer)));

                    string log = File.ReadAllText(Directory.GetFiles(Directory.GetDirectories(workFolder)[0], "MasterAgent_*.log")[0]);
                    Assert.Contains("Quamevel MasterAgent Start", log);
                }
                finally
                {
                    // Main never returns, so the process must be killed before its folder can be
                    // deleted.
                    agent.Kill();
                    agent.WaitForExit();
                    Directory.Delete(workFolder, true);
                }
            }
        }

        [Fact]
        public void GetMinionAgentStatus_AnswersNotInstalledOrTheStartedMinionsCheck()
        {
            // QuamevelTax has no executable in the agent folder, so the answer is the
            // not-installed code E020.
            Assert.Equal("E020", Call("{\"MainMethod\":\"GetMinionAgentStatus\",\"AgentName\":\"QuamevelTax\"}").Value<string>("resultCode"));

            Install("QuamevelPrint.exe");
            // Listens on QuamevelPrint's port first so the forwarded AgentCheck gets "print" as
            // its answer.
            Task<string> received = ServeOnce(8236, "QuamevelPrint", "{\"resultCode\":\"0000\",\"resultMsg\":\"print\"}");
            JObject result = Call("{\"MainMethod\":\"GetMinionAgentStatus\",\"AgentName\":\"QuamevelPrint\"}");

            Assert.Equal("print", Msg(result));
            Assert.Equal("AgentCheck", ForwardedRequest(received).Value<string>("Method"));
        }

        [Fact]
        public void GetMinionAgentSetupStatus_AnswersVersionFaxRegistryOrInstallation()
        {
            // Both paths are cleared, without error if absent, so the fax check starts as False.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\KICOM\QuamevelFAX", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node\KICOM\QuamevelFAX", false);
            string fax = "{\"MainMethod\":\"GetMinionAgentSetupStatus\",\"AgentName\":\"QuamevelFax\"}";

            Assert.Equal("1.0.1.5", Msg(Call("{\"MainMethod\":\"GetMinionAgentSetupStatus\",\"AgentName\":\"QuamevelAgent\"}")));
            Assert.Equal("False", Msg(Call(fax)));
            // A Location value under the WOW6432Node path alone is enough to turn the answer to
            // True.
            QuamevelAgentUtil.RegistryWrite(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\KICOM\QuamevelFAX", "Location", @"C:\Fax", RegistryValueKind.String);
            Assert.Equal("True", Msg(Call(fax)));
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node\KICOM\QuamevelFAX", false);

            Install("QuamevelCert.exe");
            Assert.Equal("True", Msg(Call("{\"MainMethod\":\"GetMinionAgentSetupStatus\",\"AgentName\":\"QuamevelCert\"}")));
            // Setup status for these two depends only on whether the executable exists.
            Assert.Equal("False", Msg(Call("{\"MainMethod\":\"GetMinionAgentSetupStatus\",\"AgentName\":\"QuamevelYETax\"}")));
        }

        [Fact]
        public void CallMinionAgent_ForwardsRequestToAgentPortAndReturnsAnswer()
        {
            Task<string> received = ServeOnce(8235, "QuamevelScrapping", "scrapped");
            string value = QuamevelAgentUtil.AES_encrypt("{\"MainMethod\"*\"CallMinionAgent\",\"AgentName\"*\"QuamevelScrapping\",\"Method\"*\"Scrap\",\"Timeout\"*\"5000\"}");

            // The minion's answer comes back unchanged, not wrapped in a result JSON.
            Assert.Equal("scrapped", agentHelper.FunctionProxy(value));
            Assert.True(received.Wait(10000));
            JObject map = JObject.Parse(received.Result);
            Assert.Equal("QuamevelScrapping", map.Value<string>("agent"));
            // The proxy forwards the received ciphertext as is, without decrypting and
            // re-encrypting it.
            Assert.Equal(value, map.Value<string>("value"));
        }

        [Fact]
        public void CallMinionAgent_NeoRSPutsStoredRS10AgentIDAndGetsOrSetsIt()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RS10_KEY))
            {
                // Removing the value forces the first RunRS10Agent call to create and store a new
                // ID.
                key.DeleteValue("RS10AgentID", false);
            }

            Task<string> received = ServeOnce(8241, "QuamevelNeoRS", "run");
            Assert.Equal("run", agentHelper.FunctionProxy(QuamevelAgentUtil.AES_encrypt("{\"MainMethod\":\"CallMinionAgent\",\"AgentName\":\"QuamevelNeoRS\",\"Method\":\"RunRS10Agent\",\"Params\":{\"ALIAS\":\"a\"}}")));
            string stored = QuamevelAgentUtil.RegistryRead(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, RS10_KEY, "RS10AgentID");
            Assert.NotEqual("NULL", stored);
            // The stored ID is sent to the minion as Params.PCUID.
            Assert.Equal(stored, ForwardedRequest(received)["Params"].Value<string>("PCUID"));

            Assert.Equal(stored, Call("{\"MainMethod\":\"CallMinionAgent\",\"AgentName\":\"QuamevelNeoRS\",\"Method\":\"GetRS10AgentID\"}").Value<string>("RS10AgentID"));
            // SetRS10AgentID creates a different ID and overwrites the stored one.
            string renewed = Call("{\"MainMethod\":\"CallMinionAgent\",\"AgentName\":\"QuamevelNeoRS\",\"Method\":\"SetRS10AgentID\"}").Value<string>("RS10AgentID");
            Assert.NotEqual(stored, renewed);
            Assert.Equal(renewed, QuamevelAgentUtil.RegistryRead(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, RS10_KEY, "RS10AgentID"));
        }

        [Fact]
        public void ExecuteUpdater_AnswersVersionOrStartsUpdaterWithItsArguments()
        {
            string argsFile = Path.Combine(agentFolder, "updater-args.txt");
            // Deleted first so a file left by an earlier run cannot satisfy the check.
            File.Delete(argsFile);
            // The script writes the arguments it receives to argsFile, showing what the updater
            // was started with.
            Install("QuamevelUpdater.exe", "#!/bin/sh\necho \"$@\" > '" + argsFile + "'\n");

            // For QuamevelAgent the call answers with the version instead of starting the updater.
            Assert.Equal("1.0.1.5", Msg(Call("{\"MainMethod\":\"ExecuteUpdater\",\"AgentName\":\"QuamevelAgent\",\"Params\":{}}")));
            Assert.Equal("true", Msg(Call("{\"MainMethod\":\"ExecuteUpdater\",\"AgentName\":\"QuamevelPrint\",\"Params\":{\"webPortalURL\":\"https://portal\",\"TokenID\":\"T1\"}}")));
            for (int i = 0; !File.Exists(argsFile) && i < 50; i++)
            {
                Thread.Sleep(100);
            }
            // The file can exist before the script has finished writing to it, so the test waits a
            // little longer.
            Thread.Sleep(200);
            // The quotes around each argument are removed, leaving the portal URL, agent name and
            // token joined by spaces.
            Assert.Equal("https://portal QuamevelPrint T1", File.ReadAllText(argsFile).Trim());
        }

        [Fact]
        public void EnableHEAndDisableHE_AddAndRemoveHostsLineOnlyForQuamevelAgent()
        {
            string hosts = string.Format(@"{0}:\Windows\System32\drivers\etc\hosts", QuamevelAgentUtil.systemDrive);
            // The hosts file is reset to localhost and one other entry; after DisableHE only the
            // localhost line is left.
            File.WriteAllText(hosts, "127.0.0.1 localhost\r\n10.0.0.9 old.api.service.example\r\n");

            // Only QuamevelAgent may change the hosts file.
            Assert.Equal("False", Msg(Call("{\"MainMethod\":\"EnableHE\",\"AgentName\":\"QuamevelPrint\"}")));
            Assert.Equal("True", Msg(Call("{\"MainMethod\":\"EnableHE\",\"AgentName\":\"QuamevelAgent\"}")));
            Assert.Contains("dev.api.service.example", File.ReadAllText(hosts));

            Assert.Equal("True", Msg(Call("{\"MainMethod\":\"DisableHE\",\"AgentName\":\"QuamevelAgent\"}")));
            Assert.Equal("127.0.0.1 localhost", File.ReadAllText(hosts).Trim());
        }

        [Fact]
        public void FunctionProxy_AnswersErrorsAndMasksPasswordsInLog()
        {
            // Empty input gives an empty answer, not result JSON.
            Assert.Equal("", agentHelper.FunctionProxy(""));
            // Missing AgentName gives E010, and the password is sent so its masking in the log can
            // be checked.
            Assert.Equal("E010", Call("{\"MainMethod\":\"GetMinionAgentStatus\",\"Params\":{\"password\":\"s3cr3tPw\"}}").Value<string>("resultCode"));
            // Text that is not valid ciphertext gives E001.
            Assert.Equal("E001", JObject.Parse(agentHelper.FunctionProxy("not encrypted")).Value<string>("resultCode"));

            string logFile = Path.Combine(string.Format(@"{0}:\zalvinor\Quamevel\Logs\Agent\", QuamevelAgentUtil.systemDrive), string.Format("MasterAgent_{0:yyyyMMdd}.log", DateTime.Now));
            string log = File.ReadAllText(logFile);
            // The password value is written as asterisks, and the real value appears nowhere in
            // the log.
            Assert.Contains("\"password\":\"****\"", log);
            Assert.DoesNotContain("s3cr3tPw", log);
        }
    }
}
