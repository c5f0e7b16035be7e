using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace SYNETOR.CBT.Core.ClientBiz.Properties
{
    /// <summary>
    /// 程序集的嵌入资源：题号导航按钮图片和试卷页面运行库（PaperPage.zip，生成时由Properties\PaperPage目录打包）。
    /// </summary>
    internal class Resources
    {
        private static readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();

        private static Stream Open(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("SYNETOR.CBT.Core.ClientBiz.Properties.Resources." + name);
        }

        /// <summary>
        /// 图片只读取一次，之后共用
        /// </summary>
        private static Image GetImage(string name)
        {
            lock (_images)
            {
                Image image;
                if (!_images.TryGetValue(name, out image))
                {
                    using (var stream = Open(name + ".png"))
                    {
                        image = new Bitmap(Image.FromStream(stream));
                    }
                    _images.Add(name, image);
                }
                return image;
            }
        }

        internal static byte[] PaperPage
        {
            get
            {
                using (var stream = Open("PaperPage.zip"))
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        internal static Image snnavitem_flagged { get { return GetImage("snnavitem_flagged"); } }
        internal static Image snnavitem_unflagged { get { return GetImage("snnavitem_unflagged"); } }
        internal static Image snnavitem_answered_focused_hover { get { return GetImage("snnavitem_answered_focused_hover"); } }
        internal static Image snnavitem_answered_focused { get { return GetImage("snnavitem_answered_focused"); } }
        internal static Image snnavitem_answered_unfocused_hover { get { return GetImage("snnavitem_answered_unfocused_hover"); } }
        internal static Image snnavitem_answered_unfocused { get { return GetImage("snnavitem_answered_unfocused"); } }
        internal static Image snnavitem_unanswered_focused_hover { get { return GetImage("snnavitem_unanswered_focused_hover"); } }
        internal static Image snnavitem_unanswered_focused { get { return GetImage("snnavitem_unanswered_focused"); } }
        internal static Image snnavitem_unanswered_unfocused_hover { get { return GetImage("snnavitem_unanswered_unfocused_hover"); } }
        internal static Image snnavitem_unanswered_unfocused { get { return GetImage("snnavitem_unanswered_unfocused"); } }
    }
}
