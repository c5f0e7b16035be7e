/*
 * Client wrapper for a question-bank item that builds the client tree beneath it: resource
 * wrappers first, then mark-standard wrappers, then subitems. That order matters because
 * MarkStandard reads the item's Resources, and Interaction reads both Resources and
 * GetMarkStandard. The caller passes running view-sequence counters by reference, so numbering
 * continues across items. GetMarkStandard is the lookup interactions use to find the standard that
 * scores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// SYNETOR.QB.DomainModel.Entity.Item的Client版本，提供客户端所需的额外功能。
    /// </summary>
    public class Item
    {
        private SYNETOR.QB.DomainModel.Entity.Item _item;
        public SYNETOR.QB.DomainModel.Entity.Item Internal { get { return _item; } }

        public Item(SYNETOR.QB.DomainModel.Entity.Item item, decimal? redefFullPoints, int viewSeq, ref int subItemViewSeqPtr, ref int interactionViewSeqPtr)
        {
            _item = item;
            // Hands the item's own resource list to the domain item before the client wrappers are
            // built from the same list.
            item.SetResources(item.ResourceList);
            RedefFullPoints = redefFullPoints;
            this.ViewSeq = viewSeq;
            this.Resources = new List<Resource>();
            foreach (SYNETOR.QB.DomainModel.Entity.ItemResource res in item.ResourceList)
            {
                this.Resources.Add(new Resource(res));
            }
            this.MarkStandards = new List<MarkStandard>();
            // A null MarkStandardList leaves MarkStandards empty, and GetMarkStandard then returns
            // null for every interaction.
            if (item.MarkStandardList != null)
            {
                item.MarkStandardList.ForEach(x =>
                {
                    this.MarkStandards.Add(new MarkStandard(x, this));
                });

            }

            this.SubItems = new List<SubItem>();
            foreach (SYNETOR.QB.DomainModel.Entity.SubItem sub in item.SubItemList)
            {
                // The counter is advanced before each subitem, so a counter at 3 with two subitems
                // numbers them 4 and 5 and leaves 5 for the caller. The interaction counter is
                // passed on by reference in the same way.
                subItemViewSeqPtr += 1;
                this.SubItems.Add(new SubItem(sub, this, subItemViewSeqPtr,ref interactionViewSeqPtr));
            }
            // Pages starts empty; nothing in this constructor adds to it.
            this.Pages = new List<PaperPage>();
        }

        /// <summary>
        /// 题目的满分(允许对题目传入的原始满分进行重定义)
        /// </summary>
        public decimal FullPoints
        {
            // A redefined value wins when set; for example, RedefFullPoints 5 with an original of
            // 10 gives 5. Null falls back to the item's own full points.
            get { return RedefFullPoints ?? _item.FullPoints; }
        }
        /// <summary>
        /// 题目里交互的数量
        /// </summary>
        public int IntercationCount
        {
            get { return _item.InteractionCount; }
        }
        /// <summary>
        /// 对应的判卷标准集合**判卷标准对应着一个或多个的交互
        /// </summary>
        public List<MarkStandard> MarkStandards { get; set; }
        /// <summary>
        /// 在该Item里用到的页面
        /// </summary>
        public List<PaperPage> Pages { get; set; }
        /// <summary>
        /// 题目绑定的资源
        /// </summary>
        public List<Resource> Resources { get; set; }
        /// <summary>
        /// 题目在Paper里的序号，(不是ViewSeq)
        /// </summary>
        public int Seq { get; set; }
        /// <summary>
        /// 题目libxml里seq的Attribute
        /// </summary>
        public int ViewSeq { get; set; }

        public string Code { get { return _item.Code; } }
        public string Sid { get { return _item.Sid; } }
        public string Sign { get { return _item.Sign(); } }
        /// <summary>
        /// 题目里子题目的数量
        /// </summary>
        public int SubItemCount { get { return _item.SubitemCount; } }
        public List<SubItem> SubItems { get; set; }
        /// <summary>
        /// 题目的版本
        /// </summary>
        public int Version { get { return _item.Version; } }

        /// <summary>
        /// 重写题目的满分
        /// </summary>
        public decimal? RedefFullPoints { get; set; }
        /// <summary>
        /// 根据题面内容自定义Item的属性，转发给题面服务。
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetAttr(string name)
        {
            return _item.StringValue(name);
        }
        /// <summary>
        /// 获取与交互关联的判卷器
        /// </summary>
        /// <param name="interactionSid"></param>
        /// <returns></returns>
        public MarkStandard GetMarkStandard(string interactionSid)
        {
            // Pairs every standard with each of its interaction Sids and takes the first pair
            // whose Sid matches. If a Sid appears in several standards, the earliest one in
            // MarkStandards wins, and no match gives null.
            var match = this.MarkStandards.SelectMany((s, i) => s.InteractionSids, (s, t) => new { markStandard = s, interactionSid = t }).FirstOrDefault(x => x.interactionSid == interactionSid);
            if (match != null)
            {
                return match.markStandard;
            }
            else
            {
                return null;
            }
        }
    }
}
