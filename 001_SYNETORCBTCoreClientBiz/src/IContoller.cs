using System;

namespace SYNETOR.CBT.Core.ClientBiz
{
    /// <summary>
    /// 客户端控制器：考试模式（ExamContoller）与开发模式（DevContoller）的按键和锁屏控制。
    /// </summary>
    public interface IContoller
    {
        /// <summary>
        /// 锁屏：屏蔽系统按键
        /// </summary>
        void LockScreen();

        /// <summary>
        /// 解除锁屏
        /// </summary>
        void UnlockScreen();

        /// <summary>
        /// 注册自动化测试开关（Alt+F9）
        /// </summary>
        void RegisterAutomationTestOnOff();

        /// <summary>
        /// 注册Alt+F4退出程序
        /// </summary>
        void RegisteAltF4ApplicationExit();

        /// <summary>
        /// 注册显示客户端数据（Alt+F10）
        /// </summary>
        void RegisterShowClientData(System.Windows.Forms.Form clientForm, Action zoomoutForm);
    }
}
