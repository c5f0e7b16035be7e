/*
 * Client wrapper for an item's mark standard that records which interactions it scores and which
 * item resources belong to it. It also runs marking against the answers bound to those
 * interactions. The constructor resolves interaction Sids through the item's subitem list and
 * resource wrappers through Item.Resources, so the Item must have built its Resources first. Mark
 * dispatches on the standard's type: file-operation standards mark the reply directory of the
 * first linked interaction, and rules standards mark the answer strings of all linked
 * interactions. Either result is copied into a client FeedBack.
 */
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.QB.DomainModel.Mark;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// 对ETP.QB.DomainModel.Entity.ItemMarkStandard的客户端重写
    /// </summary>
    public class MarkStandard
    {
        private SYNETOR.QB.DomainModel.Entity.ItemMarkStandard _itemMarkStandard;
        public SYNETOR.QB.DomainModel.Entity.ItemMarkStandard Internal { get { return _itemMarkStandard; } }

        public MarkStandard(SYNETOR.QB.DomainModel.Entity.ItemMarkStandard ims, Item item)
        {
            _itemMarkStandard = ims;
            // The standard receives the whole item resource list, not only the resources targeted
            // at it.
            ims.SetResources(item.Internal.ResourceList);

            this.Item = item;
            InteractionSids = new List<string>();
            // Interactions from all subitems are matched by SeqInItem and sorted by it, so a
            // sequence list of 3 and 1 still yields the Sid at position 1 first. Sequence numbers
            // with no matching interaction add nothing.
            item.Internal.SubItemList.SelectMany(x => x.InteractionList).Where(x => ims.InteractionSeqList.Contains(x.SeqInItem)).OrderBy(x => x.SeqInItem).ToList().ForEach(x => { InteractionSids.Add(x.Sid); });

            //获取绑定的图片资源
            var resourceSids = item.Internal.ResourceList.Where(x => x.TargetSid == ims.Sid).Select(x => x.Sid).ToList();
            // Resource entries whose TargetSid is this standard's Sid select the matching client
            // Resource wrappers from the item.
            this.Resources = this.Item.Resources.Where(x => resourceSids.Contains(x.Sid)).ToList();
        }

        /// <summary>
        /// 判卷器锚定的交互Sids
        /// </summary>
        public List<string> InteractionSids { get; set; }
        /// <summary>
        /// 判卷器所属的Item
        /// </summary>
        public Item Item { get; set; }
        /// <summary>
        /// 判卷器的类型
        /// </summary>
        public SYNETOR.QB.DomainModel.Entity.MarkStandardType MarkStandardType
        {
            get
            {
                return _itemMarkStandard.MarkStandardInterface.MarkStandardType;
            }
        }
        /// <summary>
        /// 判卷器的说明
        /// </summary>
        public string Memo { get { return _itemMarkStandard.Memo; } }
        /// <summary>
        /// 判卷器的资源(目前只有Html判卷器使用到)
        /// </summary>
        public List<Resource> Resources { get; set; }
        public string Sid { get { return _itemMarkStandard.Sid; } }

        /// <summary>
        /// 判卷器开始判卷功能。
        /// </summary>
        /// <returns></returns>
        public FeedBack Mark(FileOperationMarkOption markOption = null, IProgress<string> progress = null, System.Threading.CancellationTokenSource cts = null)
        {
            // Types other than FileOperation and Rules, including Null, produce no feedback.
            switch (MarkStandardType)
            {
                case MarkStandardType.Null:
                    return null;
                case MarkStandardType.FileOperation:
                    {
                        var mss = this._itemMarkStandard.MarkStandardInterface as SYNETOR.QB.DomainModel.Mark.FileOperationMarkStandard;
                        // Only the first linked interaction, the one with the lowest SeqInItem,
                        // supplies the directory.
                        var interaction = this.Item.SubItems.SelectMany(x => x.Interactions).FirstOrDefault(x => x.Sid == this.InteractionSids[0]);
                        // Marking needs a bound reply; without one, an ArgumentNullException is
                        // thrown.
                        if (interaction.BindReply==null)
                        {
                            throw new ArgumentNullException();
                        }
                        var directory = (interaction.BindReply.Internal as InteractionFileOperationReply).Directory;
                        // Missing arguments are replaced with defaults: an option with
                        // IgnoreErrors 0, a Progress no one observes, and a new cancellation
                        // source that nothing here cancels.
                        var option = markOption ?? new FileOperationMarkOption { IgnoreErrors = 0 };
                        progress = progress ?? new Progress<string>();
                        cts = cts ?? new System.Threading.CancellationTokenSource();
                        var sfb= mss.Mark(directory, option, progress, cts);
                        return new FeedBack { Score = sfb.Score, MarkDescription = sfb.MarkDescription, MarkReturnCode = sfb.MarkReturnCode };
                    }
                case MarkStandardType.Rules:
                    {
                        var mss = this._itemMarkStandard.MarkStandardInterface as SYNETOR.QB.DomainModel.Mark.RulesMarkStandard<SYNETOR.QB.DomainModel.ScoreFeedBack>;
                        List<Object> datas = new List<object>();
                        // Answers are collected in the item's subitem and interaction order, and
                        // an interaction without a reply contributes null, so each linked
                        // interaction still adds one entry.
                        foreach (var interaction in this.Item.SubItems.SelectMany(x => x.Interactions).Where(x => this.InteractionSids.Contains(x.Sid)))
                        {
                            //获取交互的作答
                            String reply = interaction.BindReply==null ? null: interaction.BindReply.Data;
                            if (interaction.AdaptiveParameter!=null)
                            {
                                // An interaction's adaptive parameter is applied to its stored
                                // answer through RestoreString before marking.
                                reply= interaction.AdaptiveParameter.RestoreString(reply);
                            }
                            datas.Add(reply);
                        }
                        // Only Score, MarkDescription and MarkReturnCode from the score feedback
                        // are carried into the client FeedBack.
                        var sfb = mss.Mark(datas);
                        return new FeedBack { Score = sfb.Score, MarkDescription = sfb.MarkDescription, MarkReturnCode = sfb.MarkReturnCode };
                    }
                default:
                    return null;
            }
        }
    }
}
