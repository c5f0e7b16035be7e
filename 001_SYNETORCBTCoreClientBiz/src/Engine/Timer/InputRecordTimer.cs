using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using SYNETOR.Infrastructure.OS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	using Exception = System.Exception;

	/// <summary>
	/// 输入记录计时器
	/// </summary>
	/// <remarks>
	/// 运行期间统计键盘钩子收到的按键消息，按TimeSlotLength秒分段（从BeginTime算起）；
	/// 每次循环把已结束的时段写成一条考试日志提交到服务器，停止前的最后一次连同当前时段一起提交。
	/// </remarks>
	public class InputRecordTimer : AbstractLoopActionTimer
	{
		private ServiceInvoke serviceInvoke;
		private WinHookBase winHook;
		private SortedDictionary<int, int> _slotCounts = new SortedDictionary<int, int>();

		public CandidateTest CandidateTest { get; set; }

		public TestSession TestSession { get; set; }

		/// <summary>
		/// 时段的起点
		/// </summary>
		public DateTime BeginTime { get; set; }

		/// <summary>
		/// 时段长度（秒）
		/// </summary>
		public int TimeSlotLength { get; set; } = 60;

		/// <summary>
		/// Reports every 60000 ms.
		/// </summary>
		public InputRecordTimer(ServiceInvoke serviceInvoke, WinHookBase winHook) : base(60000)
		{
			this.serviceInvoke = serviceInvoke;
			this.winHook = winHook;
			_syncAction = DoRecord;
		}

		public override void Start()
		{
			if (!IsRunning)
				winHook.KeyboardEvent += OnKeyboardEvent;
			base.Start();
		}

		public override Exception Stop(bool runLastOne = false)
		{
			var ex = base.Stop(runLastOne);
			winHook.KeyboardEvent -= OnKeyboardEvent;
			return ex;
		}

		private int CurrentSlot()
		{
			return (int)((DateTime.Now - BeginTime).TotalSeconds / Math.Max(1, TimeSlotLength));
		}

		private void OnKeyboardEvent(object sender, WinHookEventArgs e)
		{
			lock (_slotCounts)
			{
				int slot = CurrentSlot();
				int count;
				_slotCounts.TryGetValue(slot, out count);
				_slotCounts[slot] = count + 1;
			}
		}

		private void DoRecord()
		{
			// The last pass after Stop also reports the slot still in progress.
			int lastSlot = _cts.IsCancellationRequested ? int.MaxValue : CurrentSlot();
			List<KeyValuePair<int, int>> slots;
			lock (_slotCounts)
			{
				slots = _slotCounts.Where(x => x.Key < lastSlot).ToList();
				slots.ForEach(x => _slotCounts.Remove(x.Key));
			}
			if (slots.Count == 0)
				return;

			// One line per slot: start time and key message count, e.g. "10:00:00 60s 25".
			string info = string.Join(Environment.NewLine, slots.Select(x => $"{BeginTime.AddSeconds((double)x.Key * TimeSlotLength):HH:mm:ss} {TimeSlotLength}s {x.Value}"));
			var testLog = ProcessMonitorTimer.CreateTestLog(CandidateTest, TestSession, TestActionTypeEnum.InputRecord, info);
			serviceInvoke.Invoke<ITestLogService>(x => x.Add(testLog));
		}
	}
}
