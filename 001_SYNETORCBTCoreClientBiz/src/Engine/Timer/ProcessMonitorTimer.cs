using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	/// <summary>
	/// 进程监控计时器
	/// </summary>
	/// <remarks>
	/// 每次循环检查监控列表中的程序是否在运行，新出现的写入考试日志提交到服务器（同一进程只报告一次）。
	/// </remarks>
	public class ProcessMonitorTimer : AbstractLoopActionTimer
	{
		private ServiceInvoke serviceInvoke;
		private HashSet<int> _reportedProcessIds = new HashSet<int>();

		public CandidateTest CandidateTest { get; set; }

		public TestSession TestSession { get; set; }

		/// <summary>
		/// 监控的程序名（不含扩展名）
		/// </summary>
		public List<string> MonitorProcessList { get; private set; } = new List<string>();

		/// <summary>
		/// Checks every 10000 ms.
		/// </summary>
		public ProcessMonitorTimer(ServiceInvoke serviceInvoke) : base(10000)
		{
			this.serviceInvoke = serviceInvoke;
			_syncAction = DoMonitor;
		}

		/// <summary>
		/// 设置监控的程序，如"QQ.exe"或"QQ"；为空时不监控
		/// </summary>
		public void SetMonitorProcessList(string[] monitorProcessList)
		{
			MonitorProcessList = (monitorProcessList ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x))
				.Select(x => Path.GetFileNameWithoutExtension(x.Trim())).ToList();
		}

		private void DoMonitor()
		{
			var monitorList = MonitorProcessList;
			if (monitorList.Count == 0)
				return;

			// By name: a process that ends while all processes are listed would make reading its name throw.
			var found = monitorList.SelectMany(x => Process.GetProcessesByName(x)).ToList();
			var newFound = found.Where(x => !_reportedProcessIds.Contains(x.Id)).ToList();
			// Only processes still running are remembered, so a program started again is reported again.
			_reportedProcessIds = new HashSet<int>(found.Select(x => x.Id));
			if (newFound.Count == 0)
				return;

			string info = string.Join(",", newFound.Select(x => $"{x.ProcessName}({x.Id})"));
			if (log.IsDebugEnabled)
				log.Debug($"发现监控进程：{info}");
			var testLog = CreateTestLog(CandidateTest, TestSession, TestActionTypeEnum.ProcessMonitor, info);
			serviceInvoke.Invoke<ITestLogService>(x => x.Add(testLog));
		}

		/// <summary>
		/// 构造考生的考试日志
		/// </summary>
		internal static TestLog CreateTestLog(CandidateTest candidateTest, TestSession testSession, TestActionTypeEnum actionType, string actionInfo)
		{
			return new TestLog
			{
				TestCenter = candidateTest.TestCenter,
				TestRoom = candidateTest.TestRoom,
				TestOpen = candidateTest.TestOpen,
				Actor = candidateTest.Code,
				ActionType = actionType,
				ActionData = testSession.LoginToken,
				ActionInfo = actionInfo
			};
		}
	}
}
