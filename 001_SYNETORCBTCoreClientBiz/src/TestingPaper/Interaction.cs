/*
 * Wraps a question-bank interaction for the test client. It ties the interaction to its host Item
 * and SubItem, to the mark standard that scores it and to the resources bound to it. It holds the
 * candidate's current answer as an InteractionReply in BindReply. The constructor needs the Item's
 * MarkStandards and Resources already filled, because it looks both up by the interaction's Sid.
 * Answers arrive through the SetReply overloads or, for file-operation interactions, through
 * UpdateFileOperationReplyStatus. Each of these builds a new BindReply only when something changed
 * and reports that in its return value, and file-operation interactions use the subitem's reply
 * directory as their answer text.
 */
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using System;
using System.Collections.Generic;
using System.Linq;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.QB.DomainModel.Mark;
namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    public class Interaction
    {
        /// <summary>
        /// 组合类的思想
        /// </summary>
        private SYNETOR.QB.DomainModel.Entity.Interaction _interaction;
        /// <summary>
        /// Exposes the wrapped domain interaction; its ConcreteInteraction builds the reply objects
        /// and reply samples used below.
        /// </summary>
        public SYNETOR.QB.DomainModel.Entity.Interaction Internal
        {
            get
            {
                return _interaction;
            }
        }

        public Interaction(SYNETOR.QB.DomainModel.Entity.Interaction interaction, Item item, SubItem subItem, int viewSeq)
        {
            _interaction = interaction;
            this.Item = item;
            this.SubItem = subItem;
            ViewSeq = viewSeq;
            //获取判卷器，并给判卷使用的交互模型的题稿赋值(内部会自动处理题稿中有无判卷器的情况)
            this.MarkStandard = item.GetMarkStandard(interaction.Sid);
            // Without a matching standard, the concrete interaction's own MarkStandard is left as
            // it was. When one exists, its interface is pushed down so the concrete interaction
            // and this wrapper use the same standard.
            if (this.MarkStandard != null)
            {
                _interaction.ConcreteInteraction.MarkStandard = this.MarkStandard.Internal.MarkStandardInterface;
            }
            //获取绑定的图片资源
            var resourceSids = item.Internal.ResourceList.Where(x => x.TargetSid == interaction.Sid).Select(x => x.Sid).ToList();
            // ResourceList entries whose TargetSid equals this interaction's Sid give the wanted
            // resource Sids. The client Resource wrappers are then taken from Item.Resources, in
            // that list's order.
            this.Resources = this.Item.Resources.Where(x => resourceSids.Contains(x.Sid)).ToList();
        }

        public SYNETOR.QB.DomainModel.OrderAdaptiveParameter AdaptiveParameter
        {
            get; set;
        }

        /// <summary>
        /// 交互绑定的作答
        /// </summary>
        public InteractionReply BindReply
        {
            get; set;
        }

        /// <summary>
        /// 交互收到的反馈
        /// </summary>
        public FeedBack FeedBack
        {
            // Feedback lives on the reply, so it is null before any answer is bound. Replacing
            // BindReply with a newly built reply starts again with no feedback.
            get
            {
                if (BindReply == null)
                {
                    return null;
                }
                return BindReply.FeedBack;
            }
        }

        /// <summary>
        /// 交互类型
        /// </summary>
        public SYNETOR.QB.DomainModel.Entity.InteractionType InteractionType
        {
            get
            {
                return _interaction.InteractionType;
            }
        }

        /// <summary>
        ///宿主的题目 
        /// </summary>
        public Item Item
        {
            get; set;
        }

        /// <summary>
        /// 交互所属的子题目
        /// </summary>
        public SubItem SubItem
        {
            get; set;
        }

        /// <summary>
        /// 交互所属的页面
        /// </summary>
        public PaperPage Page
        {
            get; set;
        }

        /// <summary>
        /// 交互用到的判卷器
        /// </summary>
        public MarkStandard MarkStandard
        {
            get; set;
        }

        /// <summary>
        /// 交互绑定的资源级
        /// </summary>
        public List<Resource> Resources
        {
            get; set;
        }

        /// <summary>
        /// 交互的序号
        /// </summary>
        public int Seq
        {
            get; set;
        }

        /// <summary>
        ///  整个PaperView显示交互的序号，完成自适应改卷后会发生变化
        /// </summary>
        public int ViewSeq
        {
            get; set;
        }

        public string Sid { get { return _interaction.Sid; } }

        public FileOperationType FileOperationType
        {
            get
            {
                // Only valid when the subitem's concrete type is SubItemFileOperation; for any
                // other subitem the cast throws InvalidCastException.
                return ((SYNETOR.QB.DomainModel.SubItemFileOperation)SubItem.Internal.ConcreteSubItem).FileOperationType;
            }
        }

        /// <summary>
        /// 交互锚定的目录
        /// </summary>
        public string ReplyDirectory
        {
            get
            {
                return SubItem.ReplyDirectory;
            }
        }
        /// <summary>
        /// 获取交互作答状态
        /// </summary>
        /// <returns></returns>
        public ReplyStatusEnum GetReplyStatus()
        {
            // File-operation only: the concrete interaction must be an InteractionFileOperation or
            // the cast throws. The answer counts as Replied whenever IsEmpty reports the reply
            // directory as not empty.
            if (!((SYNETOR.QB.DomainModel.InteractionFileOperation)_interaction.ConcreteInteraction).IsEmpty(ReplyDirectory))
            {
                return ReplyStatusEnum.Replied;
            }
            return ReplyStatusEnum.NotReplied;
        }

        public string GenerateReplySample()
        {
            return this.Internal.ConcreteInteraction.GenerateReplySample();
        }

        /// <summary>
        /// Builds a new client reply around the concrete interaction's CreateReply(replyText) and
        /// stamps ReplyTime and CheckTime with the same DateTime.Now. Only file-operation replies
        /// keep the status passed in; other replies derive their status from their data.
        /// </summary>
        private InteractionReply CreateReply(string replyText, ReplyStatusEnum replyStatus, CheckStatusEnum checkStatus, string checkText, string replySampleSid, decimal? expectScore)
        {
            InteractionReply reply = new InteractionReply(_interaction.ConcreteInteraction.CreateReply(replyText), this);
            DateTime time = DateTime.Now;
            reply.ReplyStatus = replyStatus;
            reply.ReplyTime = time;
            reply.CheckStatus = checkStatus;
            reply.CheckText = checkText;
            reply.CheckTime = time;
            reply.ReplySampleSid = replySampleSid;
            reply.ExpectScore = expectScore;
            return reply;
        }

        /// <summary>
        /// 为交互设置作答数据(整合了ITEM的数据源)
        /// </summary>
        /// <param name="replyText"></param>
        /// <param name="replySampleSid"></param>
        /// <param name="replyStatus"></param>
        /// <param name="expectScore"></param>
        /// <param name="checkStatus"></param>
        /// <param name="checkText"></param>
        /// <returns>
        /// bool:
        /// 交互作答有变化返回true;
        /// 交互作答无变化返回false
        /// </returns>
        public bool SetReply(string replyText, ReplyStatusEnum replyStatus, CheckStatusEnum checkStatus, string checkText, string replySampleSid, decimal? expectScore)
        {
            // For file-operation interactions the caller's text is ignored and the reply data is
            // the reply directory path, so repeated calls compare equal on data.
            if (InteractionType == SYNETOR.QB.DomainModel.Entity.InteractionType.FileOperation)
            {
                replyText = ReplyDirectory;
            }
            //无原始作答,构建
            if (BindReply == null || !BindReply.IsSame(replyText, replyStatus, checkStatus, checkText, replySampleSid, expectScore))
            {
                // A missing reply, or one that differs in any field IsSame checks, is rebuilt
                // whole rather than edited. For example, the same text with ExpectScore 3 instead
                // of 2 yields a new reply and true.
                BindReply = CreateReply(replyText, replyStatus, checkStatus, checkText, replySampleSid, expectScore);
                //作答有变化返回true
                return true;
            }
            //作答无变化返回false
            return false;
        }
        /// <summary>
        /// 为交互设置作答数据
        /// </summary>
        /// <param name="replyText"></param>
        /// <param name="replyStatus"></param>
        /// <param name="checkStatus"></param>
        /// <returns>
        /// bool:
        /// 交互作答有变化返回true;
        /// 交互作答无变化返回false
        /// </returns>
        public bool SetReply(string replyText, ReplyStatusEnum replyStatus, CheckStatusEnum checkStatus, string checkText)
        {
            // Same directory substitution as the six-argument overload.
            if (InteractionType == SYNETOR.QB.DomainModel.Entity.InteractionType.FileOperation)
            {
                replyText = ReplyDirectory;
            }
            //无原始作答,构建
            if (BindReply == null)
            {
                // A first reply starts with no reply sample and no expected score.
                BindReply = CreateReply(replyText, replyStatus, checkStatus, checkText, null, null);
                //作答有变化返回true
                return true;
            }
            //试图提交无变化的作答数据
            string replySampleSid = BindReply.ReplySampleSid;
            // Later replies carry the existing sample Sid and expected score forward, so this
            // overload never changes them. Only text, status and check fields can trigger a
            // rebuild.
            decimal? expectScore = BindReply.ExpectScore;
            if (BindReply.IsSame(replyText, replyStatus, checkStatus, checkText, replySampleSid, expectScore))
            {
                return false;
            }
            BindReply = CreateReply(replyText, replyStatus, checkStatus, checkText, replySampleSid, expectScore);
            //作答有变化返回true
            return true;
        }
        /// <summary>
        /// 提醒文件操作交互更新作答状态
        /// </summary>
        public bool UpdateFileOperationReplyStatus()
        {
            // Status is read from the reply directory through GetReplyStatus, so this must only be
            // called on file-operation interactions.
            var status = GetReplyStatus();
            //无作答时，构造新作答
            if(BindReply==null)
            {
                // With no reply yet, one is always created, unchecked and without sample or score,
                // and true is returned even when the directory is empty.
                BindReply = CreateReply(ReplyDirectory, status, CheckStatusEnum.Unchecked, null, null, null);
                return true;
            }
            // Only the status is compared. On a change, the new reply keeps the previous check
            // status, check text, sample Sid and expected score; for example, going from
            // NotReplied to Replied keeps an existing check status.
            if (status == BindReply.ReplyStatus)
            {
                //如果状态没有变化返回false
                return false;
            }
            else
            {
                //状态变化时，构造新作答
                BindReply = CreateReply(ReplyDirectory, status, BindReply.CheckStatus, BindReply.CheckText, BindReply.ReplySampleSid, BindReply.ExpectScore);
                return true;
            }
}
    }
}
