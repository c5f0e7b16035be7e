/*
 * Builds a diagnostic window that shows the running test's candidate, session and paper structure
 * as a tree, and shows the selected node's object in a property grid. Execute fills the tree and
 * shows the form. Selecting a node passes its Tag to ShowObjProperty, which clears the shared hash
 * list and asks DisplayObj for a DynamicTypeDescriptor. DisplayObj, DisplayAddObj and
 * ExpandProperty call each other recursively to turn nested objects, listed collections and
 * key/value pairs into expandable sub-descriptors, tracking a slash-separated path such as
 * "/Paper/AdaptiveData". Hash codes already seen stop re-expansion below the top level, which
 * bounds the recursion.
 */
using SYNETOR.CBT.Core.ClientBiz.Engine;
using SYNETOR.CBT.Core.ClientBiz.TestingPaper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using SYNETOR.CBT.Core.ClientBiz.Engine.Timer;
using SYNETOR.QB.DomainModel.Entity;

namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    using Paper = SYNETOR.CBT.Core.ClientBiz.TestingPaper.Paper;
    using SubItem = SYNETOR.QB.DomainModel.Entity.SubItem;
    public class PaperInfoForm : Telerik.WinControls.UI.RadForm
    {
        /// <summary>
        /// 引用属性值列表
        /// </summary>
        private List<int> refPropertyValueList = new List<int>();

        /// <summary>
        /// 定时器属性
        /// </summary>
        private List<string> timerPropertyNameList = new List<string>(new List<String>() { "Browser", "StateChanged", "ExceptionRaise" }.Concat(typeof(AbstractLoopActionTimer).GetProperties().Select(x => x.Name).ToList()).ToList());

        /// <summary>
        /// 需要展开的对象属性列表
        /// </summary>
        private List<string> expandRefPathList = new List<string>()
        {
            string.Format("/{0}/{1}",nameof(CommitCandidateReplyTimer),nameof(CommitCandidateReplyTimer.LastCommitReplys)),
            string.Format("/{0}/{1}",nameof(CommitPageActionTimer),nameof(CommitPageActionTimer.CommittedPageActions)),
            string.Format("/{0}/{1}",nameof(DetermineFileOperationReplyStateTimer),nameof(DetermineFileOperationReplyStateTimer.Interactions)),
            string.Format("/{0}/{1}",nameof(ProcessMonitorTimer),nameof(ProcessMonitorTimer.MonitorProcessList)),
            string.Format("/{0}/{1}",nameof(Paper),nameof(Paper.AdaptiveData)),
            string.Format("/{0}/{1}/ItemsAdaptiveData",nameof(Paper),nameof(Paper.AdaptiveData)),
            string.Format("/{0}/{1}/SectionsAdaptiveData",nameof(Paper),nameof(Paper.AdaptiveData)),
            string.Format("/{0}/{1}/PartsAdaptiveData",nameof(Paper),nameof(Paper.AdaptiveData))
        };

        private TestEngine testEngine;

        private System.ComponentModel.IContainer components = null;
        private Telerik.WinControls.Themes.Windows8Theme windows8Theme1;
        private Telerik.WinControls.Themes.TelerikMetroTheme telerikMetroTheme1;
        private Telerik.WinControls.RootRadElement object_f7927db0_991c_4b2b_aaaf_7d3d865be5a8;
        private Telerik.WinControls.RootRadElement object_32e3f5e4_51ec_492f_8d44_458f9c6c6941;
        private Telerik.WinControls.UI.RadPropertyGrid radPropertyGrid1;
        private Telerik.WinControls.UI.RadTreeView treePaper;
        private System.Windows.Forms.SplitContainer splitContainer1;

        /// <summary>
        /// TopMost keeps this diagnostic window above the test UI. The engine is stored before the
        /// controls exist; it is only read later by Execute and DisplayObj.
        /// </summary>
        public PaperInfoForm(TestEngine testEngine)
        {
            this.TopMost = true;
            this.testEngine = testEngine;
            InitializeComponent();
        }

        /// <summary>
        /// 执行
        /// </summary> 
        public void Execute()
        {
            // Clearing first lets Execute rebuild the tree from the engine's current state when it
            // is called again.
            this.treePaper.Nodes.Clear();
            Telerik.WinControls.UI.RadTreeNode rootNode = new Telerik.WinControls.UI.RadTreeNode() { Text = string.Format("考生({0})", this.testEngine.CandidateTest.Code), Tag = this.testEngine.CandidateTest };
            Telerik.WinControls.UI.RadTreeNode testSessionNode = new Telerik.WinControls.UI.RadTreeNode() { Text = "TestSession", Tag = this.testEngine.TestSession };
            Telerik.WinControls.UI.RadTreeNode paperNode = new Telerik.WinControls.UI.RadTreeNode() { Text = $"试卷({this.testEngine.Paper.Name})", Tag = this.testEngine.Paper };
            // Parts get no tree node: sections hang directly under the paper node. A section's
            // part is shown instead through DisplayAddObj when the section is selected.
            foreach (PaperPart item in this.testEngine.Paper.PaperParts)
            {
                foreach (PaperSection section in item.Sections)
                {
                    Telerik.WinControls.UI.RadTreeNode sectionNode = AddChildrenNode(paperNode, section.Name, section);
                    foreach (PaperPage page in section.Pages)
                    {
                        Telerik.WinControls.UI.RadTreeNode pageNode = AddChildrenNode(sectionNode, $"页({page.Seq})", page);
                        foreach (SYNETOR.CBT.Core.ClientBiz.TestingPaper.Interaction interaction in page.Interactions)
                        {
                            AddChildrenNode(pageNode, $"交互({interaction.ViewSeq})({interaction.Seq})", interaction);
                        }
                    }
                }
            }
            treePaper.Nodes.Add(rootNode);
            treePaper.Nodes.Add(testSessionNode);
            treePaper.Nodes.Add(paperNode);
            // The selection handler is attached only after all nodes exist, so each node's Tag is
            // set before it can be shown.
            this.treePaper.SelectedNodeChanged += RadTreeView1_SelectedNodeChanged;
            this.treePaper.ExpandAll();
            this.Show();
        }

        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="text"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        private Telerik.WinControls.UI.RadTreeNode AddChildrenNode(Telerik.WinControls.UI.RadTreeNode parentNode, string text, object tag)
        {
            Telerik.WinControls.UI.RadTreeNode current = new Telerik.WinControls.UI.RadTreeNode() { Text = text, Tag = tag };
            parentNode.Nodes.Add(current);
            return current;
        }

        /// <summary>
        /// 节点树点击事件
        /// </summary> 
        private void RadTreeView1_SelectedNodeChanged(object sender, Telerik.WinControls.UI.RadTreeViewEventArgs e)
        {
            object obj = e.Node.Tag;
            this.ShowObjProperty(obj);
        }

        /// <summary>
        /// 展示元素属性
        /// </summary> 
        public void ShowObjProperty(object obj, string category = null)
        {
            // Each display starts with an empty visited list, so values seen for a previous
            // selection do not suppress expansion now. A null obj yields the path "/", and
            // DisplayObj returns null, which empties the grid.
            this.refPropertyValueList.Clear();
            this.radPropertyGrid1.SelectedObject = this.DisplayObj(obj, "/" + obj?.GetType()?.Name, category);
        }

        /// <summary>
        /// 是否是基本类型
        /// </summary>
        private bool IsBaseType(object obj)
        {
            // Enums, primitives, strings and null are shown as plain values and never wrapped or
            // expanded. Types such as decimal or DateTime are not primitive, so they go through
            // descriptor building.
            if (obj == null || obj.GetType().IsEnum || obj.GetType().IsPrimitive || obj is string)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 显示对象信息
        /// </summary> 
        public object DisplayObj(object obj, string refPath, string category = null)
        {
            if (IsBaseType(obj))
            {
                return obj;
            }
            // Each branch below builds the descriptor from obj with a category label and, for some
            // types, a property-name predicate. The special cases add related objects or adjust
            // properties first.
            DynamicTypeDescriptor dtd = new DynamicTypeDescriptor(obj.GetType());
            if (obj is Paper)
            {
                dtd = dtd.FromComponent(obj, "试卷");
            }
            else if (obj is PaperSection)
            {
                Paper paper = testEngine.Paper;
                // First throws if no part contains the section, so the section must belong to the
                // engine's current paper.
                var parentPart = paper.PaperParts.First(x => x.Sections.Contains(obj));
                dtd = dtd.FromComponent(obj, "块");
                DisplayAddObj(dtd, parentPart, $"{refPath}/Section/Part", "部分");
            }
            else if (obj is PaperPage)
            {
                dtd = dtd.FromComponent(obj, "页");
            }
            else if (obj is SYNETOR.CBT.Core.ClientBiz.TestingPaper.Interaction)
            {
                var interaction = (SYNETOR.CBT.Core.ClientBiz.TestingPaper.Interaction)obj;
                // FileOperationType is removed before FromComponent fills in the values, so it
                // never reaches the grid.
                dtd.RemoveProperty("FileOperationType");
                dtd = dtd.FromComponent(obj, "交互");
                // A directly selected interaction, with the path "/Interaction", gets its Item and
                // SubItem added.
                if (refPath == "/Interaction")
                {
                    DisplayAddObj(dtd, interaction.Item, $"{refPath}/Interaction/Item", "试题");
                    DisplayAddObj(dtd, interaction.SubItem, $"{refPath}/Interaction/SubItem", "子题");
                }
            }
            else if (obj is SubItem || obj is SYNETOR.QB.DomainModel.Entity.Interaction)
            {
                dtd = dtd.FromComponent(obj, null, (pname) => { return "Attritbutes".Equals(pname); });
            }
            else if (obj is ResourceData)
            {
                dtd = dtd.FromComponent(obj, null, (pname) => { return "Data".Equals(pname); });
            }
            else if (obj.GetType().IsSubclassOf(typeof(AbstractLoopActionTimer)))
            {
                dtd = dtd.FromComponent(obj, category, (pname) => { return timerPropertyNameList.Contains(pname); });
            }
            else
            {
                dtd = dtd.FromComponent(obj, category);
            }
            // The loop runs backwards because ExpandProperty inserts the replacement at i + 1 and
            // the original is then removed at i. Example: with [A,B,C] and B expanded at i=1, the
            // list becomes [A,B,B',C] and then [A,B',C]; index 0 is still unvisited and
            // unaffected.
            for (int i = dtd.Properties.Count - 1; i >= 0; i--)
            {
                var property = dtd.Properties[i];
                // Properties that are already sub-descriptors, such as ones added by
                // DisplayAddObj, are left as they are.
                if (property.PropertyType == typeof(DynamicTypeDescriptor))
                {
                    continue;
                }
                object value = property.GetValue(obj);
                if (value == null)
                {
                    continue;
                }
                int hashCode = value.GetHashCode();
                // "/Paper".Split('/') gives ["", "Paper"] (length 2), so top-level properties
                // always expand. "/Paper/AdaptiveData" gives length 3, so from the second level
                // on, an already-seen value stays as an unexpanded plain property.
                if (refPath.Split('/').Length >= 3)
                {
                    if (refPropertyValueList.Contains(hashCode))
                    {
                        continue;
                    }
                }
                if (!refPropertyValueList.Contains(hashCode))
                {
                    refPropertyValueList.Add(hashCode);
                }
                // When expansion succeeds, the original flat property is dropped in favour of the
                // inserted one(s). Otherwise it stays as the grid's plain entry.
                if (ExpandProperty(dtd, value, refPath, property, property.Category, i + 1))
                {
                    dtd.Properties.RemoveAt(i);
                }
            }
            return dtd;
        }

        /// <summary>
        /// 添加其他子属性
        /// </summary> 
        private void DisplayAddObj(DynamicTypeDescriptor dtd, object addobj, string refPath, string aliases)
        {
            // Merges another object's properties into dtd under the category label aliases, for
            // example a section's part under "部分". Unlike DisplayObj, a value skipped as already
            // seen is dropped entirely here, not kept as a plain entry. The callers' paths always
            // have at least three segments, so the seen check always applies.
            DynamicTypeDescriptor addDtd = new DynamicTypeDescriptor(addobj.GetType());
            foreach (PropertyDescriptor property in addDtd.FromComponent(addobj, aliases).Properties)
            {
                object value = property.GetValue(addobj);
                if (value == null)
                {
                    continue;
                }
                int hashCode = value.GetHashCode();
                if (refPath.Split('/').Length >= 3)
                {
                    if (refPropertyValueList.Contains(hashCode))
                    {
                        continue;
                    }
                }
                if (!refPropertyValueList.Contains(hashCode))
                {
                    refPropertyValueList.Add(hashCode);
                }
                // Passing dtd.Properties.Count appends the expanded form at the end. Only values
                // that did not expand are added as plain read-only entries.
                if (!ExpandProperty(dtd, value, refPath, property, aliases, dtd.Properties.Count))
                {
                    dtd.AddProperty(property.PropertyType, null, property.Name, value, property.Name, property.PropertyType.FullName, aliases, false, null, true);
                }
            }
        }

        /// <summary>
        /// 展开属性值
        /// </summary> 
        private bool ExpandProperty(DynamicTypeDescriptor dtd, object value, string refPath, PropertyDescriptor property, string aliases, int index)
        {
            if (value == null)
            {
                return false;
            }
            // The path is extended before any matching, so the list entries in expandRefPathList
            // name the property itself, not its owner.
            refPath = $"{refPath}/{property.Name}";
            if (value is System.Collections.IEnumerable && expandRefPathList.Any(x => refPath == x))//泛型集合
            {
                DynamicTypeDescriptor listDtd = new DynamicTypeDescriptor(property.PropertyType);
                listDtd.Properties.Clear();
                // An empty descriptor wrapped with ExpandableObjectConverter makes the grid show
                // the collection as a node whose children are the indexed entries added below.
                var dp = dtd.CreateProperty(typeof(DynamicTypeDescriptor), new ExpandableObjectConverter(), property.Name, listDtd, property.Name, property.PropertyType.FullName, aliases);
                System.Collections.IEnumerable list = (System.Collections.IEnumerable)value;
                int itemIndex = 0;
                // AdaptiveData paths are not recursed into. Each element is cast to
                // KeyValuePair<string, List<string>> and flattened to text, so a different element
                // type throws InvalidCastException. Example: key "k1" with values ["x","y"]
                // becomes "{k1,[x,y]}", and a null element becomes "null".
                if (refPath.StartsWith($"/{nameof(Paper)}/{nameof(Paper.AdaptiveData)}"))
                {
                    foreach (var item in list) //集合中的元素
                    {
                        if (item == null)
                        {
                            listDtd.AddProperty(typeof(string), null, $"[{itemIndex}]", "null", $"[{itemIndex}]", "null", aliases, false, null, true);
                        }
                        else
                        {
                            KeyValuePair<string, List<string>> kvp = (KeyValuePair<string, List<string>>)item;
                            listDtd.AddProperty(typeof(string), null, $"[{itemIndex}]", $"{{{kvp.Key},[{string.Join(",", kvp.Value)}]}}", $"[{itemIndex}]", $"{{{kvp.Key},[{string.Join(",", kvp.Value)}]}}", aliases, false, null, true);
                        }
                        itemIndex++;
                    }
                }
                else
                {
                    foreach (var item in list) //集合中的元素
                    {
                        string curItemPath = $"{refPath}/[{itemIndex}]";
                        // Arguments evaluate left to right, so the name and the recursive
                        // DisplayObj call both use the current index. The increment inside the
                        // later argument then prepares the next item. Each item recurses with its
                        // own "/[n]" path.
                        listDtd.AddProperty(typeof(DynamicTypeDescriptor), IsBaseType(item) ? null : new ExpandableObjectConverter(), $"[{itemIndex}]", DisplayObj(item, curItemPath), $"[{itemIndex++}]", item?.GetType()?.FullName, aliases, false, null, true);
                    }
                }

                dtd.Properties.Insert(index, dp);
            }
            else if (value is System.Collections.ICollection && expandRefPathList.Any(x => refPath == x))//集合
            {
                DynamicTypeDescriptor listDtd = new DynamicTypeDescriptor(property.PropertyType);
                listDtd.Properties.Clear();
                var dp = dtd.CreateProperty(typeof(DynamicTypeDescriptor), new ExpandableObjectConverter(), property.Name, listDtd, property.Name, property.PropertyType.FullName, aliases);
                System.Collections.ICollection list = (System.Collections.ICollection)value;
                int itemIndex = 0;
                foreach (var item in list) //集合中的元素
                {
                    string curItemPath = $"{refPath}/[{itemIndex}]";
                    listDtd.AddProperty(typeof(DynamicTypeDescriptor), IsBaseType(item) ? null : new ExpandableObjectConverter(), $"[{itemIndex}]", DisplayObj(item, curItemPath), $"[{itemIndex++}]", item?.GetType()?.FullName, aliases, false, null, true);
                }
                dtd.Properties.Insert(index, dp);
            }
            else if (property.PropertyType.FullName.StartsWith("SYNETOR.") && !property.PropertyType.FullName.StartsWith("SYNETOR.CBT.WELSAVIO.Client.DynamicTypeDescriptor"))
            {
                // Any property whose declared type is in the SYNETOR namespace is expanded
                // recursively without a path match. Only the hash check against
                // refPropertyValueList limits how deep this goes.
                var dp = dtd.CreateProperty(typeof(DynamicTypeDescriptor), IsBaseType(value) ? null : new ExpandableObjectConverter(), property.Name, DisplayObj(value, refPath), property.Name, property.PropertyType.FullName, aliases);
                dtd.Properties.Insert(index, dp);
            }
            else if (property.PropertyType.FullName.StartsWith("System.Collections.Generic.KeyValuePair"))
            {
                // Key and Value are read by reflection because the pair's type arguments are not
                // known here. Both halves recurse with the same path, and they are inserted as
                // adjacent "key" and "value" entries in place of the pair.
                var pairKey = property.PropertyType.GetProperty("Key").GetValue(value);
                var pairValue = property.PropertyType.GetProperty("Value").GetValue(value);
                var keyProperty = dtd.CreateProperty(typeof(DynamicTypeDescriptor), IsBaseType(pairKey) ? null : new ExpandableObjectConverter(), "key", DisplayObj(pairKey, refPath), "key", pairKey?.GetType()?.FullName, aliases);
                var valueProperty = dtd.CreateProperty(typeof(DynamicTypeDescriptor), IsBaseType(pairValue) ? null : new ExpandableObjectConverter(), "value", DisplayObj(pairValue, refPath), "value", pairValue?.GetType()?.FullName, aliases);
                dtd.Properties.Insert(index, keyProperty);
                dtd.Properties.Insert(index + 1, valueProperty);
            }
            else
            {
                // Returning false tells DisplayObj to keep the original property and DisplayAddObj
                // to add it as a plain value.
                return false;
            }

            return true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void PaperInfoForm_Resize(object sender, EventArgs e)
        {
            try
            {
                // At 600 pixels wide or narrower, the tree sits above the grid; wider windows
                // place them side by side. Any exception from the change is swallowed, leaving the
                // previous orientation.
                this.splitContainer1.Orientation = (this.Width <= 600 ? System.Windows.Forms.Orientation.Horizontal : System.Windows.Forms.Orientation.Vertical);
            }
            catch
            { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tree goes in Panel1, which is the fixed panel, and the grid fills Panel2. The split
        /// starts horizontal until the Resize handler, wired here, adjusts it to the window width.
        /// </summary>
        private void InitializeComponent()
        {
            this.treePaper = new Telerik.WinControls.UI.RadTreeView();
            this.radPropertyGrid1 = new Telerik.WinControls.UI.RadPropertyGrid();
            this.windows8Theme1 = new Telerik.WinControls.Themes.Windows8Theme();
            this.telerikMetroTheme1 = new Telerik.WinControls.Themes.TelerikMetroTheme();
            this.object_f7927db0_991c_4b2b_aaaf_7d3d865be5a8 = new Telerik.WinControls.RootRadElement();
            this.object_32e3f5e4_51ec_492f_8d44_458f9c6c6941 = new Telerik.WinControls.RootRadElement();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.treePaper)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radPropertyGrid1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // treePaper
            // 
            this.treePaper.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treePaper.Location = new System.Drawing.Point(0, 0);
            this.treePaper.Name = "treePaper";
            this.treePaper.Size = new System.Drawing.Size(379, 267);
            this.treePaper.SpacingBetweenNodes = -1;
            this.treePaper.TabIndex = 9;
            this.treePaper.Text = "radTreeView1";
            // 
            // radPropertyGrid1
            // 
            this.radPropertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radPropertyGrid1.EnableFiltering = false;
            this.radPropertyGrid1.EnableGrouping = false;
            this.radPropertyGrid1.EnableSorting = false;
            this.radPropertyGrid1.HelpVisible = false;
            this.radPropertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.radPropertyGrid1.Name = "radPropertyGrid1";
            this.radPropertyGrid1.PropertySort = System.Windows.Forms.PropertySort.CategorizedAlphabetical;
            this.radPropertyGrid1.Size = new System.Drawing.Size(379, 99);
            this.radPropertyGrid1.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.radPropertyGrid1.TabIndex = 8;
            this.radPropertyGrid1.Text = "radPropertyGrid1";
            // 
            // object_f7927db0_991c_4b2b_aaaf_7d3d865be5a8
            // 
            this.object_f7927db0_991c_4b2b_aaaf_7d3d865be5a8.Name = "object_f7927db0_991c_4b2b_aaaf_7d3d865be5a8";
            this.object_f7927db0_991c_4b2b_aaaf_7d3d865be5a8.StretchHorizontally = true;
            this.object_f7927db0_991c_4b2b_aaaf_7d3d865be5a8.StretchVertically = true;
            // 
            // object_32e3f5e4_51ec_492f_8d44_458f9c6c6941
            // 
            this.object_32e3f5e4_51ec_492f_8d44_458f9c6c6941.Name = "object_32e3f5e4_51ec_492f_8d44_458f9c6c6941";
            this.object_32e3f5e4_51ec_492f_8d44_458f9c6c6941.StretchHorizontally = true;
            this.object_32e3f5e4_51ec_492f_8d44_458f9c6c6941.StretchVertically = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(7, 8);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treePaper);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.radPropertyGrid1);
            this.splitContainer1.Size = new System.Drawing.Size(379, 370);
            this.splitContainer1.SplitterDistance = 267;
            this.splitContainer1.TabIndex = 13;
            // 
            // PaperInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 385);
            this.Controls.Add(this.splitContainer1);
            this.Name = "PaperInfoForm";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowIcon = false;
            this.Text = "试卷信息";
            this.ThemeName = "Windows8";
            this.Resize += new System.EventHandler(this.PaperInfoForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.treePaper)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radPropertyGrid1)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
