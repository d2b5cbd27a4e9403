namespace Zalvinor.Quamevel.Agent
{
    /// <summary>
    /// 스크래핑 클래스 정보
    /// </summary>
    public class ScrappingInfo
    {
        /// <summary>
        /// 요청번호
        /// </summary>
        public string scrap_no { get; set; }
        /// <summary>
        /// 기관코드
        /// </summary>
        public string cb_code { get; set; }
        /// <summary>
        /// 사용자 아이디
        /// </summary>
        public string login_id { get; set; }
        /// <summary>
        /// 사용자 패스워드
        /// </summary>
        public string login_password { get; set; }
        /// <summary>
        /// 인증서 명
        /// </summary>
        public string certification_name { get; set; }
        /// <summary>
        /// 인증서 암호
        /// </summary>
        public string certification_password { get; set; }
        /// <summary>
        /// hardtoken PIN번호
        /// </summary>
        public string usb_pin_no { get; set; }
        /// <summary>
        /// 거래구분 (1,2,3,4)
        /// </summary>
        public string deal_type { get; set; }
        /// <summary>
        /// The credential fields login_password, certification_password, cb_password and usb_pin_no
        /// contain "password" or "pin_no". MaskSecrets in AgentHelper therefore blanks them when a
        /// request holding this class is logged. A renamed credential field must keep one of those
        /// substrings to stay masked.
        /// </summary>
        public string cb_no { get; set; }
        /// <summary>
        /// 조회 시작일자
        /// </summary>
        public string start_date { get; set; }
        /// <summary>
        /// 조회 종료일자
        /// </summary>
        public string end_date { get; set; }
        /// <summary>
        /// 은행비밀번호
        /// </summary>
        public string cb_password { get; set; }
        /// <summary>
        /// 사업자번호
        /// </summary>
        public string biz_no { get; set; }
        /// <summary>
        /// 플래그1
        /// </summary>
        public string flag1 { get; set; }
        /// <summary>
        /// 플래그 2
        /// </summary>
        public string flag2 { get; set; }
        /// <summary>
        /// 플래그 3
        /// </summary>
        public string flag3 { get; set; }
        /// <summary>
        /// 회사코드
        /// </summary>
        public string company_code { get; set; }
        /// <summary>
        /// DB명
        /// </summary>
        public string db_name { get; set; }
        /// <summary>
        /// 스키마명
        /// </summary>
        public string schema_name { get; set; }

        /// <summary>
        /// 사용자아이디
        /// </summary>
        public object user_id { get; set; }
        /// <summary>
        /// 스크래핑 종류 (1011 ~ 1016 : 은행, 1021 ~ 1022 : 카드)
        /// </summary>
        public string cb_type { get; set; }
        /// <summary>
        /// 서비스 종류
        /// </summary>
        public string service_type { get; set; }
        /// <summary>
        /// 조회유형
        /// </summary>
        public string search_type { get; set; }
        /// <summary>
        /// 인증서 종류
        /// </summary>
        public string certification_type { get; set; }
        /// <summary>
        /// 스크래핑 처리 상태 (SC001)
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 수집건수
        /// </summary>
        public int scrap_count { get; set; }
        /// <summary>
        /// DB입력건수
        /// </summary>
        public int db_count { get; set; }
        /// <summary>
        /// 중복건수
        /// </summary>
        public int overlap_count { get; set; }
        /// <summary>
        /// 처리시간
        /// </summary>
        public int load_count { get; set; }
        /// <summary>
        /// 이전시작일자
        /// </summary>
        public string prev_start_date { get; set; }
        /// <summary>
        /// 이전종료일자
        /// </summary>
        public string prev_end_date { get; set; }
        /// <summary>
        /// 오류여부 (Y/N)
        /// </summary>
        public string error_yn { get; set; }
        /// <summary>
        /// 오류코드
        /// </summary>
        public string error_code { get; set; }
        /// <summary>
        /// 오류메시지
        /// </summary>
        public string error_message { get; set; }
        /// <summary>
        /// 수집일시
        /// </summary>
        public string collect_date { get; set; }
        /// <summary>
        /// 사용여부
        /// </summary>
        public string use_yn { get; set; }
        /// <summary>
        /// 그룹핑 아이디 (전자세금계산서 Grouping 건 영세율 전자세금계산서 건이 있어 추가됨)
        /// </summary>
        public string grouping_id { get; set; }
        /// <summary>
        /// 사업팀 타입
        /// </summary>
        public string biz_type { get; set; }
        /// <summary>
        /// 요청번호
        /// </summary>
        public int request_seq_no { get; set; }
        /// <summary>
        /// 카테고리 타입
        /// </summary>
        public string category_type { get; set; }
        /// <summary>
        /// DB서버IP
        /// </summary>
        public string db_server_ip { get; set; }
        /// <summary>
        /// DB서버포트
        /// </summary>
        public string db_server_port { get; set; }
        /// <summary>
        /// 메모
        /// </summary>
        public object memo { get; set; }
        /// <summary>
        /// 스케줄링 여부
        /// </summary>
        public string schedule_yn { get; set; }
        /// <summary>
        /// client_timestamp
        /// </summary>
        public string client_timestamp { get; set; }
        /// <summary>
        /// 중간요청여부
        /// </summary>
        public string middle_req_yn { get; set; }
    }
}
