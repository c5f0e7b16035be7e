using System.Collections.Concurrent;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
    /// <summary>
    /// 各时钟线程之间的同步锁。同时需要两把表锁时，先取LoginSessionTableLock再取TestSessionTableLock，按相反顺序释放。
    /// </summary>
    public static class TimerSynchronizeContext
    {
        /// <summary>
        /// 登录会话表锁
        /// </summary>
        public static readonly object LoginSessionTableLock = new object();

        /// <summary>
        /// 考试会话表锁
        /// </summary>
        public static readonly object TestSessionTableLock = new object();

        /// <summary>
        /// 获取锁的最长等待时间（毫秒）
        /// </summary>
        public static int WaitTime { get; set; } = 10000;

        private static readonly ConcurrentDictionary<string, object> _fileOperationInteractionUpdateLocks = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// 文件操作交互的更新锁，同一交互总是返回同一个锁对象
        /// </summary>
        public static object GetFileOperationInteractionUpdateLock(string interactionSid)
        {
            return _fileOperationInteractionUpdateLocks.GetOrAdd(interactionSid, x => new object());
        }
    }
}
