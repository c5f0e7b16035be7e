using log4net;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.AutomationTest
{
	/// <summary>
	/// 自动化测试管理：从启动参数取得自动化用例，退出时为剩下的用例重新启动客户端。
	/// 参数格式：--auto 考生代码1[,考生代码2,...]，每次运行第一个考生代码，其余的在退出后交给下一次启动。
	/// </summary>
	public class AutomationTestManager
	{
		static ILog _log = LogManager.GetLogger(typeof(AutomationTestManager));

		public const string AutoArgument = "--auto";

		private AutomationCase _automationCase;

		public AutomationTestManager(AutomationCase automationCase)
		{
			_automationCase = automationCase;
		}

		/// <summary>
		/// 解析启动参数；没有--auto时不是自动化测试，什么也不做
		/// </summary>
		public void InitParameter(string[] args)
		{
			int idx = Array.IndexOf(args, AutoArgument);
			if (idx < 0 || idx + 1 >= args.Length)
				return;
			var codes = args[idx + 1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
			if (codes.Length == 0)
				return;
			_automationCase.CandidateCode = codes[0];
			_automationCase.UnExecutedAutomationCase = string.Join(",", codes.Skip(1));
			_automationCase.Next = true;
			_log.Info($"自动化测试：考生{codes[0]}，待执行{_automationCase.UnExecutedAutomationCase}");
		}

		/// <summary>
		/// 停止自动化测试：当前用例停在下一步之前，剩下的用例不再执行
		/// </summary>
		public void Stop()
		{
			_log.Info("自动化测试停止");
			_automationCase.Next = false;
			_automationCase.UnExecutedAutomationCase = null;
		}

		/// <summary>
		/// 程序退出时调用：自动化测试未停止且还有用例时，以剩下的用例重新启动客户端
		/// </summary>
		public void NextAutomationTest()
		{
			if (!_automationCase.Next || string.IsNullOrEmpty(_automationCase.UnExecutedAutomationCase))
				return;
			_log.Info($"启动下一个自动化测试：{_automationCase.UnExecutedAutomationCase}");
			Process.Start(Application.ExecutablePath, $"{AutoArgument} {_automationCase.UnExecutedAutomationCase}");
		}
	}
}
