// Stands in for the enums of SYNETOR.CBT.Core.DomainModel.Entity (exam domain model).
namespace SYNETOR.CBT.Core.DomainModel.Entity
{
    /// <summary>
    /// 程序类型
    /// </summary>
    public enum ClientAppType
    {
        CLIENT_EXAM = 0,
        SERVER = 1
    }

    /// <summary>
    /// 座位号模式（服务器设置SeatNumberMode的数值）
    /// </summary>
    public enum SeatNumberModeEnum
    {
        Manual = 0,
        MAC = 1,
        IP = 2,
        ComputerName = 3,
        ComputerNameNumber = 4,
        CandidateTest = 5,
        RelateTable = 6
    }

    /// <summary>
    /// 作答状态
    /// </summary>
    public enum ReplyStatusEnum
    {
        NotReplied = 0,
        Replied = 1,
        NotDone = 2,
        Done = 3,
        Enabled = 4,
        NullReply = 5
    }

    /// <summary>
    /// 标记状态，数值即页面的标记状态：0未标记，1已标记；Valid为已校验的作答
    /// </summary>
    public enum CheckStatusEnum
    {
        NotChecked = 0,
        Unchecked = 0,
        Checked = 1,
        Valid = 2
    }

    /// <summary>
    /// 考试会话状态
    /// </summary>
    public enum TestSessionStatusEnum
    {
        Created = 0,
        Testing = 1,
        Commit = 2,
        ServerMarkingError = 3
    }

    /// <summary>
    /// 考试日志类型
    /// </summary>
    public enum TestActionTypeEnum
    {
        MaterialSignWarn = 0,
        ProcessMonitor = 1,
        InputRecord = 2
    }

    /// <summary>
    /// 登录会话关闭方式
    /// </summary>
    public enum LoginSessionCloseMode
    {
        SelfClose = 0
    }

    /// <summary>
    /// 授权类型
    /// </summary>
    public enum AuthorizationType
    {
        LoginTestSessionAuthorization = 0
    }

    /// <summary>
    /// 组织级别
    /// </summary>
    public enum OrgLevelEnum
    {
        TestRoom = 0
    }
}
