/*
 * Dispatches encrypted JSON requests to a set of local helper agents, each reached over HTTP on
 * localhost at a fixed port. The constructor runs once per instance. It finds the user of an
 * active terminal-services session, sets up and prunes logs, writes a per-user registry value and
 * restarts ctfmon, then adds a firewall rule and URL-protocol registry entries. FunctionProxy
 * decrypts and decodes each request, parses it and switches on MainMethod. SetMinionAgent fills
 * the shared name-to-port dictionary on demand, and the CallMinionAgent and status branches read
 * from it. MaskSecrets hides sensitive fields before request text is logged, and the nested
 * Classes types are the JSON shapes serialized and deserialized along the way.
 */
using Cassia;
using Zalvinor.Quamevel.Agent;
using Zalvinor.Quamevel.Log;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using static Zalvinor.Quamevel.Agent.Classes;

namespace Zalvinor.Quamevel.Agent
{
    /// <summary>
    /// Agent 들을 통제하는 클래스
    /// </summary>
    public class AgentHelper
    {
        /// <summary>
        /// 전자세금계산서 Agent
        /// </summary>
        private const string INVOICE = "QuamevelInvoice";
        /// <summary>
        /// RemoteApp Agent
        /// </summary>
        private const string REMOTEAPP = "QuamevelRemoteApp";
        /// <summary>
        /// 스크래핑 Agent
        /// </summary>
        private const string SCRAPPING = "QuamevelScrapping";
        /// <summary>
        /// 인쇄 Agent
        /// </summary>
        private const string PRINT = "QuamevelPrint";
        /// <summary>
        /// 팩스 Agent
        /// </summary>
        private const string FAX = "QuamevelFax";
        /// <summary>
        /// NTS 모바일 Agent
        /// </summary>
        private const string NTS = "QuamevelNTS";
        /// <summary>
        /// Tax 모바일 Agent
        /// </summary>
        private const string TAX = "QuamevelTax";
        /// <summary>
        /// YETax 앱 Agent
        /// </summary>
        private const string YETAX = "QuamevelYETax";
        /// <summary>
        /// 인증서 에이전트
        /// </summary>
        private const string CERT = "QuamevelCert";
        /// <summary>
        /// NEO RS10 에이전트
        /// </summary>
        private const string NEORS = "QuamevelNeoRS";
        /// <summary>
        /// 스타트 에이전트
        /// </summary>
        private const string OPStarter = "QuamevelOPStarter";
        /// <summary>
        /// 에이전트 이름
        /// </summary>
        private const string WEHAGOAGENT = "QuamevelAgent";
        /// <summary>
        /// 에이전트 버전정보
        /// </summary>
        private const string WEHAGOAGENT_VERSION = "1.0.1.5";
        /// <summary>
        /// 기준이 되는 agent 이름과 포트를 저장하는 Dictionary
        /// </summary>
        Dictionary<string, int> minionAgentDic = new Dictionary<string, int>();

        /// <summary>
        /// 클래스 타입
        /// </summary>
        private readonly Type classType = typeof(AgentHelper);
        /// <summary>
        /// 생성자
        /// </summary>
        public AgentHelper()
        {
            // 로그 파일에 쓰여질 구분자 역할의 문자열
            string logObjectName = string.Empty;

            //현재 접속중인 세션 목록 가져오기
            ITerminalServicesManager manager = new TerminalServicesManager();
            // The loop overwrites logObjectName for every matching session, so when several are
            // active the last one enumerated wins; when none are active the value stays empty.
            foreach (ITerminalServicesSession session in manager.GetSessions())
            {
                // 세션에 접속중인 계정이 있고 해당 계정이 활성화 상태에 있을 때
                if (session.UserAccount != null
                    && session.ConnectionState == ConnectionState.Active)
                {
                    // 사용자 이름 추출
                    logObjectName = session.UserName;
                }
            }


            // The drive value is formatted in front of ':\', so systemDrive holds only the drive
            // letter; a value of C gives a path that starts with C:\.
            string logFilePath = string.Format(@"{0}:\zalvinor\Quamevel\Logs\Agent\", QuamevelAgentUtil.systemDrive);
            // The logger is initialized before the first LogWrite call in this constructor, and
            // the old-file cleanup on the next line runs after it with the argument 5.
            QuamevelLog.initLogger("MasterAgent", logFilePath, string.Format(@"{0}:\zalvinor\Quamevel", QuamevelAgentUtil.systemDrive));
            QuamevelLog.Delete(logFilePath, 5);
            QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, "\r\n\r\nQuamevel MasterAgent Start");
            //ctfmon 4글자 한글 입력 실행 안되는 문제 해결
            try
            {
                // The registry value is written for all users first, and only then is ctfmon
                // killed and restarted, so the restarted process starts after the value is in
                // place.
                string ctfmonSubKey = @"Software\Microsoft\Input\TSF\TSF3Override\{A028AE76-01B1-46C2-99C4-ACD9858AE02F}";
                string ctfmonValue = "NoTsf3Override5";
                int ctfmonValueData = 1;
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, "NoTsf3Override5 레지스트리값 변경");
                QuamevelAgentUtil.SetRegistryForAllUsers(ctfmonSubKey, ctfmonValue, ctfmonValueData);
                
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, "ctfmon 프로세스 종료");
                QuamevelAgentUtil.ProcessKillByName("ctfmon");

