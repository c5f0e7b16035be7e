using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainService;
using SYNETOR.CBT.Core.DomainService.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.Engine.Timer
{
	using Exception = System.Exception;

	/// <summary>
	/// 提交考生作答计时器
	/// </summary>
	/// <remarks>
	/// 每次循环找出上次提交后作答对象有变化的交互（作答变化时总会生成新的作答对象），转换后提交到服务器；
	/// MarkBeforeCommit为true时先在本地评分。
	/// </remarks>
	public class CommitCandidateReplyTimer : AbstractLoopActionTimer
	{
		private ServiceInvoke serviceInvoke;

		/// <summary>
		/// 交互Sid对应的最近一次提交的作答
		/// </summary>
		private ConcurrentDictionary<string, InteractionReply> _lastCommitReplys = new ConcurrentDictionary<string, InteractionReply>();

		/// <summary>
		/// 提交前是否先评分
		/// </summary>
		public bool MarkBeforeCommit { get; set; }

		public Paper Paper { get; set; }

		public TestSession TestSession { get; set; }

		/// <summary>
		/// 最近一次提交的作答
		/// </summary>
		public IEnumerable<InteractionReply> LastCommitReplys => _lastCommitReplys.Values.ToList();

		/// <summary>
		/// Commits every 30000 ms. Paper and TestSession must be set before Start.
		/// </summary>
		public CommitCandidateReplyTimer(ServiceInvoke serviceInvoke) : base(30000)
		{
			this.serviceInvoke = serviceInvoke;
			_syncAction = DoCommit;
		}

		/// <summary>
		/// 设置已提交的作答（替换原有记录），空作答被忽略
		/// </summary>
		public void SetLastCommitReplys(IEnumerable<InteractionReply> replys)
		{
			_lastCommitReplys.Clear();
			foreach (var reply in replys.Where(x => x != null))
				_lastCommitReplys[reply.Interaction.Sid] = reply;
		}

		/// <summary>
		/// 作答对象不是最近一次提交的那个的交互，Key为交互Sid。停止后仍可调用。
		/// </summary>
		public IEnumerable<KeyValuePair<string, InteractionReply>> GetNeedCommitReplys()
		{
			var result = new List<KeyValuePair<string, InteractionReply>>();
			foreach (var interaction in Paper.Interactions.Values)
			{
				var reply = interaction.BindReply;
				InteractionReply last;
				if (reply != null && (!_lastCommitReplys.TryGetValue(interaction.Sid, out last) || last != reply))
					result.Add(new KeyValuePair<string, InteractionReply>(interaction.Sid, reply));
			}
			return result;
		}

		private void DoCommit()
		{
			var needCommit = GetNeedCommitReplys().ToList();
			if (needCommit.Count == 0)
				return;

			Exception markError = null;
			var replyEntities = new List<Reply>();
			foreach (var reply in needCommit.Select(x => x.Value))
			{
				var entity = reply.ConvertToReplyEntity();
				entity.TestPaperSid = TestSession.TestPaperSid;
				entity.CandidateTestCode = TestSession.CandidateTestCode;
				entity.SubjectCode = TestSession.SubjectCode;
				var markStandard = reply.Interaction.MarkStandard;
				if (MarkBeforeCommit && markStandard != null)
				{
					// A marking error is kept in the reply's score details; the replies are still
					// committed and the first error is reported after the commit.
					try
					{
						var feedBack = markStandard.Mark();
						if (feedBack != null)
						{
							reply.FeedBack = feedBack;
							entity.Score = Convert.ToDecimal(feedBack.Score);
							entity.ScoreDetails = feedBack.MarkDescription;
							entity.MarkCode = feedBack.MarkReturnCode;
						}
					}
					catch (Exception e)
					{
						log.Error($"第{reply.Interaction.ViewSeq}题评分出错", e);
						entity.ScoreDetails = e.Message;
						markError = markError ?? e;
					}
				}
				replyEntities.Add(entity);
			}

			if (log.IsDebugEnabled)
				log.Debug($"准备提交{replyEntities.Count}个作答");
			serviceInvoke.Invoke<ITestReplyService>(x => x.SaveCandidateReply(replyEntities, TestSession.LoginToken));
			foreach (var kv in needCommit)
				_lastCommitReplys[kv.Key] = kv.Value;

			if (markError != null)
				throw markError;
		}
	}
}
