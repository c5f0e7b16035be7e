/*
 * Every 60 s, sends TestSession.UsedTimeLength with the session's LoginToken to
 * ITestSessionService through serviceInvoke. TestSession must be set before the timer starts. Each
 * commit holds LoginSessionTableLock and then TestSessionTableLock for the whole call.
 */
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using System;
using System.Threading;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	using Exception = System.Exception;
	/// <summary>
	/// 提交用时计时器
	/// </summary>
	public class CommitUsedTimeTimer : AbstractLoopActionTimer
	{
		private ServiceInvoke serviceInvoke;

		/// <summary>
		/// 对应的考试会话
		/// </summary>
		public TestSession TestSession { get; set; }

		public CommitUsedTimeTimer(ServiceInvoke serviceInvoke):base(60000)
		{
			this.serviceInvoke = serviceInvoke;
			_syncAction = DoCommit;
		}

		private void DoCommit()
		{
			// Failing to get a lock within WaitTime throws. The base loop publishes the error and
			// the commit is tried again a minute later.
			if (!Monitor.TryEnter(TimerSynchronizeContext.LoginSessionTableLock, TimerSynchronizeContext.WaitTime))
				throw new Exception("未能在设定的时间内获取LoginSessionTableLock，操作被取消。");
			if (!Monitor.TryEnter(TimerSynchronizeContext.TestSessionTableLock, TimerSynchronizeContext.WaitTime))
			{
				// The first lock is released before throwing so it is not held after the pass
				// fails.
				Monitor.Exit(TimerSynchronizeContext.LoginSessionTableLock);
				throw new Exception("未能在设定的时间内获取TestSessionTableLock，操作被取消。");
			}
			try
			{
				if (log.IsDebugEnabled)
					log.Debug($"准备提交考生用时，已用{TestSession.UsedTimeLength}秒");
				serviceInvoke.Invoke<ITestSessionService>(x =>
				{
					x.UpdateUsedTime(TestSession.LoginToken, TestSession.UsedTimeLength);
				});
				if (log.IsDebugEnabled)
					log.Debug($"考生用时提交成功");
			}
			finally
			{
				// Locks are released in the reverse order of taking them.
				Monitor.Exit(TimerSynchronizeContext.TestSessionTableLock);
				Monitor.Exit(TimerSynchronizeContext.LoginSessionTableLock);
			}
		}
	}
}
