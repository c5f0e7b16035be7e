// Stands in for SYNETOR.Infrastructure.Office.OpenXMLPkgSignService (signs Office Open XML packages), over the zip API.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace SYNETOR.Infrastructure.Office
{
    /// <summary>
    /// Office Open XML文档签名：签名存为文档的自定义属性（docProps/custom.xml），文档仍是有效文档
    /// </summary>
    public static class OpenXMLPkgSignService
    {
        private const string SignName = "SYNETORSign";
        private const string CustomRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";
        private const string RelsName = "_rels/.rels";
        private const string TypesName = "[Content_Types].xml";
        private static readonly XNamespace Rels = "http://schemas.openxmlformats.org/package/2006/relationships";
        private static readonly XNamespace Types = "http://schemas.openxmlformats.org/package/2006/content-types";
        private static readonly XNamespace Props = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
        private static readonly XNamespace Vt = "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes";
        private static readonly string[] Extensions = { ".docx", ".docm", ".dotx", ".dotm", ".xlsx", ".xlsm", ".xltx", ".xltm", ".pptx", ".pptm", ".potx", ".potm", ".ppsx", ".ppsm" };

        /// <summary>
        /// 是否为可签名的Office Open XML文档
        /// </summary>
        public static bool SupportFile(string path)
        {
            if (!Extensions.Contains(Path.GetExtension(path).ToLowerInvariant()) || !File.Exists(path))
                return false;
            try
            {
                using (var zip = ZipFile.OpenRead(path))
                    return zip.GetEntry(TypesName) != null && zip.GetEntry(RelsName) != null;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>
        /// 写入（或替换）签名
        /// </summary>
        public static void AddSign(string path, string sign)
        {
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update))
            {
                var rels = Load(zip, RelsName);
                var rel = FindRel(rels);
                string partName;
                if (rel == null)
                {
                    partName = "docProps/custom.xml";
                    rels.Root.Add(new XElement(Rels + "Relationship", new XAttribute("Id", "rId" + Guid.NewGuid().ToString("N")),
                        new XAttribute("Type", CustomRelType), new XAttribute("Target", partName)));
                    Save(zip, RelsName, rels);
                    var types = Load(zip, TypesName);
                    if (!types.Root.Elements(Types + "Override").Any(x => (string)x.Attribute("PartName") == "/" + partName))
                    {
                        types.Root.Add(new XElement(Types + "Override", new XAttribute("PartName", "/" + partName),
                            new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.custom-properties+xml")));
                        Save(zip, TypesName, types);
                    }
                }
                else
                {
                    partName = PartName(rel);
                }

                var props = zip.GetEntry(partName) != null ? Load(zip, partName)
                    : new XDocument(new XElement(Props + "Properties", new XAttribute(XNamespace.Xmlns + "vt", Vt)));
                var prop = FindProp(props);
                if (prop == null)
                {
                    int pid = props.Root.Elements(Props + "property").Select(x => (int?)x.Attribute("pid") ?? 1).DefaultIfEmpty(1).Max() + 1;
                    prop = new XElement(Props + "property", new XAttribute("fmtid", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"),
                        new XAttribute("pid", pid), new XAttribute("name", SignName));
                    props.Root.Add(prop);
                }
                prop.ReplaceNodes(new XElement(Vt + "lpwstr", sign));
                Save(zip, partName, props);
            }
        }

        /// <summary>
        /// 读取签名，没有签名时返回null
        /// </summary>
        public static string GetSign(string path)
        {
            using (var zip = ZipFile.OpenRead(path))
            {
                var rel = zip.GetEntry(RelsName) == null ? null : FindRel(Load(zip, RelsName));
                if (rel == null || zip.GetEntry(PartName(rel)) == null)
                    return null;
                var prop = FindProp(Load(zip, PartName(rel)));
                return prop == null ? null : prop.Value;
            }
        }

        private static XElement FindRel(XDocument rels)
        {
            return rels.Root.Elements(Rels + "Relationship").FirstOrDefault(x => (string)x.Attribute("Type") == CustomRelType);
        }

        private static XElement FindProp(XDocument props)
        {
            return props.Root.Elements(Props + "property").FirstOrDefault(x => (string)x.Attribute("name") == SignName);
        }

        private static string PartName(XElement rel)
        {
            return ((string)rel.Attribute("Target")).TrimStart('/');
        }

        private static XDocument Load(ZipArchive zip, string name)
        {
            using (var s = zip.GetEntry(name).Open())
                return XDocument.Load(s);
        }

        private static void Save(ZipArchive zip, string name, XDocument doc)
        {
            var old = zip.GetEntry(name);
            if (old != null)
                old.Delete();
            using (var s = zip.CreateEntry(name).Open())
                doc.Save(s);
        }
    }
}
