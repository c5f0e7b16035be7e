/*
 * Drives a TestEngine through scripted navigation for automated runs. TestItem first visits every
 * interaction from minInteractionViewSeq to maxInteractionViewSeq in order. It then takes
 * SkipRamdomIntercation_Count random steps, each one a jump to a random interaction, a prior/next
 * interaction move or a prior/next page move. Before each step it sleeps SkipIntercation_Interval
 * ms and pumps window messages. Next is read before every step, so setting it false stops either
 * loop.
 */
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.QB.DomainModel.PaperBind;
using System;
using System.Threading;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.AutomationTest
{
	public class AutomationCase
	{
		Random random;

		/// <summary>
		/// Defaults are no random steps, 50 ms between steps, SkipForm_Interval 500 and
		/// AgainCreateSessionType 2.
		/// </summary>
		public AutomationCase()
		{
			this.random = new Random();
			SkipRamdomIntercation_Count = 0;
			SkipIntercation_Interval = 50;
			SkipForm_Interval = 500;
			AgainCreateSessionType = 2;
		}

		public string UnExecutedAutomationCase { get; set; }

		public string CandidateCode { get; set; }

		/// <summary>
		/// Defaults to false, so it must be set true before TestItem or neither loop takes a step.
		/// </summary>
		public bool Next { get; set; }

		public string Message { get; set; }

		public int SkipRamdomIntercation_Count { get; set; }
		public int SkipForm_Interval { get; set; }
		public int SkipIntercation_Interval { get; set; }

		public int AgainCreateSessionType { get; set; }

		public BindResult BindResult { get; set; }

		public void TestItem(TestEngine testEngine, int minInteractionViewSeq, int maxInteractionViewSeq, int minPageSeq,
			int maxPageSeq)
		{
			var randomStepCount = 0;
			for (int i = minInteractionViewSeq; i <= maxInteractionViewSeq; i++)
			{
				if (!Next)
					break;
				//防止考生快速切题
				Thread.Sleep(SkipIntercation_Interval);
				// DoEvents lets pending window messages run between steps despite the blocking
				// Sleep.
				Application.DoEvents();
				testEngine.GoToInteraction(i);
			}
			while (randomStepCount < this.SkipRamdomIntercation_Count)
			{
				if (!Next)
					break;
				randomStepCount++;

				//防止考生快速切题
				Thread.Sleep(SkipIntercation_Interval);
				Application.DoEvents();
				// Values 0, 1 and 2 pick among the three kinds of move with equal odds.
				int choice = this.random.Next(3);
				if (choice == 0)
				{
					// Next(max) + 1 yields 1..max, so with max 5 the target is 1 to 5, whatever
					// minInteractionViewSeq is.
					testEngine.GoToInteraction(this.random.Next(maxInteractionViewSeq) + 1);
				}
				else if (choice == 1)
				{
					// At the last interaction it can only step back, and at ViewSeq 1 or with no
					// current interaction only forward; otherwise a coin flip decides.
					if (testEngine.CurrentInteraction != null && testEngine.CurrentInteraction.ViewSeq == maxInteractionViewSeq)
					{
						testEngine.GoToPriorInteraction();
					}
					else if (testEngine.CurrentInteraction == null || testEngine.CurrentInteraction.ViewSeq == 1)
					{
						testEngine.GoToNextInteraction();
					}
					else
					{
						if (this.random.Next(2) == 0)
						{
							testEngine.GoToPriorInteraction();
						}
						else
						{
							testEngine.GoToNextInteraction();
						}
					}
				}
				else if (choice == 2)
				{
					// Same bounce rule for pages, using minPageSeq and maxPageSeq as the ends.
					if (testEngine.CurrentPage != null && testEngine.CurrentPage.Seq == maxPageSeq)
					{
						testEngine.GoToPriorPage();
					}
					else if (testEngine.CurrentPage == null || testEngine.CurrentPage.Seq == minPageSeq)
					{
						testEngine.GoToNextPage();
					}
					else
					{
						if (this.random.Next(2) == 0)
						{
							testEngine.GoToPriorPage();
						}
						else
						{
							testEngine.GoToNextPage();
						}
					}
				}
			}
		}
	}
}
