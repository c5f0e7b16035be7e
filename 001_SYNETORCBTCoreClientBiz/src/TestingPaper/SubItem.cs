using SYNETOR.QB.DomainModel.Entity;
using System.Collections.Generic;
using System.Linq;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// SYNETOR.QB.DomainModel.Entity.SubItem的Client版本
    /// </summary>
    public class SubItem
    {
        private SYNETOR.QB.DomainModel.Entity.SubItem _subItem;
        public SYNETOR.QB.DomainModel.Entity.SubItem Internal { get { return _subItem; } }

        /// <summary>
        /// Each interaction increments interactionViewSeqPtr before using it as its ViewSeq.
        /// </summary>
        public SubItem(SYNETOR.QB.DomainModel.Entity.SubItem sub, Item item, int viewSeq, ref int interactionViewSeqPtr)
        {
            _subItem = sub;
            this.Item = item;
            this.ViewSeq = viewSeq;
            this.Interactions = new List<Interaction>();
            foreach (var interaction in sub.InteractionList)
            {
                // Pre-increment: with the pointer at 4 and three interactions, they get 5, 6 and
                // 7, and the pointer ends at 7.
                this.Interactions.Add(new Interaction(interaction, item, this, ++interactionViewSeqPtr));
            }
            // Resources bound to the sub item itself or to one of its interactions.
            var sids = new HashSet<string>(this.Interactions.Select(x => x.Sid)) { sub.Sid };
            // Targets come from the domain item's list, but the wrappers come from item.Resources,
            // so that list must be filled before sub items are built or this yields nothing.
            var resourceSids = item.Internal.ResourceList.Where(x => sids.Contains(x.TargetSid)).Select(x => x.Sid).ToList();
            // Keeps item.Resources order; resources bound to another sub item or its interactions
            // are left out.
            this.Resources = item.Resources.Where(x => resourceSids.Contains(x.Sid)).ToList();
        }

        public string Sid { get { return _subItem.Sid; } }
        public SubItemType SubItemType { get { return _subItem.SubItemType; } }
        /// <summary>
        /// 宿主的题目
        /// </summary>
        public Item Item { get; set; }
        /// <summary>
        /// 子题目所在的页面
        /// </summary>
        public PaperPage Page { get; set; }
        public List<Interaction> Interactions { get; set; }
        /// <summary>
        /// 子题目绑定的资源
        /// </summary>
        public List<Resource> Resources { get; set; }
        /// <summary>
        /// 作答目录（AI题和文件操作题）
        /// </summary>
        public string ReplyDirectory { get; set; }
        /// <summary>
        /// 子题目在Paper里的序号
        /// </summary>
        public int Seq { get; set; }
        /// <summary>
        /// 显示序号
        /// </summary>
        public int ViewSeq { get; set; }
    }
}
