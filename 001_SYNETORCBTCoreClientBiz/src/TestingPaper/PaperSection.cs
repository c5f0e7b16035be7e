using System.Collections.Generic;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    /// <summary>
    /// 块的客户端版本：考生作答块的第一个题组(SetPart)中的试题。
    /// </summary>
    public class PaperSection
    {
        private SYNETOR.QB.DomainModel.Entity.SectionPart _section;
        public SYNETOR.QB.DomainModel.Entity.SectionPart Internal { get { return _section; } }

        public PaperSection(SYNETOR.QB.DomainModel.Entity.SectionPart section, ref int itemSeq, ref int subitemSeq, ref int iactionSeq)
        {
            _section = section;
            // Items are numbered by pre-increment: with itemSeq at 3 on entry, the first item gets
            // 4 and itemSeq ends at the last number used.
            this.Items = new List<Item>();
            // Only the first SetPart is read; a section with no SetParts throws here, and any
            // further SetParts are ignored.
            foreach (var holder in section.SetParts[0].ItemHolders)
            {
                // The holder's full points redefine the item's own.
                this.Items.Add(new Item(holder.BoundedItem, holder.FullPoints, ++itemSeq, ref subitemSeq, ref iactionSeq));
            }
            this.Pages = new List<PaperPage>();
        }

        public string Sid { get { return _section.Sid; } }
        public string Name { get { return _section.Name; } }
        public List<Item> Items { get; set; }
        /// <summary>
        /// 块里试题用到的页面，生成页面后填入
        /// </summary>
        public List<PaperPage> Pages { get; set; }
    }
}
