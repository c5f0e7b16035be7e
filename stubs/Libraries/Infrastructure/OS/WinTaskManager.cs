// Stands in for SYNETOR.Infrastructure.OS.WinTaskManager (Windows task manager shielding); plain stand-in: there is no task manager here.
namespace SYNETOR.Infrastructure.OS
{
    /// <summary>
    /// 任务管理器屏蔽：这里没有任务管理器，无事可做
    /// </summary>
    public static class WinTaskManager
    {
        public static void StartShieldingAll()
        {
        }

        public static void StopShieldingAll()
        {
        }
    }
}
