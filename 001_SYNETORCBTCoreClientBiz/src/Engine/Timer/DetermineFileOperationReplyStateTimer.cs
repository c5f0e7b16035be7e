/*
 * Every 5 s, walks Interactions and asks each one to refresh its file-operation reply state. Each
 * call runs under that interaction's per-Sid lock. Interactions that report a change are pushed to
 * StateChanged. A null Interactions makes the pass a no-op.
 */
using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	using Exception = System.Exception;
	/// <summary>
	/// 判断是否同步操作界面的状态
	/// </summary>
	/// <remarks>
	/// 计时器开启后，会不停循环所有的Interactions
	/// 每次循环时，会判断一次Interactions的FileOperationReplyState是否有更改，如果更改了，则发送一次事件通知外界获取更新
	/// </remarks>
	public class DetermineFileOperationReplyStateTimer:AbstractLoopActionTimer
	{
		/// <summary>
		/// 计时器需要检测所有的操作交互的操作界面状态
		/// </summary>
		public IEnumerable<Interaction> Interactions { get; set; }

		/// <summary>
		/// OnNext runs subscribers on the timer's background task, inside the interaction's lock.
		/// </summary>
		private Subject<Interaction> _subjectStateChanged = new Subject<Interaction>();
		public IObservable<Interaction> StateChanged => _subjectStateChanged.AsObservable();

		public DetermineFileOperationReplyStateTimer():base(5000)
		{
			_syncAction = DoWork;
		}

		private void DoWork()
		{
			if (Interactions == null)
				return;
			foreach (var x in Interactions)
			{
				//每个操作交互被处理时，都要先获取锁
				var interactionUpdateLock = TimerSynchronizeContext.GetFileOperationInteractionUpdateLock(x.Sid);

				// A timeout throws and ends the pass. Interactions not yet reached wait for the
				// next pass.
				if (!System.Threading.Monitor.TryEnter(interactionUpdateLock, TimerSynchronizeContext.WaitTime))
					throw new Exception("未能在设定的时间内获取FileOperationInteractionUpdateLock，操作被取消。");
				try
				{
					var stateChanged = x.UpdateFileOperationReplyStatus();
					if (log.IsDebugEnabled)
						log.Debug($"第{x.ViewSeq}个操作交互，状态变化:{stateChanged}");
					if (stateChanged)
						_subjectStateChanged.OnNext(x);
				}
				finally
				{
					System.Threading.Monitor.Exit(interactionUpdateLock);
				}
			}
		}
	}
}
