// Stands in for SYNETOR.CBT.Core.DomainService.Interface (the exam server's services); served over .NET Remoting, so every parameter and result is serializable.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SYNETOR.CBT.Core.DomainModel;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainModel.Enum;
using SYNETOR.QB.DomainModel.PaperBind;

namespace SYNETOR.CBT.Core.DomainService.Interface
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public interface ISettingService
    {
        /// <summary>
        /// 取多个设置，没有的键值为null
        /// </summary>
        NameValueCollection Values(List<string> keys);
        string Value(string key);
        TestModeEnum? GetTestMode();
        /// <summary>
        /// 该密码对应的组织级别，密码错误时为空列表
        /// </summary>
        List<OrgLevelEnum> GetOrgLevelByPassword(string password);
    }

    /// <summary>
    /// 考试会话；时间单位为秒
    /// </summary>
    public interface ITestSessionService
    {
        /// <summary>
        /// 考生当前的考试会话，没有时为null
        /// </summary>
        TestSession CurrentTestSession(string candidateTestCode);
        TestSession CreateNewTestSession(string loginToken, string paperSid, BindResult bindResult, string memo);
        TestSession ResumeTestSession(string newLoginToken, string oldToken);
        TestSession ResumeTestSessionWithReselect(string newLoginToken, string oldTestPaperSid, BindResult bindResult, string memo);
        TestSession StartTestSession(string loginToken);
        /// <summary>
        /// 延时；replace为true时seconds为延时总量，否则累加
        /// </summary>
        void AddTime(string loginToken, int seconds, bool replace);
        void UpdateUsedTime(string loginToken, int usedSeconds);
        void CloseTestSession(string loginToken, TestSessionStatusEnum status, float? fullScore);
    }

    /// <summary>
    /// 登录
    /// </summary>
    public interface ILoginService
    {
        LoginSession LoginByCandidateTestCode(LoginComputerInfo info, string candidateTestCode);
        /// <summary>
        /// 心跳
        /// </summary>
        void UpdateSignalTime(string loginToken);
        void Logout(string loginToken, LoginSessionCloseMode closeMode);
    }

    /// <summary>
    /// 考生
    /// </summary>
    public interface ICandidateService
    {
        /// <summary>
        /// 按准考证号取考生考试，没有时为null
        /// </summary>
        CandidateTest GetCandidateTest(string code);
        /// <summary>
        /// 照片内容，没有时为null
        /// </summary>
        byte[] GetCandidatePhoto(string photo);
    }

    /// <summary>
    /// 二次登录授权
    /// </summary>
    public interface IAuthorizationTokenService
    {
        /// <summary>
        /// Key为是否授权；Value为"1"恢复考试，"2"重新开始
        /// </summary>
        KeyValuePair<bool, string> TakeAuthorization(string candidateTestCode, AuthorizationType type);
    }

    /// <summary>
    /// 作答与页面停留记录
    /// </summary>
    public interface ITestReplyService
    {
        List<PageAction> GetPageActions(string testPaperSid);
        void SavePageActions(List<PageAction> pageActions);
        void SaveCandidateReply(List<Reply> replys, string loginToken);
    }

    /// <summary>
    /// 考试日志
    /// </summary>
    public interface ITestLogService
    {
        void Add(TestLog log);
    }

    /// <summary>
    /// 座位号
    /// </summary>
    public interface ISeatNumberService
    {
        /// <summary>
        /// 按MAC地址分配的座位号
        /// </summary>
        string GetAutoSeat(string mac);
        /// <summary>
        /// 按（计算机名, IP, MAC）在对照表中查座位号
        /// </summary>
        string GetBindSeat(Tuple<string, string, string> hostIpMac);
    }

    /// <summary>
    /// 自动化测试
    /// </summary>
    public interface IAutoTestService
    {
        /// <summary>
        /// 每个评分标准随机一个作答样例，键为评分标准Sid
        /// </summary>
        Dictionary<string, ReplySample> GetRandomReplySample(IEnumerable<string> markStandardSids);
    }
}
