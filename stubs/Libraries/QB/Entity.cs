// Stand-in for the question bank's paper entities (SYNETOR.QB.DomainModel.Entity): paper graph, items, resources, mark standards.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SYNETOR.QB.DomainModel.BookTest;
using SYNETOR.QB.DomainModel.Mark;
using SYNETOR.QB.DomainModel.Test;
using SYNETOR.QB.FileOperationItem.Mark.Interface;

namespace SYNETOR.QB.DomainModel.Entity
{
    public enum InteractionType { Text, Choice, FileOperation }

    public enum SubItemType { Normal, FileOperation, AISubItem }

    /// <summary>Material：素材包（zip）；PositiveFile：页面引用的文件；MarkFile：判卷用的资源（zip 释放，其他按 Sid+FileExt 保存）</summary>
    public enum ResourceType { Material, PositiveFile, MarkFile }

    public enum MarkStandardType { Null, Rules, FileOperation, AutoCompare, Synthetical }

    public enum PaperMarkMode { Normal, OpenBook }

    /// <summary>
    /// 试卷：部分(Part) → 块(SectionPart) → 题组(SetPart，考生只做第一个) → 题位(ItemHolder) → 试题(Item)。每道题一页，页序从 1 起。
    /// </summary>
    [Serializable]
    public class Paper
    {
        [NonSerialized]
        private PaperAdaptiveData _adaptiveData;

        public string Sid { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Memo { get; set; }
        /// <summary>考试时长（分钟），null 表示不限时</summary>
        public int? Duration { get; set; }
        public PaperMarkMode MarkMode { get; set; }
        public List<Part> Parts { get; set; } = new List<Part>();
        public List<ItemResource> ResourceList { get; set; } = new List<ItemResource>();
        public List<PaperPageTimer> PageTimers { get; set; } = new List<PaperPageTimer>();

        /// <summary>
        /// 按自适应数据调整块和试题的顺序（未列出的排在后面，保持原序），并记住选项顺序供生成页面使用。
        /// </summary>
        public void Adjust(PaperAdaptiveData adaptiveData)
        {
            _adaptiveData = adaptiveData;
            if (adaptiveData == null) return;
            foreach (var part in Parts)
            {
                part.SectionParts = Reorder(part.SectionParts, x => x.Sid, adaptiveData.PartsAdaptiveData, part.Sid);
                foreach (var section in part.SectionParts)
                    foreach (var set in section.SetParts)
                        set.ItemHolders = Reorder(set.ItemHolders, x => x.BoundedItem.Sid, adaptiveData.SectionsAdaptiveData, section.Sid);
            }
        }

        static List<T> Reorder<T>(List<T> list, Func<T, string> key, Dictionary<string, List<string>> data, string sid)
        {
            List<string> order;
            if (data == null || !data.TryGetValue(sid, out order)) return list;
            return list.OrderBy(x => { var i = order.IndexOf(key(x)); return i < 0 ? int.MaxValue : i; }).ToList();
        }

        /// <summary>
        /// 生成考试页面：每道题一页，每个交互一个 div.interaction。pageSeqArray 为 null 时生成全部页面。
        /// </summary>
        /// <param name="showAnswer">页面里附上参考答案</param>
        /// <param name="includeRuntime">页面引用页面运行脚本</param>
        public List<TestingPage> CreateTestingPages(int[] pageSeqArray, bool showAnswer, bool includeRuntime)
        {
            var pages = new List<TestingPage>();
            int seq = 0;
            foreach (var holder in Parts.SelectMany(x => x.SectionParts).SelectMany(x => x.SetParts[0].ItemHolders))
            {
                seq++;
                if (pageSeqArray != null && !pageSeqArray.Contains(seq)) continue;
                var item = holder.BoundedItem;
                pages.Add(new TestingPage
                {
                    Seq = seq,
                    FileName = seq + ".html",
                    Interactions = item.SubItemList.SelectMany(x => x.InteractionList).ToDictionary(x => x.Sid),
                    Content = TestBookWriter.WritePage(this, seq, item, _adaptiveData, showAnswer, includeRuntime)
                });
            }
            return pages;
        }
    }

    [Serializable]
    public class Part
    {
        public string Sid { get; set; }
        public string Name { get; set; }
        public List<SectionPart> SectionParts { get; set; } = new List<SectionPart>();
    }

    [Serializable]
    public class SectionPart
    {
        public string Sid { get; set; }
        public string Name { get; set; }
        public List<SetPart> SetParts { get; set; } = new List<SetPart>();
    }

    [Serializable]
    public class SetPart
    {
        public string Sid { get; set; }
        public List<ItemHolder> ItemHolders { get; set; } = new List<ItemHolder>();
    }

    [Serializable]
    public class ItemHolder
    {
        /// <summary>试卷里重定义的满分，null 用试题的满分</summary>
        public decimal? FullPoints { get; set; }
        public Item BoundedItem { get; set; }
    }

    [Serializable]
    public class Item
    {
        public string Sid { get; set; }
        public string Code { get; set; }
        public int Version { get; set; }
        /// <summary>题干</summary>
        public string Stem { get; set; }
        public decimal FullPoints { get; set; }
        public Dictionary<string, string> Attritbutes { get; set; } = new Dictionary<string, string>();
        public List<SubItem> SubItemList { get; set; } = new List<SubItem>();
        public List<ItemResource> ResourceList { get; set; } = new List<ItemResource>();
        public List<ItemMarkStandard> MarkStandardList { get; set; } = new List<ItemMarkStandard>();

        public int SubitemCount { get { return SubItemList.Count; } }
        public int InteractionCount { get { return SubItemList.Sum(x => x.InteractionList.Count); } }

