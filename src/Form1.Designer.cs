using System.Drawing;
using System.Windows.Forms;

namespace CheckIpTool
{
    partial class Form1
    {
        private TextBox txtIpList;
        private Button btnCheck;
        private Button btnExport;
        private DataGridView dgvIpList;
        private Label lblStatic;

        private void InitializeComponent()
        {
            this.txtIpList = new TextBox();
            this.btnCheck = new Button();
            this.btnExport = new Button();
            this.dgvIpList = new DataGridView();
            this.lblStatic = new Label();
            // txtIpList
            this.txtIpList.Multiline = true;
            this.txtIpList.ScrollBars = ScrollBars.Vertical;
            this.txtIpList.Location = new Point(12, 12);
            this.txtIpList.Size = new Size(640, 100);
            // btnCheck
            this.btnCheck.Text = "开始检测";
            this.btnCheck.Location = new Point(668, 12);
            this.btnCheck.Size = new Size(100, 30);
            this.btnCheck.Click += new System.EventHandler(this.btnCheck_Click);
            // btnExport
            this.btnExport.Text = "导出有效IP";
            this.btnExport.Location = new Point(668, 52);
            this.btnExport.Size = new Size(100, 30);
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // dgvIpList
            this.dgvIpList.Location = new Point(12, 122);
            this.dgvIpList.Size = new Size(756, 400);
            this.dgvIpList.ReadOnly = true;
            this.dgvIpList.AllowUserToAddRows = false;
            // lblStatic
            this.lblStatic.Location = new Point(12, 532);
            this.lblStatic.AutoSize = true;
            // Form1
            this.ClientSize = new Size(780, 560);
            this.Controls.AddRange(new Control[] { this.txtIpList, this.btnCheck, this.btnExport, this.dgvIpList, this.lblStatic });
            this.Text = "代理IP检测工具";
            this.Load += new System.EventHandler(this.Form1_Load);
        }
    }
}