                // The one-second pause gives the killed ctfmon time to exit before a new instance
                // is started from System32 on the system drive.
                System.Threading.Thread.Sleep(1000);
                Process.Start(string.Format(@"{0}:\Windows\System32\ctfmon.exe", QuamevelAgentUtil.systemDrive));
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, "ctfmon 프로세스 다시 실행 완료");

                // InBoundRule and the protocol registration below share the try block with the
                // ctfmon steps, so if any earlier step throws, the firewall rule and the registry
                // entries are skipped too.
                QuamevelAgentUtil.InBoundRule();

                //클라이언트 사용자 레지스트리에 에이전트 실행가능하게  쓰기
                QuamevelAgentUtil.RegistryWrite(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, "SOFTWARE\\Classes\\QuamevelAgent", "URL protocol", "", RegistryValueKind.String);
                // Together with the previous line this registers a URL protocol: the empty 'URL
                // protocol' value marks the class key as a protocol handler, and the
                // shell\open\command default value launches the agent executable with the invoked
                // URL passed as %1.
                QuamevelAgentUtil.RegistryWrite(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, "SOFTWARE\\Classes\\QuamevelAgent\\shell\\open\\command", "", string.Format("\"{0}:\\Zalvinor\\Quamevel\\QuamevelAgent.exe\" \"%1\"", QuamevelAgentUtil.systemDrive), RegistryValueKind.String);
            }
            catch (Exception e)
            {
                // Any failure is logged at Info level with the ctfmon message, even when a later
                // step is the one that failed, and the constructor then returns normally without
                // rethrowing.
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, "ctfmon 프로세스 다시 실행 오류 : " + e.ToString());
            }
        }

        /// <summary>
        /// 함수 실행 프록시
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string FunctionProxy(string value)
        {
            // retValue stays empty for an empty input and for any MainMethod the switch does not
            // match, so the caller gets an empty string in both cases.
            string retValue = string.Empty;
            try
            {
                if (value == "")
                    return retValue;

                // Decoding runs in a fixed order: AES decrypt, UTF-8 URL decode, then '*' back to
                // ':'. Requests carry ':' as '*', so for example {"Method"*"AgentCheck"} becomes
                // {"Method":"AgentCheck"} before it is parsed.
                string stringParam = QuamevelAgentUtil.AES_decrypt(value);
                stringParam = HttpUtility.UrlDecode(stringParam, Encoding.UTF8);
                stringParam = stringParam.Replace("*", ":");
                // The lowercase key agentName is renamed to AgentName so the lookups below match.
                // The replacement applies to the substring anywhere in the text, not only to keys.
                stringParam = stringParam.Replace("agentName", "AgentName");

                // Only the masked text is logged. If masking throws, MaskSecrets returns an empty
                // string, and the log line then shows no value.
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("value : {0}", MaskSecrets(stringParam)));

                // JObject.Parse throws on malformed JSON or on a root that is not an object; the
                // catch at the bottom turns that into E001.
                JObject stringParamObj = JObject.Parse(stringParam);
                ResultObject resultObject = new ResultObject();

                // Both MainMethod and AgentName are required. Every branch reads AgentName through
                // .Value, so this check keeps those reads from dereferencing a missing property.
                if (stringParamObj.Property("MainMethod") == null || stringParamObj.Property("AgentName") == null)
                {
                    retValue = QuamevelAgentUtil.resultData("E010", "JSON 형식이 잘못되었습니다.");
                }
                else
                {
                    string mainMethod = stringParamObj.Property("MainMethod").Value.ToString();

                    switch (mainMethod)
                    {
                        case "CallMinionAgent":
                            {
                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("CallMinionAgent 실행 : {0}", stringParamObj.Property("AgentName").Value.ToString()));

                                // SetMinionAgent must run before TryGetValue because the
                                // dictionary starts empty and is only filled there. An unknown
                                // name is never added, so the lookup fails and E020 is returned.
                                SetMinionAgent(stringParamObj.Property("AgentName").Value.ToString());

                                int outMinionAgentPort = 0;
                                if (minionAgentDic.TryGetValue(stringParamObj.Property("AgentName").Value.ToString(), out outMinionAgentPort))
                                {
                                    // The agent name also serves as the process name. The agent is
                                    // launched only when no process with that exact name is
                                    // running, and ExecuteAgent's result is not used in this
                                    // branch.
                                    if (Process.GetProcessesByName(stringParamObj.Property("AgentName").Value.ToString()).Length == 0)
                                    {
                                        QuamevelAgentUtil.ExecuteAgent(stringParamObj.Property("AgentName").Value.ToString());
                                    }

                                    // For NEORS, the request is handled according to its Method
                                    // property. If Method is missing, .Value throws and the
                                    // request ends in E001.
                                    if (stringParamObj.Property("AgentName").Value.ToString().Equals(NEORS, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        if (stringParamObj.Property("Method").Value.ToString().Equals("RunRS10Agent", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // RS10AgentID 생성 및 적용
                                            string rs10AgentID = QuamevelAgentUtil.RegistryRead(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, @"SOFTWARE\zalvinor\quamevel\rs10", "RS10AgentID");
                                            // The string "NULL" from RegistryRead is treated as
                                            // meaning no ID is stored yet. In that case a new GUID
                                            // is generated and written back, so later calls reuse
                                            // the same ID.
                                            if (rs10AgentID == "NULL")
                                            {
                                                rs10AgentID = Guid.NewGuid().ToString();
                                                QuamevelAgentUtil.RegistryWrite(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, @"SOFTWARE\zalvinor\quamevel\rs10", "RS10AgentID", rs10AgentID, RegistryValueKind.String);
                                            }

                                            // The request is parsed again into the typed
                                            // JsonObject so PCUID can be set, then serialized,
                                            // with ':' swapped to '*', and encrypted into value.
                                            // The payload forwarded below therefore carries the ID
                                            // instead of the caller's original text.
                                            JsonObject jsonObj = QuamevelAgentUtil.DeserializeJson<JsonObject>(stringParam);
                                            jsonObj.Params.PCUID = rs10AgentID;
                                            value = QuamevelAgentUtil.AES_encrypt(QuamevelAgentUtil.SerializeJSon(jsonObj).Replace(":", "*"));
                                            QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("stringParam : {0}", MaskSecrets(stringParam)));
                                        }
                                        else if (stringParamObj.Property("Method").Value.ToString().Equals("GetRS10AgentID", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // GetRS10AgentID replies at once without contacting
                                            // the agent and returns whatever RegistryRead gives,
                                            // without the ID generation that RunRS10Agent
                                            // performs.
                                            string rs10AgentID = QuamevelAgentUtil.RegistryRead(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, @"SOFTWARE\zalvinor\quamevel\rs10", "RS10AgentID");
                                            resultObject.resultCode = HttpUtility.UrlEncode("0000");
                                            resultObject.resultMsg = HttpUtility.UrlEncode("GetRS10AgentID", Encoding.UTF8).Replace(" + ", "%20");
                                            resultObject.RS10AgentID = rs10AgentID;
                                            return QuamevelAgentUtil.SerializeJSon(resultObject);
                                        }
                                        else if (stringParamObj.Property("Method").Value.ToString().Equals("SetRS10AgentID", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // SetRS10AgentID replaces any stored ID with a fresh
                                            // GUID on every call, whereas RunRS10Agent keeps an ID
                                            // that already exists.
                                            string rs10AgentID = Guid.NewGuid().ToString();
                                            QuamevelAgentUtil.RegistryWrite(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, @"SOFTWARE\zalvinor\quamevel\rs10", "RS10AgentID", rs10AgentID, RegistryValueKind.String);
                                            resultObject.resultCode = HttpUtility.UrlEncode("0000");
                                            resultObject.resultMsg = HttpUtility.UrlEncode("SetRS10AgentID", Encoding.UTF8).Replace(" + ", "%20");
                                            resultObject.RS10AgentID = rs10AgentID;
                                            return QuamevelAgentUtil.SerializeJSon(resultObject);
                                        }
                                    }

                                    // The forwarded body pairs the target agent name with value,
                                    // which is still the encrypted string as received, or the
                                    // rebuilt one for RunRS10Agent.
                                    MinionAgentParam map = new MinionAgentParam();
                                    map.agent = stringParamObj.Property("AgentName").Value.ToString();
                                    map.value = value;

                                    // The target URL is localhost, then the mapped port, then the
                                    // agent name as the path. Timeout comes from the request when
                                    // present and goes through int.Parse, so a non-numeric value
                                    // throws and yields E001; otherwise the default 120000 is
                                    // passed.
                                    if (stringParamObj.Property("Timeout") != null)
                                    {
                                        retValue = QuamevelAgentUtil.RequestClientAgent(string.Format("http://localhost:{0}/{1}", outMinionAgentPort, stringParamObj.Property("AgentName")?.Value.ToString()), outMinionAgentPort, QuamevelAgentUtil.SerializeJSon(map), int.Parse(stringParamObj.Property("Timeout").Value.ToString()));
                                    }
                                    else
                                    {
                                        retValue = QuamevelAgentUtil.RequestClientAgent(string.Format("http://localhost:{0}/{1}", outMinionAgentPort, stringParamObj.Property("AgentName")?.Value.ToString()), outMinionAgentPort, QuamevelAgentUtil.SerializeJSon(map), 120000);
                                    }
                                }
                                else
                                {
                                    // This reply is returned when the name has no port mapping.
                                    // bool.ToString yields "False" with a capital F, and the same
                                    // holds for the other true/false replies built this way.
                                    retValue = QuamevelAgentUtil.resultData("E020", false.ToString());
                                }
                            }
                            break;
                        case "GetMinionAgentStatus":
                            // A status request for the master agent itself is answered from the
                            // version constant, with no HTTP call.
                            if (stringParamObj.Property("AgentName").Value.ToString().Equals(WEHAGOAGENT, StringComparison.CurrentCultureIgnoreCase))
                            {
                                retValue = QuamevelAgentUtil.resultData("0000", WEHAGOAGENT_VERSION);
                            }
                            else
                            {
                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("GetMinionAgentStatus 실행 : {0}", stringParamObj.Property("AgentName").Value.ToString()));

                                SetMinionAgent(stringParamObj.Property("AgentName").Value.ToString());
                                // Here ExecuteAgent is called every time and its bool result
                                // decides the reply. If it returns true for a name with no port
                                // mapping, retValue stays empty.
                                if (QuamevelAgentUtil.ExecuteAgent(stringParamObj.Property("AgentName").Value.ToString()))
                                {
                                    int outMinionAgentPort = 0;
                                    if (minionAgentDic.TryGetValue(stringParamObj.Property("AgentName").Value.ToString(), out outMinionAgentPort))
                                    {
                                        MinionAgentParam map = new MinionAgentParam();
                                        map.agent = stringParamObj.Property("AgentName").Value.ToString();
                                        // A fixed AgentCheck request is written with '*' in place
                                        // of ':' to match the decoding convention, then encrypted.
                                        // It is sent with a timeout of 3000, far shorter than the
                                        // 120000 default used by CallMinionAgent.
                                        map.value = QuamevelAgentUtil.AES_encrypt("{\"Method\"*\"AgentCheck\"}");
                                        retValue = QuamevelAgentUtil.RequestClientAgent(string.Format("http://localhost:{0}/{1}", outMinionAgentPort, stringParamObj.Property("AgentName").Value.ToString()), outMinionAgentPort, QuamevelAgentUtil.SerializeJSon(map), 3000);
                                    }
                                }
                                else
                                {
                                    retValue = QuamevelAgentUtil.resultData("E020", false.ToString());
                                }

                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("GetMinionAgentStatus 결과 : {0}", retValue));
                            }
                            break;
                        case "GetMinionAgentSetupStatus":
                            if (stringParamObj.Property("AgentName").Value.ToString().Equals(WEHAGOAGENT, StringComparison.CurrentCultureIgnoreCase))
                            {
                                retValue = QuamevelAgentUtil.resultData("0000", WEHAGOAGENT_VERSION);
                            }
                            else
                            {
                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("GetMinionAgentSetupStatus 실행 : {0}", stringParamObj.Property("AgentName").Value.ToString()));

                                SetMinionAgent(stringParamObj.Property("AgentName").Value.ToString());

                                // For FAX, setup is judged by a Location value under either the
                                // native or the WOW6432Node registry path, so an install recorded
                                // in either place reports true. Other agents rely on AgentExists.
                                // Both cases reply with code 0000 whether the answer is true or
                                // false.
                                if (stringParamObj.Property("AgentName").Value.ToString().Equals(FAX, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    if (QuamevelAgentUtil.RegistryRead(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, @"SOFTWARE\KICOM\QuamevelFAX", "Location") != "NULL")
                                    {
                                        retValue = QuamevelAgentUtil.resultData("0000", true.ToString());
                                    }
                                    else if (QuamevelAgentUtil.RegistryRead(QuamevelAgentUtil.RegistryBasicKey.LOCAL_MACHINE, @"SOFTWARE\WOW6432Node\KICOM\QuamevelFAX", "Location") != "NULL")
                                    {
                                        retValue = QuamevelAgentUtil.resultData("0000", true.ToString());
                                    }
                                    else
                                    {
                                        retValue = QuamevelAgentUtil.resultData("0000", false.ToString());
                                    }
                                }
                                else
                                {
                                    retValue = QuamevelAgentUtil.resultData("0000", QuamevelAgentUtil.AgentExists(stringParamObj.Property("AgentName").Value.ToString()).ToString());
                                }

                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("GetMinionAgentSetupStatus 결과 : {0}", retValue));
                            }
                            break;
                        case "ExecuteUpdater":
                            {
                                // Params is parsed before the AgentName check, so even the
                                // self-version branch needs a Params property holding valid JSON;
                                // without it the exception leads to E001.
                                JObject paramObject = JObject.Parse(stringParamObj.Property("Params").Value.ToString());

                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, string.Format("ExecuteUpdater 실행 : {0}", stringParamObj.Property("AgentName").Value.ToString()));
                                if (stringParamObj.Property("AgentName").Value.ToString().Equals(WEHAGOAGENT, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // For the master agent the reply is the running assembly's
                                    // version in Major.Minor.Build.Revision form, for example
                                    // 2.3.0.14. This value comes from the assembly, not from
                                    // WEHAGOAGENT_VERSION, which the status calls return.
                                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                                    retValue = QuamevelAgentUtil.resultData("0000", string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision));
                                }
                                else
                                {
                                    // Params must contain webPortalURL and TokenID. The reply is
                                    // "true" whenever ExecuteUpdater returns without throwing.
                                    QuamevelAgentUtil.ExecuteUpdater(paramObject.Property("webPortalURL").Value.ToString(), stringParamObj.Property("AgentName").Value.ToString(), paramObject.Property("TokenID").Value.ToString());
                                    retValue = QuamevelAgentUtil.resultData("0000", "true");
                                }
                            }
                            break;
                        case "EnableHE":
                            if (stringParamObj.Property("AgentName").Value.ToString().Equals(WEHAGOAGENT, StringComparison.CurrentCultureIgnoreCase))
                            {
                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, "ActiveHE 실행");
                                // EnableHE appends one hosts-file entry prefixed with CRLF so it
                                // starts on its own line. Repeated calls append the same line
                                // again.
                                File.AppendAllText(string.Format(@"{0}:\Windows\System32\drivers\etc\hosts", QuamevelAgentUtil.systemDrive), "\r\n10.105.2.50 dev.api.service.example");
                                retValue = QuamevelAgentUtil.resultData("0000", true.ToString());
                            }
                            else
                            {
                                retValue = QuamevelAgentUtil.resultData("0000", false.ToString());
                            }
                            break;
                        case "DisableHE":
                            if (stringParamObj.Property("AgentName").Value.ToString().Equals(WEHAGOAGENT, StringComparison.CurrentCultureIgnoreCase))
                            {
                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Info, "DeactiveHE 실행");
                                // DisableHE rewrites the hosts file and keeps every line that
                                // lacks the marker substring. This removes every copy added by
                                // EnableHE and any other line that contains the substring.
                                // AppendLine ends each kept line with Environment.NewLine.
                                string[] hosts = File.ReadAllLines(string.Format(@"{0}:\Windows\System32\drivers\etc\hosts", QuamevelAgentUtil.systemDrive));
                                StringBuilder newHosts = new StringBuilder();
                                foreach (string host in hosts)
                                {
                                    if (!host.Contains("api.service.example"))
                                    {
                                        newHosts.AppendLine(host);
                                    }
                                }
                                File.WriteAllText(string.Format(@"{0}:\Windows\System32\drivers\etc\hosts", QuamevelAgentUtil.systemDrive), newHosts.ToString());
                                retValue = QuamevelAgentUtil.resultData("0000", true.ToString());
                            }
                            else
                            {
                                retValue = QuamevelAgentUtil.resultData("0000", false.ToString());
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception raised in this method, including parse errors, missing
                // properties, bad Timeout values and hosts-file I/O failures, is logged as Fatal
                // and reported as E001. The early RS10 returns bypass this handler because they
                // return normally.
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.Fatal, string.Format("FunctionProxy 오류 발생 : {0}", e.ToString()));
                retValue = QuamevelAgentUtil.resultData("E001", "시스템 에러입니다.");
            }
            return retValue;
        }

        /// <summary>
        /// 로그에 남기기 전 비밀번호 등 민감한 값을 가림
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static string MaskSecrets(string json)
        {
            // When the root is a plain JSON value rather than an object or array, the input is
            // returned unchanged. When parsing fails, an empty string is returned, so unparsable
            // text is not logged as it is.
            try
            {
                JContainer container = JToken.Parse(json) as JContainer;
                if (container == null)
                    return json;

                // ToList takes a snapshot of the properties before any value is replaced, so the
                // Descendants sequence is not changed while it is enumerated. Matching is a
                // case-insensitive substring test at any depth: certFilePassword, webIDPassword,
                // usb_pin_no and hashKey all become "****".
                foreach (JProperty property in container.Descendants().OfType<JProperty>().ToList())
                {
                    string name = property.Name.ToLowerInvariant();
                    if (name.Contains("password") || name.Contains("pin_no") || name.Contains("hashkey"))
                        property.Value = "****";
                }
                // Formatting.None writes the result on one line, so the logged text can differ in
                // whitespace from the input.
                return container.ToString(Formatting.None);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds the fixed port for a known agent name on first use and does nothing for names
        /// already present or not known. The switch is case-sensitive, while the status branches
        /// compare names ignoring case, so a name sent with different casing passes those checks
        /// but gets no port.
        /// </summary>
        private void SetMinionAgent(string minionAgentName)
        {
            if (!minionAgentDic.ContainsKey(minionAgentName))
            {
                int port = 0;
                switch (minionAgentName)
                {
                    // WEHAGOAGENT gets 8233 and the other agents get 8234 through 8242, except
                    // INVOICE, which gets 17107. These values become the localhost ports that
                    // requests are sent to.
                    case WEHAGOAGENT:
                        port = 8233;
                        break;
                    case REMOTEAPP:
                        port = 8234;
                        break;
                    case SCRAPPING:
                        port = 8235;
                        break;
                    case PRINT:
                        port = 8236;
                        break;
                    case INVOICE:
                        port = 17107;
                        break;
                    case NTS:
                        port = 8237;
                        break;
                    case TAX:
                        port = 8238;
                        break;
                    case YETAX:
                        port = 8239;
                        break;
                    case CERT:
                        port = 8240;
                        break;
                    case NEORS:
                        port = 8241;
                        break;
                    case OPStarter:
                        port = 8242;
                        break;



                    default:
                        return;
                }
                // The ContainsKey check above keeps this Add from seeing a name that is already
                // stored.
                minionAgentDic.Add(minionAgentName, port);
            }            
        }

    }


    /// <summary>
    /// Holds scraping-related settings as properties and nests the JSON shapes used by the agent.
    /// AgentHelper imports it with using static, so the nested types are referenced without
    /// qualification.
    /// </summary>
    public class Classes
    {
        public string scrappingApiURL { get; set; }
        public string WebDomain { get; set; }
        public string globalType { get; set; }
		public string CompanyNo { get; set; }
		public string CompanyCode { get; set; }
		public string isCompanyChange { get; set; }
        public string report { get; set; }
        /// <summary>
        /// Each entry is a ScrappingInfo. Its login_password, certification_password, cb_password
        /// and usb_pin_no fields match the MaskSecrets patterns, so they are hidden whenever they
        /// appear in logged request text.
        /// </summary>
        public List<ScrappingInfo> ScrappingList { get; set; }

        /// <summary>
        /// Reply body built directly by the RS10 ID branches instead of through resultData.
        /// resultMsg is typed object so it can hold any serializable value.
        /// </summary>
        public class ResultObject
        {
            public string resultCode { get; set; }
            public object resultMsg { get; set; }
            public string systemDrive { get; set; }
            public string RS10AgentID { get; set; }            
        }

        /// <summary>
        /// Envelope posted to a local agent: agent names the target, and value carries the
        /// encrypted request string.
        /// </summary>
        public class MinionAgentParam
        {
            public string agent { get; set; }
            public object value { get; set; }
        }

        /// <summary>
        /// Typed view of a request, used when a request has to be rewritten before it is forwarded.
        /// Timeout is kept as a string here, while FunctionProxy reads it from the JObject and
        /// applies int.Parse.
        /// </summary>
        public class JsonObject
        {
            public string MainMethod { get; set; }
            public string Method { get; set; }
            public string AgentName { get; set; }
            public string Timeout { get; set; }
            public Params Params { get; set; }
        }

        /// <summary>
        /// All fields are strings. The RunRS10Agent branch sets only PCUID. When logged,
        /// MaskSecrets hides hashKey, password, certFilePassword, newCertFilePassword and
        /// webIDPassword.
        /// </summary>
        public class Params
        {
            public string ALIAS { get; set; }
            public string VUID { get; set; }
            public string LOGINDATE { get; set; }
            public string hashKey { get; set; }
            public string LOCALIP { get; set; }
            public string COMNAME { get; set; }
            public string CompanyNo { get; set; }
            public string PCUID { get; set; }
            public string Agent { get; set; }
            public string AppID { get; set; }
            public string authentiCode { get; set; }
            public string certFilePassword { get; set; }
            public string certPath { get; set; }
            public string ContextRoot { get; set; }
            public string driveName { get; set; }
            public string encFileList { get; set; }
            public string filePath { get; set; }
            public string folderPath { get; set; }
            public string fromDriveName { get; set; }
            public string HostIP { get; set; }
            public string HostName { get; set; }
            public string HostPort { get; set; }
            public string IEClose { get; set; }
            public string IEHistoryDel { get; set; }
            public string ImgPath { get; set; }
            public string isCertExists { get; set; }
            public string Location { get; set; }
            public string mobilePubKey { get; set; }
            public string Name { get; set; }
            public string newCertFilePassword { get; set; }
            public string Param { get; set; }
            public string password { get; set; }
            public string Path { get; set; }
            public string PortalIP { get; set; }
            public string PortalPort { get; set; }
            public string PortalURL { get; set; }
            public string qrType { get; set; }
            public string RandomKey { get; set; }
            public string selectDisk { get; set; }
            public string SeqNum { get; set; }
            public string siteDomain_userID { get; set; }
            public string storagePubKey { get; set; }
            public string TimerSec { get; set; }
            public string toDriveName { get; set; }
            public string TokenID { get; set; }
            public string Type { get; set; }
            public string Url { get; set; }
            public string UserID { get; set; }
            public string VmIP { get; set; }
            public string VMName { get; set; }
            public string webIDPassword { get; set; }
            public string webPortalURL { get; set; }
            public string report { get; set; }

        }
    }
}
