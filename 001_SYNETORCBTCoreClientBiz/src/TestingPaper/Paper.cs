/*
 * Wraps a question-bank paper entity for a testing client, building a tree of parts, sections,
 * items, sub items and interactions plus flat lookups of the last three keyed by Sid. The
 * constructor numbers the entries, applies adaptive data, sets up file-operation mark tools and
 * reply folders, and loads any saved replies. CreatePagesInMemory must run before Pages is read;
 * it builds the pages, links each interaction, sub item, item and section back to its pages, and
 * writes positive resource files under a Resources folder. CreatePages also writes each page's
 * content to disk, and CalculateFullScore adds up the paper's possible score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using SYNETOR.Infrastructure;
using SYNETOR.Infrastructure.Common;
using SYNETOR.Infrastructure.IO;
using SYNETOR.QB.DomainModel;
using SYNETOR.QB.DomainModel.Entity;
using SYNETOR.CBT.Core.DomainModel.Entity;
using SYNETOR.QB.DomainModel.Mark;
using SYNETOR.QB.DomainModel.PaperBind;
using SYNETOR.CBT.Core.ClientBiz;
using SYNETOR.QB.DomainModel.Test;
using SYNETOR.QB.FileOperationItem.Mark.Interface.CommonData;
using SYNETOR.Infrastructure.Util;
using SYNETOR.QB.DomainModel.BookTest;

namespace SYNETOR.CBT.Core.ClientBiz.TestingPaper
{
    public class Paper
    {
        #region 构造
		/// <summary>
		/// Order matters: item numbers are taken before Adjust changes the entity, the wrappers are
		/// built after it, and the Seq values are assigned last so they can use counts from the
		/// finished tree. replyDirectoryProvider and replys may be null, but see the note on the
		/// reply directories below.
		/// </summary>
		public Paper(SYNETOR.QB.DomainModel.Entity.Paper paper, Func<SubItem, string> replyDirectoryProvider = null, PaperAdaptiveData adaptiveData = null, IEnumerable<Reply> replys = null)
		{
			_paper = paper;
			this.AdaptiveData = adaptiveData;

			// Items are numbered 1, 2, 3 in the order they appear in the first set part of each
			// section part, across all parts. Dictionary.Add throws if the same item Sid appears
			// twice.
			var itemNumbers = new Dictionary<string, int>();
			int itemNumber = 0;
			foreach (var sp in _paper.Parts.SelectMany(x => x.SectionParts)) {
				foreach (var ih in sp.SetParts[0].ItemHolders) {
					itemNumber++; itemNumbers.Add(ih.BoundedItem.Sid, itemNumber);
				}
			}

			if (adaptiveData != null)
				_paper.Adjust(adaptiveData);

			//资源
			this.Resources = new List<Resource>();
			foreach (var ii in paper.ResourceList) {
				Resources.Add(new Resource(ii));
			}

			//试卷部分
			this.PaperParts = new List<PaperPart>();
			// The three counters are passed by ref, so numbering carries on from one part to the
			// next instead of restarting at zero.
			var itemSeq = 0;var subitemSeq = 0;var iactionSeq = 0;
			foreach (var ii in paper.Parts) {
				PaperParts.Add(new PaperPart(ii, this,ref itemSeq,ref subitemSeq,ref iactionSeq));
			}

			//文章停留时间
			this.PageTimers = new List<PageTimer>();
			foreach (var ii in paper.PageTimers) {
				PageTimers.Add(new PageTimer(ii));
			}

			//可索引的项目
			this.Items = this.PaperParts.SelectMany(x => x.Sections).SelectMany(y => y.Items).ToDictionary(x => x.Sid);
			this.SubItems = this.PaperParts.SelectMany(x => x.Sections).SelectMany(y => y.Items).SelectMany(z => z.SubItems).ToDictionary(x => x.Sid);
			this.Interactions = this.PaperParts.SelectMany(x => x.Sections).SelectMany(y => y.Items).SelectMany(z => z.SubItems).SelectMany(u => u.Interactions).ToDictionary(x => x.Sid);

			// Any item whose Sid was not found in the first pass makes this indexer throw
			// KeyNotFoundException.
			foreach (var ii in this.Items.Select(x => x.Value)) {
				ii.Seq = itemNumbers[ii.Sid];
			}

			//------项目和次级项目的序列
			foreach (var ii in this.SubItems.Select(x => x.Value)) {
				// Counts sub items across the whole paper. Example: if the items numbered 1 and 2
				// have 3 and 2 sub items, the first sub item of item 3 (internal Seq 1) gets 3 + 2
				// + 1 = 6.
				ii.Seq = this.Items.Select(x => x.Value).Where(x => x.Seq < ii.Item.Seq).Sum(x => x.SubItemCount) + ii.Internal.Seq;
			}

			foreach (var ii in this.Interactions.Select(x => x.Value)) {
				// Works the same way as the sub item count, but uses each earlier item's
				// interaction count and the interaction's position within its own item.
				ii.Seq = this.Items.Select(x => x.Value).Where(x => x.Seq < ii.Item.Seq).Sum(x => x.IntercationCount) + ii.Internal.SeqInItem;
			}

			//应用动态生成的参数
			if (adaptiveData != null) {
				var dic_subitem_params = adaptiveData.GetItemsAdaptiveParameter();
				foreach (var ii in this.Interactions.Select(x => x.Value)) {
					List<IAdaptiveParameter> params_list = null;
					if (dic_subitem_params.TryGetValue(ii.Sid, out params_list)) {
						// The lookup is keyed by interaction Sid, and only the first parameter in
						// each list is used, cast to OrderAdaptiveParameter. The cast throws if
						// the value is some other type.
						ii.AdaptiveParameter = (OrderAdaptiveParameter)params_list[0];
					}
				}
			}

			//给文件操作题设置标记工具
			foreach (var ii in this.Interactions.Select(x => x.Value).Where(x => x.InteractionType == InteractionType.FileOperation)) {
				if (ii.MarkStandard != null) {
					var fom_standard = ii.MarkStandard.Internal.MarkStandardInterface as FileOperationMarkStandard;
					if (fom_standard != null) {
						fom_standard.InitializeMarkTool(null, MarkTypeEnum.Click);
					}
				}
			}

			//给AI题和文件操作题指定存放目录
			foreach (var ii in this.SubItems.Select(x => x.Value).Where(x => x.SubItemType == SubItemType.AISubItem || x.SubItemType == SubItemType.FileOperation)) {
				// The provider must be supplied whenever the paper has AI or file-operation sub items, because it is
				// called without a null check.
				ii.ReplyDirectory = replyDirectoryProvider(ii);
				FileUtils.EnsureDirectoryExists(ii.ReplyDirectory);
			}

			foreach (var ii in this.Interactions.Select(x => x.Value)) {
				// When several replies share an InteractionSid, only the first one is used.
				var reply = replys == null ? null : replys.FirstOrDefault(x => x.InteractionSid == ii.Sid);
				if (reply != null) {
					ii.SetReply(reply.ReplyText, reply.ReplyStatus, reply.CheckStatus, reply.CheckText, reply.ReplySampleSid, reply.ExpectScore);
				}
				else if (ii.InteractionType == InteractionType.FileOperation) {
					// A file-operation interaction with no saved reply still gets a reply, with
					// its reply folder as the text and marked as not replied and not checked.
					ii.SetReply(ii.ReplyDirectory, ReplyStatusEnum.NotReplied, CheckStatusEnum.NotChecked, null, null, null);
				}
			}
		}
        #endregion

        #region 属性
        private SYNETOR.QB.DomainModel.Entity.Paper _paper;
        public SYNETOR.QB.DomainModel.Entity.Paper Internal
        {
            get { return _paper; }
        }
        public PaperAdaptiveData AdaptiveData
        {
            get;
            private set;
        }
        public string Sid
        {
            get { return _paper.Sid; }
        }
        public string Code
        {
            get { return _paper.Code; }
        }
        public string Name
        {
            get { return _paper.Name; }
        }
        public string Memo
        {
            get { return _paper.Memo; }
        }
        public string Sign
        {
            get { return ""; }
        }
        public List<PaperPart> PaperParts
        {
            get;
            set;
        }
        public List<PaperPage> Pages
        {
            get;
            set;
        }

        public bool IsFixedTime
        {
            get
            {
                return _paper.Duration.HasValue;
            }
        }
        public int Duration
        {
            get
            {
                // Returns 0 when there is no fixed time limit; use IsFixedTime to tell that apart
                // from a real value.
                if(!_paper.Duration.HasValue)
                    return 0;
                return _paper.Duration.Value;
            }
        }
        public QB.DomainModel.Entity.PaperMarkMode PaperMarkMode
        {
            get { return _paper.MarkMode; }
        }
        
        public List<PageTimer> PageTimers { get; set; }
        public List<Resource> Resources { get; set; }
        public IReadOnlyDictionary<string, Item> Items { get; private set; }
        public IReadOnlyDictionary<string, SubItem> SubItems { get; private set; }
        public IReadOnlyDictionary<string, Interaction> Interactions { get; private set; }
        #endregion

        #region 公共方法
		/// <summary>
		/// The folder is created after the pages are built, and existing files with the same name
		/// are overwritten.
		/// </summary>
		public void CreatePages(string rootPath, int[] pageSeqArray = null)
		{
			CreatePagesInMemory(rootPath,pageSeqArray);

			Directory.CreateDirectory(rootPath);
			foreach (var page in this.Pages) {
				File.WriteAllText(Path.Combine(rootPath, page.FileName), page.Content, Encoding.UTF8);
			}
		}

		public void CreatePagesInMemory(string rootPath, int[] pageSeqArray = null)
		{
			// Collects positive resource files from the paper and from every item. Union drops
			// duplicates whose Sid, data and extension compare equal.
			var positiveFiles = _paper.ResourceList.Where(x=>x.ResourceType == ResourceType.PositiveFile)
									.Select(x=> new{SID = x.Sid,ResourceData = x.ResourceDataObj,FileExt=x.FileExt})
									.Union(
									this.Items.SelectMany(x=>x.Value.Internal.ResourceList).Where(x=>x.ResourceType == ResourceType.PositiveFile)
									.Select(x=> new{SID = x.Sid,ResourceData = x.ResourceDataObj,FileExt=x.FileExt}));
			// The entity builds the page layout; pageSeqArray is passed through, and null is
			// allowed.
			var dmPaperTestingPage = _paper.CreateTestingPages(pageSeqArray,false,true);

			//resources
			var resourceBaseDir = Path.Combine(rootPath,"Resources");
			Directory.CreateDirectory(resourceBaseDir);
			
            //创建文章参考文件
			foreach (var ii in positiveFiles) {
				// Each file is saved as its Sid followed by its extension, so two resources with
				// the same Sid write to the same file.
				ii.ResourceData.SaveDataToFile(Path.Combine(resourceBaseDir,ii.SID + ii.FileExt));
			}

			if (this.Pages == null) this.Pages = new List<PaperPage>();
			// Cleared, with the items' and sections' page lists, so a repeated call rebuilds them
			// instead of appending to them.
			this.Pages.Clear();
			foreach (var item in this.Items.Values) item.Pages.Clear();
			foreach (var dmPage in dmPaperTestingPage) {
				var page = new PaperPage(dmPage, this);
				page.PageTimer = PageTimers.FirstOrDefault(x => x.ContainPage(dmPage.Seq));
				page.Interactions = new List<Interaction>();
				var pageInteractionSids = dmPage.Interactions.Values.Select(x => x.Sid).ToList();
				// Interactions are matched to a page by Sid, and the page is set on the
				// interaction and on its sub item. If an interaction appeared on more than one
				// page, the last page would win.
				foreach (var jj in this.Items.SelectMany(x => x.Value.SubItems).SelectMany(y => y.Interactions).Where(x => pageInteractionSids.Contains(x.Sid))) {
					page.Interactions.Add(jj);
					jj.Page = page;
					var subitem = jj.SubItem;
					subitem.Page = page;
					var item = subitem.Item;
					// An item can span several pages, so each page is added to it only once.
					if (!item.Pages.Contains(page))
						item.Pages.Add(page);
				}

				Pages.Add(page);
			}

			// Runs after every page is built, because a section's pages are the distinct union of
			// its items' pages.
			foreach (var ii in this.PaperParts.SelectMany(x => x.Sections)) {
				ii.Pages.Clear();
				ii.Pages.AddRange(ii.Items.SelectMany(x => x.Pages).Distinct());
			}
		}
        #endregion

        #region 内部实现
		public void InitializeFileOperationInteractionState()
		{
			// Depends on ReplyDirectory having been set in the constructor. The cast assumes every
			// file-operation interaction holds an InteractionFileOperation.
			foreach (var ii in this.Interactions.Select(x => x.Value).Where(x => x.InteractionType == InteractionType.FileOperation)) {
				((InteractionFileOperation)ii.Internal.ConcreteInteraction).InitializeState(ii.ReplyDirectory, false);
			}
		}

		/// <summary>
		/// 如果返回的列表为空表示所有必须得文件都已存在，否则返回缺失的列表
		/// </summary>
		public List<KeyValuePair<Interaction, List<DetermineFileEntry>>> GetAbsentFiles()
		{
			var result = new List<KeyValuePair<Interaction, List<DetermineFileEntry>>>();
			foreach (var ii in this.Interactions.Select(x => x.Value).Where(x => x.InteractionType == InteractionType.FileOperation)) {
				// Interactions with no bound reply are skipped and count as having nothing
				// missing.
				var absents = ii.BindReply == null ? null : ii.BindReply.GetAbsentFiles();
				if (absents != null && absents.Count > 0) {
					result.Add(new KeyValuePair<Interaction, List<QB.FileOperationItem.Mark.Interface.CommonData.DetermineFileEntry>>(ii, absents));
				}
			}

			return result;
		}

		public float? CalculateFullScore()
		{
			var markSids = new HashSet<string>();
			float result = 0;
			foreach (var ii in this.Interactions.Select(x => x.Value)) {
				// If any interaction has no mark standard, or uses a synthetical one, the full
				// score is unknown and null is returned.
				if (ii.MarkStandard == null || ii.MarkStandard.MarkStandardType == MarkStandardType.Synthetical) { return null; }

				if (ii.FeedBack != null) {
					// Interactions that share a mark standard are counted only once. Example: two
					// interactions using standard A with a score of 5, and one using B with 3,
					// give 8.
					if (markSids.Add(ii.MarkStandard.Sid)) {
						result += ii.FeedBack.Score;
					}
				}
			}

			return result;
		}
		#endregion
    }
}
