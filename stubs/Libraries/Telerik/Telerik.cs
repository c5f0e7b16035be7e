// Stand-in for Telerik UI for WinForms (Telerik.WinControls*): thin subclasses of the WinForms Form, TreeView/TreeNode and PropertyGrid.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    /// <summary>窗体的根元素：形状、拉伸只是记下的值（普通窗体没有这些概念）</summary>
    public class RootRadElement
    {
        public string Name { get; set; }
        public bool StretchHorizontally { get; set; }
        public bool StretchVertically { get; set; }
        public bool ApplyShapeToControl { get; set; }
    }
}

namespace Telerik.WinControls.Themes
{
    /// <summary>主题：普通控件不换肤</summary>
    public class Windows8Theme
    {
        public string ThemeName { get { return "Windows8"; } }
    }

    public class TelerikMetroTheme
    {
        public string ThemeName { get { return "TelerikMetro"; } }
    }
}

namespace Telerik.WinControls.UI
{
    public class RadForm : Form, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public string ThemeName { get; set; }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadTreeNode : TreeNode
    {
    }

    public class RadTreeViewEventArgs : EventArgs
    {
        public RadTreeViewEventArgs(RadTreeNode node)
        {
            Node = node;
        }

        public RadTreeNode Node { get; private set; }
    }

    public class RadTreeView : TreeView, ISupportInitialize
    {
        /// <summary>节点间距（普通树控件不用）</summary>
        public int SpacingBetweenNodes { get; set; }

        public event EventHandler<RadTreeViewEventArgs> SelectedNodeChanged;

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            var handler = SelectedNodeChanged;
            if (handler != null) handler(this, new RadTreeViewEventArgs(e.Node as RadTreeNode));
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadPropertyGrid : PropertyGrid, ISupportInitialize
    {
        /// <summary>搜索框：显示为工具栏</summary>
        public bool EnableFiltering { get { return ToolbarVisible; } set { ToolbarVisible = value; } }
        /// <summary>
        /// Grouping and sorting are only stored here; in Telerik they group the items by category
        /// and sort them by SortOrder.
        /// </summary>
        public bool EnableGrouping { get; set; }
        public bool EnableSorting { get; set; }
        public SortOrder SortOrder { get; set; }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}

namespace Telerik.WinControls.UI.Localization
{
    /// <summary>Telerik 控件的中文本地化（Global 启动时调用）</summary>
    public static class TelerikWinformLocalization
    {
        /// <summary>替身控件只用 WinForms 自带的界面文字，没有要翻译的字符串。</summary>
        public static class ChineseRadControlsLocalizationProvider
        {
            public static void CreateLocalizationProvider()
            {
            }
        }
    }
}
