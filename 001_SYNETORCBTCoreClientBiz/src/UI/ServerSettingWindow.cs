using log4net;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SYNETOR.CBT.Core.ClientBiz.UI
{
    /// <summary>
    /// 服务器设置窗口：修改考试服务器和文件服务器地址，测试连接后保存。
    /// </summary>
    public class ServerSettingWindow : Form
    {
        static ILog _log = LogManager.GetLogger(typeof(ServerSettingWindow));

        private ClientSetting _clientSetting;
        private ClientPathDefine _clientPathDefine;
        private bool _saved;

        private TextBox txtServerHost;
        private TextBox txtFileServerHost;
        private Label lblMessage;

        public ServerSettingWindow(ClientSetting clientSetting, ClientPathDefine clientPathDefine)
        {
            _clientSetting = clientSetting;
            _clientPathDefine = clientPathDefine;
            InitializeComponent();
        }

        /// <summary>
        /// 显示窗口，返回设置是否已通过测试并保存
        /// </summary>
        public bool Execute()
        {
            txtServerHost.Text = _clientSetting.ServerHost;
            txtFileServerHost.Text = _clientSetting.FileServerHost;
            // Reset on every call, so closing with Cancel or the title bar after an earlier save
            // still reports false.
            _saved = false;
            ShowDialog();
            return _saved;
        }

        /// <summary>
        /// 测试两个服务器，失败时显示错误信息
        /// </summary>
        private bool CheckServer()
        {
            try
            {
                lblMessage.Text = "正在测试考试服务器...";
                // The check runs on the UI thread; Refresh paints the message before it blocks.
                Refresh();
                _clientSetting.CheckTestServer(txtServerHost.Text.Trim());
                lblMessage.Text = "正在测试文件服务器...";
                Refresh();
                // Reached only if the exam server check passed; an exception from either check
                // fails the whole test.
                _clientSetting.CheckFileServer(_clientPathDefine.FileClientRsyncPath, txtFileServerHost.Text.Trim());
                lblMessage.Text = "服务器连接正常";
                return true;
            }
            catch (System.Exception e)
            {
                _log.Error("服务器测试失败", e);
                lblMessage.Text = "服务器连接失败：" + e.Message;
                return false;
            }
        }

        private void BtnTest_Click(object sender, EventArgs e)
        {
            CheckServer();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (!CheckServer())
                return;
            // The trimmed values saved are the same ones that were just tested.
            _clientSetting.ServerHost = txtServerHost.Text.Trim();
            _clientSetting.FileServerHost = txtFileServerHost.Text.Trim();
            _clientSetting.SaveServerSetting();
            // Set before Close so Execute, returning from ShowDialog, sees it.
            _saved = true;
            Close();
        }

        private void InitializeComponent()
        {
            Text = "服务器设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new Size(420, 170);

            Controls.Add(new Label { Text = "考试服务器", Location = new Point(12, 18), AutoSize = true });
            txtServerHost = new TextBox { Name = "txtServerHost", Location = new Point(110, 15), Width = 290 };
            Controls.Add(new Label { Text = "文件服务器", Location = new Point(12, 53), AutoSize = true });
            txtFileServerHost = new TextBox { Name = "txtFileServerHost", Location = new Point(110, 50), Width = 290 };
            lblMessage = new Label { Name = "lblMessage", Location = new Point(12, 85), Size = new Size(390, 36) };

            var btnTest = new Button { Text = "测试", Location = new Point(160, 128) };
            var btnSave = new Button { Text = "保存", Location = new Point(245, 128) };
            var btnCancel = new Button { Text = "取消", Location = new Point(330, 128), DialogResult = DialogResult.Cancel };
            btnTest.Click += BtnTest_Click;
            btnSave.Click += BtnSave_Click;
            CancelButton = btnCancel;

            Controls.AddRange(new Control[] { txtServerHost, txtFileServerHost, lblMessage, btnTest, btnSave, btnCancel });
        }
    }
}
