/*
 * Client-side answer to one Interaction. It wraps the domain IInteractionReply that holds the
 * answer data, together with check state, reply sample, expected score, timestamps and feedback.
 * Interaction builds these objects and calls IsSame to decide whether a new one is needed.
 * ConvertToReplyEntity flattens the reply and its interaction's positions into a Reply entity.
 * GetAbsentFiles and UpdateFileOperationReplyState serve only file-operation answers, whose data
 * is a directory on disk.
 */
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.DomainModel.Mark;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using System;
using System.Collections.Generic;
using SYNETOR.CBT.Core.DomainModel.Entity;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// 客户端交互的作答
    /// </summary>
    public class InteractionReply
    {
        private IInteractionReply _interactionReply;
        /// <summary>
        /// Backing value used only by file-operation replies; other kinds compute their status from
        /// the wrapped reply.
        /// </summary>
        private ReplyStatusEnum _replyStatus;
        public IInteractionReply Internal { get { return _interactionReply; } }
        public InteractionReply(IInteractionReply interactionReply, Interaction interaction)
        {
            _interactionReply = interactionReply;
            this.Interaction = interaction;
        }
        public Interaction Interaction
        {
            get; set;
        }
        public string Data
        {
            get
            {
                return _interactionReply.Data;

            }
        }

        public ReplyStatusEnum ReplyStatus
        {
            get
            {
                // A file-operation status is whatever was last set. Every other kind is Replied
                // exactly when the wrapped reply is not empty.
                if (Interaction.InteractionType == SYNETOR.QB.DomainModel.Entity.InteractionType.FileOperation)
                {
                    return _replyStatus;
                }
                else
                {
                    if (_interactionReply.IsEmpty())
                    {
                        return ReplyStatusEnum.NotReplied;
                    }
                    else
                    {
                        return ReplyStatusEnum.Replied;
                    }
                }
            }
            set
            {
                // Writes are ignored for non-file-operation replies, so setting NotReplied on a
                // filled text reply still reads back as Replied.
                if (Interaction.InteractionType == SYNETOR.QB.DomainModel.Entity.InteractionType.FileOperation)
                {
                    _replyStatus = value;
                }
            }
        }
        /// <summary>
        /// 服务器/客户端发回的反馈
        /// </summary>
        public FeedBack FeedBack
        {
            get; set;
        }

        /// <summary>
        /// 作答时间
        /// </summary>
        public DateTime? ReplyTime
        {
            get; set;
        }

        /// <summary>
        /// 判卷状态
        /// </summary>
        public CheckStatusEnum CheckStatus
        {
            get; set;
        }

        /// <summary>
        /// 判卷注释
        /// </summary>
        public string CheckText
        {
            get; set;
        }

        /// <summary>
        /// 判卷时间
        /// </summary>
        public DateTime? CheckTime
        {
            get; set;
        }

        /// <summary>
        /// 参考样例Sid
        /// </summary>
        public string ReplySampleSid
        {
            get; set;
        }

        /// <summary>
        /// 预期得分
        /// </summary>
        public decimal? ExpectScore
        {
            get; set;
        }
        public Reply ConvertToReplyEntity()
        {
            // Seq values give positions in the paper and ViewSeq values the displayed positions.
            // AdaptiveParam and MarkStandard become null when the interaction has no adaptive
            // parameter or no mark standard.
            Reply reply = new Reply
            {
                ItemCode = this.Interaction.Item.Code,
                InteractionSid = this.Interaction.Sid,
                ItemSeq = this.Interaction.Item.Seq,
                SubitemSeq = this.Interaction.SubItem.Seq,
                InteractionSeq = this.Interaction.Seq,
                ItemViewSeq = this.Interaction.Item.ViewSeq,
                SubitemViewSeq = this.Interaction.SubItem.ViewSeq,
                InteractionViewSeq = this.Interaction.ViewSeq,
                AdaptiveParam=this.Interaction.AdaptiveParameter?.ConvertToString(),
                ReplyTime = ReplyTime,
                ReplyStatus = ReplyStatus,
                MarkStandard = this.Interaction.MarkStandard?.Sid,
                ReplySampleSid = ReplySampleSid,
                ExpectScore = ExpectScore,
                CheckStatus = CheckStatus,
                CheckText = CheckText,
                CheckTime = CheckTime,
            };

            // A file-operation answer's data is its directory path, so no reply text is sent for
            // it.
            if (this.Interaction.InteractionType== SYNETOR.QB.DomainModel.Entity.InteractionType.FileOperation)
            {
                reply.ReplyText = null;
            }
            else
            {
                reply.ReplyText = Data;
            }
            return reply;
        }

        /// <summary>
        /// Returns null when the reply is not a file-operation reply or the interaction has no
        /// file-operation mark standard. Otherwise it returns a list, possibly empty, of the
        /// determine-file entries missing under the reply directory.
        /// </summary>
        public List<DetermineFileEntry> GetAbsentFiles()
        {
            var reply = _interactionReply as InteractionFileOperationReply;
            //非文件操作类型作答
            if (reply == null)
            {
                return null;
            }
            //非文件操作类型题目
            if (this.Interaction.MarkStandard == null)
            {
                return null;
            }
            var markStandard = this.Interaction.MarkStandard.Internal.MarkStandardInterface as FileOperationMarkStandard;
            //非文件操作类型判卷器
            if (markStandard == null)
            {
                return null;
            }
            var allFiles = markStandard.GetMarkDetermineFiles();
            //计算缺失项
            List<DetermineFileEntry> absentFiles = new List<DetermineFileEntry>();
            foreach (var file in allFiles)
            {
                // Entry paths are joined to the reply directory; for example, directory dir and
                // entry sub/a.txt give dir/sub/a.txt. A rooted FullName makes Path.Combine return
                // it unchanged.
                string targetPath = System.IO.Path.Combine(reply.Directory, file.FullName);
                //对于目录
                if (file.FileEntryType == DetermineFileEntry.EntryType.Directory)
                {
                    if (!System.IO.Directory.Exists(targetPath))
                    {
                        // The entry object is changed in place, so its FullName holds the full
                        // missing path for the caller.
                        file.FullName = targetPath;
                        absentFiles.Add(file);
                    }
                }
                //对于文件
                else
                {
                    if (!System.IO.File.Exists(targetPath))
                    {
                        file.FullName = targetPath;
                        absentFiles.Add(file);
                    }

                }
            }
            return absentFiles;
        }

        /// <summary>
        /// 判断作答是否一致，判别的标准只是状态一致性,而不是数据的一致
        /// 判读数据的一致性请查看InteractionReply.Data对象
        /// </summary>
        public bool IsSame(string replyText, ReplyStatusEnum replyStatus
            , CheckStatusEnum checkStatus, string checkText
            , string replySampleSid, decimal? expcectScore)
        {
            // Expected scores match when both are null, or both are present and differ by at most
            // 0.001. For example, 2.0005 and 2 count as the same but 2.002 and 2 do not, and one
            // null with one value never matches.
            if (ExpectScore==null)
            {
                if (expcectScore != null)
                {
                    return false;
                }
            }
            else
            {
                if (expcectScore == null)
                {
                    return false;
                }
                if (Math.Abs(ExpectScore.Value- expcectScore.Value)>0.001M )
                {
                    return false;
                }

            }
            // Only file-operation replies compare the status. For other kinds, status follows from
            // Data and is already covered by the Data comparison.
            if (this.Interaction.InteractionType==SYNETOR.QB.DomainModel.Entity.InteractionType.FileOperation)
            {
                return Data == replyText && ReplyStatus == replyStatus
                && CheckStatus == checkStatus && CheckText == checkText && ReplySampleSid == replySampleSid;
                
            }
            else
            {
                return Data == replyText  && CheckStatus == checkStatus && CheckText == checkText && ReplySampleSid == replySampleSid;
            }
        }

        /// <summary>
        /// 提醒文件操作作答更新作答状态
        /// </summary>
        public void UpdateFileOperationReplyState()
        {
            // Has no effect for other interaction types. For file operations, the wrapped reply
            // must be an InteractionFileOperationReply; it refreshes its own state, and the stored
            // status is then recomputed from IsEmpty.
            if (this.Interaction.InteractionType == SYNETOR.QB.DomainModel.Entity.InteractionType.FileOperation)
            {
                ((InteractionFileOperationReply)Internal).UpdateReplyState();
                ReplyStatus = Internal.IsEmpty() ? ReplyStatusEnum.NotReplied : ReplyStatusEnum.Replied;
            }
        }
    }
}
