using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BELTENIA
{
    /// <summary>
    /// 输入法设置（SheZhi_Tc）：三个命令表每行一个命令名，及两个开关。确定写入 Comm，
    /// 取消或关闭不改变任何设置。
    /// </summary>
    public class InputMethodSettingsForm : Form
    {
        private Label labelAdditional2CN;
        private Label labelDefault2CN;
        private Label labelDefault2EN;
        private TextBox textBoxAdditional2CN;
        private TextBox textBoxDefault2CN;
        private TextBox textBoxDefault2EN;
        private CheckBox checkBoxCommandShow;
        private CheckBox checkBoxTianZheng;
        private Button CommandButtonOK;
        private Button CommandButtonCancel;

        public InputMethodSettingsForm()
        {
            InitializeComponent();
            textBoxAdditional2CN.Lines = Comm.ShuRuFa_AdditionalCommand2CN.ToArray();
            textBoxDefault2CN.Lines = Comm.ShuRuFa_DefaultCommand2CN.ToArray();
            textBoxDefault2EN.Lines = Comm.ShuRuFa_DefaultCommand2EN.ToArray();
            checkBoxCommandShow.Checked = Comm.ShuRuFa_CommandShow != 0;
            checkBoxTianZheng.Checked = Comm.ShuRuFa_TianZheng == 1;
        }

        /// <summary>
        /// Names are kept upper case, as EventHandlerFun compares them; blank lines are dropped.
        /// </summary>
        private static List<string> ReadCommandNames(TextBox textBox)
        {
            return textBox.Lines.Select(line => line.Trim().ToUpper()).Where(line => line.Length > 0).ToList();
        }

        private void CommandButtonOK_Click(object sender, EventArgs e)
        {
            Comm.ShuRuFa_AdditionalCommand2CN = ReadCommandNames(textBoxAdditional2CN);
            Comm.ShuRuFa_DefaultCommand2CN = ReadCommandNames(textBoxDefault2CN);
            Comm.ShuRuFa_DefaultCommand2EN = ReadCommandNames(textBoxDefault2EN);
            Comm.ShuRuFa_CommandShow = checkBoxCommandShow.Checked ? 1 : 0;
            Comm.ShuRuFa_TianZheng = checkBoxTianZheng.Checked ? 1 : 0;
            this.Close();
        }

        private void CommandButtonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.labelAdditional2CN = new System.Windows.Forms.Label();
            this.labelDefault2CN = new System.Windows.Forms.Label();
            this.labelDefault2EN = new System.Windows.Forms.Label();
            this.textBoxAdditional2CN = new System.Windows.Forms.TextBox();
            this.textBoxDefault2CN = new System.Windows.Forms.TextBox();
            this.textBoxDefault2EN = new System.Windows.Forms.TextBox();
            this.checkBoxCommandShow = new System.Windows.Forms.CheckBox();
            this.checkBoxTianZheng = new System.Windows.Forms.CheckBox();
            this.CommandButtonOK = new System.Windows.Forms.Button();
            this.CommandButtonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labels and command lists, one name a line
            // 
            this.labelAdditional2CN.Location = new System.Drawing.Point(6, 6);
            this.labelAdditional2CN.Size = new System.Drawing.Size(140, 18);
            this.labelAdditional2CN.Text = "附加中文命令";
            this.labelDefault2CN.Location = new System.Drawing.Point(152, 6);
            this.labelDefault2CN.Size = new System.Drawing.Size(140, 18);
            this.labelDefault2CN.Text = "默认中文命令";
            this.labelDefault2EN.Location = new System.Drawing.Point(298, 6);
            this.labelDefault2EN.Size = new System.Drawing.Size(140, 18);
            this.labelDefault2EN.Text = "默认英文命令";
            this.textBoxAdditional2CN.Location = new System.Drawing.Point(6, 27);
            this.textBoxDefault2CN.Location = new System.Drawing.Point(152, 27);
            this.textBoxDefault2EN.Location = new System.Drawing.Point(298, 27);
            foreach (TextBox textBox in new[] { this.textBoxAdditional2CN, this.textBoxDefault2CN, this.textBoxDefault2EN })
            {
                textBox.Multiline = true;
                textBox.AcceptsReturn = true;
                textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
                textBox.Size = new System.Drawing.Size(140, 200);
            }
            // 
            // checkBoxCommandShow, checkBoxTianZheng
            // 
            this.checkBoxCommandShow.Location = new System.Drawing.Point(6, 236);
            this.checkBoxCommandShow.Size = new System.Drawing.Size(140, 20);
            this.checkBoxCommandShow.Text = "显示命令名";
            this.checkBoxTianZheng.Location = new System.Drawing.Point(152, 236);
            this.checkBoxTianZheng.Size = new System.Drawing.Size(140, 20);
            this.checkBoxTianZheng.Text = "天正文字双击";
            // 
            // CommandButtonOK, CommandButtonCancel
            // 
            this.CommandButtonOK.Location = new System.Drawing.Point(298, 262);
            this.CommandButtonOK.Size = new System.Drawing.Size(68, 26);
            this.CommandButtonOK.Text = "确定";
            this.CommandButtonOK.Click += new System.EventHandler(this.CommandButtonOK_Click);
            this.CommandButtonCancel.Location = new System.Drawing.Point(370, 262);
            this.CommandButtonCancel.Size = new System.Drawing.Size(68, 26);
            this.CommandButtonCancel.Text = "取消";
            this.CommandButtonCancel.Click += new System.EventHandler(this.CommandButtonCancel_Click);
            // 
            // InputMethodSettingsForm
            // 
            this.AcceptButton = this.CommandButtonOK;
            this.CancelButton = this.CommandButtonCancel;
            this.ClientSize = new System.Drawing.Size(444, 294);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelAdditional2CN, this.labelDefault2CN, this.labelDefault2EN, this.textBoxAdditional2CN, this.textBoxDefault2CN, this.textBoxDefault2EN, this.checkBoxCommandShow, this.checkBoxTianZheng, this.CommandButtonOK, this.CommandButtonCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "InputMethodSettingsForm";
            this.Text = "输入法设置";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
