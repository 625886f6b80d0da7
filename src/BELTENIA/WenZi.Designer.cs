using Utilities;

namespace BELTENIA
{
    partial class WenZi
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer _components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            if (ResourceStrings.dp(92)) return;
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.CommandButtonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font(ResourceStrings.dr(380), 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textBox1.Location = new System.Drawing.Point(6, 3);
            this.textBox1.Multiline = true;
            this.textBox1.Name = ResourceStrings.dr(548);
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(377, 151);
            this.textBox1.TabIndex = 0;
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormWenZi_KeyDown);
            this.textBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.textBox1_MouseDoubleClick);
            // 
            // CommandButtonOK
            // 
            this.CommandButtonOK.Font = new System.Drawing.Font(ResourceStrings.dr(380), 16F);
            this.CommandButtonOK.Location = new System.Drawing.Point(389, 7);
            this.CommandButtonOK.Name = ResourceStrings.dr(384);
            this.CommandButtonOK.Size = new System.Drawing.Size(40, 147);
            this.CommandButtonOK.TabIndex = 1;
            this.CommandButtonOK.Text = ResourceStrings.dr(388);
            this.CommandButtonOK.UseVisualStyleBackColor = true;
            this.CommandButtonOK.Click += new System.EventHandler(this.CommandButtonOK_Click);
            // 
            // FormWenZi
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 167);
            this.ControlBox = false;
            this.Controls.Add(this.CommandButtonOK);
            this.Controls.Add(this.textBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Name = ResourceStrings.dr(568);
            this.Text = ResourceStrings.dr(572);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormWenZi_KeyDown);
            this.Click += new System.EventHandler(this.FormWenZi_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button CommandButtonOK;
    }
}
