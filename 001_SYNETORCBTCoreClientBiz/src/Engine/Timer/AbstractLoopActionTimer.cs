/*
 * Runs one action over and over on a background task, waiting Interval ms between passes. A
 * subclass sets _asyncAction or _syncAction, and if both are set the async one runs. Start
 * launches LoopAction, and Stop cancels the wait and blocks until the loop ends, optionally
 * allowing one final pass. Each pass records its start time, end time and error. A failure is
 * published on ExceptionRaise and the loop keeps going.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;
using log4net;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	using Exception = System.Exception;
	/// <summary>
	/// 循环执行指定操作
	/// </summary>
	public abstract class AbstractLoopActionTimer
	{
		/// <summary>
		/// A single static logger serves every subclass, and messages include GetType().Name to
		/// tell them apart.
		/// </summary>
		protected static ILog log = LogManager.GetLogger(typeof(AbstractLoopActionTimer));

		/// <summary>
		/// 指定循环执行的时间间隔
		/// </summary>
		public int Interval { get; set; }

		/// <summary>
		/// Set when a pass begins, while LastCompleteTime is cleared until that pass ends.
		/// </summary>
		public DateTime? LastCommitTime { get; private set; }
		/// <summary>
		/// 最近一次执行动作的完成时间，空值代表正在进行或未开始
		/// </summary>
		public DateTime? LastCompleteTime { get; private set; }
		/// <summary>
		/// 最近一次执行过程中是否抛出过异常，空值代表未抛出
		/// </summary>
		public Exception LastError { get; private set; }
		/// <summary>
		/// 当执行动作过程发生异常时，异常的来源信息会发送出来
		/// </summary>
		public IObservable<KeyValuePair<string, Exception>> ExceptionRaise => _subjectException.AsObservable();

		/// <summary>
		/// 指定时钟是否正在运行
		/// </summary>
		public bool IsRunning => _task != null;

		protected Subject<KeyValuePair<string, Exception>> _subjectException = new Subject<KeyValuePair<string, Exception>>();

		protected bool _runOnce;
		protected Task _task;
		protected CancellationTokenSource _cts;

		protected Func<Task> _asyncAction;
		protected Action _syncAction;

		public AbstractLoopActionTimer(int interval)
		{
			Interval = interval;
		}

		private async Task LoopAction()
		{
			// After cancellation, _runOnce allows exactly one more pass, because the pass resets
			// it at once.
			while (!_cts.IsCancellationRequested || _runOnce)
			{
				_runOnce = false;
				try
				{
					LastCommitTime = DateTime.Now;
					LastCompleteTime = null;
					//异步执行，不阻塞时钟
					if (log.IsDebugEnabled)
						log.Debug($"任务{GetType().Name}准备执行");
					if (_asyncAction != null)
						await _asyncAction();
					else if (_syncAction != null)
						_syncAction();
					if (log.IsDebugEnabled)
						log.Debug($"任务{GetType().Name}执行完毕");
					LastCompleteTime = DateTime.Now;
					LastError = null;
				}
				catch (Exception ex)
				{
					LastCompleteTime = DateTime.Now;
					LastError = ex;
					if (log.IsDebugEnabled)
						log.Debug(ex);
					// Subscribers receive the subclass name with the exception, and the next pass
					// is still scheduled.
					_subjectException.OnNext(new KeyValuePair<string, Exception>(GetType().Name, ex));
				}

				// Cancelling during the delay throws, and the empty catch swallows it. Stop
				// therefore ends the wait at once and the loop reaches its exit check.
				try
				{
					//内核线程Sleep比较粗，可能会长100ms，因此使用可取消的方式
					await Task.Delay(Interval, _cts.Token);
				}
				catch (Exception)
				{ }
			}
		}

		public virtual void Start()
		{
			// Calling Start while running does nothing.
			if (_task != null)
				return;
			_runOnce = false;
			_cts = new CancellationTokenSource();
			if (log.IsDebugEnabled)
				log.Debug($"任务{GetType().Name}启动");
			_task = Task.Run(new Func<Task>(LoopAction));
		}

		public virtual Exception Stop(bool runLastOne = false)
		{
			if (_task == null)
				return null;
			if (log.IsDebugEnabled)
				log.Debug($"准备停止任务{GetType().Name}");
			// Set before Cancel so the loop sees it at its next condition check.
			_runOnce = runLastOne;
			_cts.Cancel();
			// Blocks the caller until the current pass and any final pass have finished.
			_task.Wait();
			if (log.IsDebugEnabled)
				log.Debug($"任务{GetType().Name}被停止");
			_task = null;
			// Gives the last pass's exception, or null if that pass succeeded; Stop on a stopped
			// timer returns null.
			return LastError;
		}
	}
}