        /// <summary>试题内容的签名（SHA1）</summary>
        public string Sign()
        {
            var text = string.Join("|", new[] { Sid, Code, Version.ToString(), FullPoints.ToString(), Stem }
                .Concat(SubItemList.SelectMany(x => x.InteractionList).Select(x => x.Sid + ":" + x.Prompt)));
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }

        /// <summary>试题属性，没有时为 null</summary>
        public object StringValue(string name)
        {
            string value = null;
            if (Attritbutes != null) Attritbutes.TryGetValue(name, out value);
            return value;
        }

        /// <summary>设置试题资源，并把判卷资源交给各判卷标准</summary>
        public void SetResources(IEnumerable<ItemResource> resources)
        {
            ResourceList = resources == null ? new List<ItemResource>() : resources.ToList();
            if (MarkStandardList != null) MarkStandardList.ForEach(x => x.SetResources(ResourceList));
        }
    }

    [Serializable]
    public class SubItem
    {
        public string Sid { get; set; }
        /// <summary>在试题里的序号，从 1 起</summary>
        public int Seq { get; set; }
        public SubItemType SubItemType { get; set; }
        /// <summary>文件操作子题为 SubItemFileOperation，其余可为 null</summary>
        public ConcreteSubItem ConcreteSubItem { get; set; }
        public List<Interaction> InteractionList { get; set; } = new List<Interaction>();
    }

    [Serializable]
    public class Interaction
    {
        private ConcreteInteraction _concrete;

        public string Sid { get; set; }
        /// <summary>在试题里的序号，从 1 起</summary>
        public int SeqInItem { get; set; }
        public string Prompt { get; set; }
        public InteractionType InteractionType { get { return _concrete.InteractionType; } }

        public ConcreteInteraction ConcreteInteraction
        {
            get { return _concrete; }
            set { _concrete = value; if (value != null) value.Owner = this; }
        }
    }

    [Serializable]
    public class ItemResource
    {
        public string Sid { get; set; }
        /// <summary>所属交互、子题或判卷标准的 Sid</summary>
        public string TargetSid { get; set; }
        public ResourceType ResourceType { get; set; }
        /// <summary>扩展名（含点）</summary>
        public string FileExt { get; set; }
        public ResourceData ResourceDataObj { get; set; }

        /// <summary>把素材包释放到 path</summary>
        public void ExtractToPath(string path, MaterialExtractOption option)
        {
            ResourceDataObj.ExtractToPath(path, option);
        }

        /// <summary>
        /// 把释放好的素材交给考生：清除 dir 下文件和目录从压缩包带来的只读、隐藏、系统属性，excludedDirs 下的不动。
        /// （调用方只说明是“文件操作题设置”，数组含义无线索，这里按排除目录处理。）
        /// </summary>
        public static void TransferMaterialFile(string dir, string[] excludedDirs)
        {
            if (!Directory.Exists(dir)) return;
            var excluded = (excludedDirs ?? new string[0]).Select(x => Path.GetFullPath(x).TrimEnd(Path.DirectorySeparatorChar)).ToList();
            const FileAttributes locked = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System;
            foreach (var e in new DirectoryInfo(dir).EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
            {
                if (excluded.Any(x => e.FullName.StartsWith(x, StringComparison.OrdinalIgnoreCase))) continue;
                if ((e.Attributes & locked) != 0) e.Attributes &= ~locked;
            }
        }
    }

    [Serializable]
    public class ResourceData
    {
        public byte[] Data { get; set; }

        public void SaveDataToFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, Data ?? new byte[0]);
        }

        /// <summary>
        /// 把 zip 数据释放到 path。CandidateReply/ 下的作答样例在 RemoveCandidateReply 时跳过，
        /// SystemFile/ 下的系统文件只在 AppendSystemFile 时释放；两者都去掉前缀。option 为 null 时同 None。
        /// </summary>
        public void ExtractToPath(string path, MaterialExtractOption? option)
        {
            var opt = option ?? MaterialExtractOption.None;
            Directory.CreateDirectory(path);
            using (var zip = new ZipArchive(new MemoryStream(Data ?? new byte[0]), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    var name = entry.FullName.Replace('\\', '/');
                    if (Strip(ref name, "CandidateReply/") && (opt & MaterialExtractOption.RemoveCandidateReply) != 0) continue;
                    if (Strip(ref name, "SystemFile/") && (opt & MaterialExtractOption.AppendSystemFile) == 0) continue;
                    if (name.Length == 0) continue;
                    var target = Path.Combine(path, name.Replace('/', Path.DirectorySeparatorChar));
                    if (name.EndsWith("/")) { Directory.CreateDirectory(target); continue; }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }

        static bool Strip(ref string name, string prefix)
        {
            if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
            name = name.Substring(prefix.Length);
            return true;
        }
    }

    [Serializable]
    public class ItemMarkStandard
    {
        public string Sid { get; set; }
        public string Memo { get; set; }
        /// <summary>判卷标准绑定的交互（交互的 SeqInItem）</summary>
        public List<int> InteractionSeqList { get; set; } = new List<int>();
        public IMarkStandard MarkStandardInterface { get; set; }

        /// <summary>从试题资源里取出指向本判卷标准的资源，交给文件操作判卷标准</summary>
        public void SetResources(IEnumerable<ItemResource> resources)
        {
            var fileOperation = MarkStandardInterface as FileOperationMarkStandard;
            if (fileOperation != null)
                fileOperation.Resources = (resources ?? new ItemResource[0]).Where(x => x.TargetSid == Sid).ToList();
        }
    }
}
