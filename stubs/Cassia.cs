// 대체 구현(stand-in): Windows 터미널 서비스 라이브러리 Cassia 를 대신한다.
// Cassia 패키지는 여기서 받을 수 없으므로 AgentHelper 가 부르는 멤버만 두고,
// 이 프로그램을 실행 중인 사용자의 세션 하나를 활성(Active) 상태로 돌려준다.
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Cassia
{
    /// <summary>
    /// 세션 연결 상태
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// 사용자가 로그온하여 활성화된 상태
        /// </summary>
        Active
    }

    /// <summary>
    /// 터미널 서비스 세션
    /// </summary>
    public interface ITerminalServicesSession
    {
        /// <summary>
        /// 세션에 로그온한 계정
        /// </summary>
        NTAccount UserAccount { get; }
        /// <summary>
        /// 세션 연결 상태
        /// </summary>
        ConnectionState ConnectionState { get; }
        /// <summary>
        /// 세션 사용자 이름
        /// </summary>
        string UserName { get; }
    }

    /// <summary>
    /// 터미널 서비스 관리자
    /// </summary>
    public interface ITerminalServicesManager
    {
        /// <summary>
        /// 세션 목록 가져오기
        /// </summary>
        IList<ITerminalServicesSession> GetSessions();
    }

    /// <summary>
    /// 현재 사용자의 세션만 알려주는 터미널 서비스 관리자
    /// </summary>
    public class TerminalServicesManager : ITerminalServicesManager
    {
        /// <summary>
        /// 현재 프로그램을 실행 중인 사용자의 세션 목록
        /// </summary>
        public IList<ITerminalServicesSession> GetSessions()
        {
            return new List<ITerminalServicesSession> { new TerminalServicesSession() };
        }

        /// <summary>
        /// 현재 사용자의 활성 세션
        /// </summary>
        private class TerminalServicesSession : ITerminalServicesSession
        {
            public NTAccount UserAccount { get; } = new NTAccount(Environment.UserDomainName, Environment.UserName);
            public ConnectionState ConnectionState { get; } = ConnectionState.Active;
            public string UserName { get; } = Environment.UserName;
        }
    }
}
