/*
 * Every 60 s, calls ILoginService.UpdateSignalTime with LoginToken while holding
 * LoginSessionTableLock. A lock timeout or failed call only skips that beat.
 */
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using System;
using System.Threading;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	using Exception = System.Exception;
	/// <summary>
	/// 考试系统登录心跳计时器。
	/// </summary>
	/// <remarks>
	/// 考试系统登录过后，要定时向服务器发送本机登录信号。
	/// </remarks>
	public class HeartBeatTimer : AbstractLoopActionTimer
	{
		public string LoginToken { get; set; }

		private ServiceInvoke serviceInvoke;

		public HeartBeatTimer(ServiceInvoke serviceInvoke):base(60000)
		{
			this.serviceInvoke = serviceInvoke;
			_syncAction = UpdateSignalTime;
		}

		private void UpdateSignalTime()
		{
			// Not getting the lock within WaitTime throws, and the beat is retried after the
			// interval.
			if (!Monitor.TryEnter(TimerSynchronizeContext.LoginSessionTableLock, TimerSynchronizeContext.WaitTime))
				throw new Exception("未能在设定的时间内获取LoginSessionTableLock，操作被取消。");
			try
			{
				serviceInvoke.Invoke<ILoginService>(x =>
				{
					x.UpdateSignalTime(LoginToken);
				});
			}
			finally
			{
				Monitor.Exit(TimerSynchronizeContext.LoginSessionTableLock);
			}
		}
	}
}
