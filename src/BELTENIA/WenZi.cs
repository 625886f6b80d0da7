using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Utilities;


namespace BELTENIA
{
    public partial class WenZi : Form
    {
        /// <summary>
        /// Load the last accepted text and select all of it, so typing replaces it and Enter hands
        /// it back unchanged.
        /// </summary>
        public WenZi()
        {
            InitializeComponent();
            textBox1.Text = Comm.wzkWenZi_InPutText;
            textBox1.SelectAll();
        }

        /// <summary>
        /// Accept: store the text, then set the flag to true before closing. Enter and double-click
        /// repeat these same three steps, so a change here must be made in all three places.
        /// </summary>
        private void CommandButtonOK_Click(object sender, EventArgs e)
        {
            Comm.wzkWenZi_InPutText = textBox1.Text;
            Comm.wzkWenZi_State = true;
            this.Close();
        }

        /// <summary>
        /// This handler is attached to both the form (KeyPreview is on) and the text box; F1 is
        /// marked handled in the form's pass, so the text box's pass does not start regedit again.
        /// Other keys, including Enter's newline in the multiline box, fall through unhandled.
        /// </summary>
        private void FormWenZi_KeyDown(object sender, KeyEventArgs e)
        {
            if (ResourceStrings.dp(84))
            {
                if (e.KeyCode == Keys.Escape)
                {
                    this.Close();
                }
                else if (e.KeyCode == Keys.Enter)
                {
                    Comm.wzkWenZi_InPutText = textBox1.Text;
                    Comm.wzkWenZi_State = true;
                    this.Close();
                }
                else if (e.KeyCode == Keys.F1)
                {
                    // Both branches write the same two resource lines into ToHelp.reg in the
                    // program folder and pass the file to regedit. Regedit asks the user before
                    // importing it.
                    if (!System.IO.File.Exists(Comm.ProgramPath + "ToHelp.reg"))
                    {
                        System.IO.FileStream fs = new System.IO.FileStream(Comm.ProgramPath + "ToHelp.reg", System.IO.FileMode.Create, System.IO.FileAccess.Write);
                        System.IO.StreamWriter sm = new System.IO.StreamWriter(fs);
                        sm.WriteLine(ResourceStrings.dr(560));
                        sm.WriteLine(ResourceStrings.dr(564));
                        sm.Close();
                        fs.Close();
                        System.Diagnostics.Process.Start("regedit", "\"" + Comm.ProgramPath + "ToHelp.reg\"");
                    }
                    else
                    {
                        System.IO.FileStream fs = new System.IO.FileStream(Comm.ProgramPath + "ToHelp.reg", System.IO.FileMode.Create, System.IO.FileAccess.Write);
                        System.IO.StreamWriter sm = new System.IO.StreamWriter(fs);
                        sm.WriteLine(ResourceStrings.dr(560));
                        sm.WriteLine(ResourceStrings.dr(564));
                        sm.Close();
                        fs.Close();
                        System.Diagnostics.Process.Start("regedit", "\"" + Comm.ProgramPath + "ToHelp.reg\"");
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Cancel closes without touching Comm, so the text and the flag keep whatever values they
        /// had before.
        /// </summary>
        private void CommandButtonClear_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// A double-click in the box accepts the text, the same way OK does.
        /// </summary>
        private void textBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Comm.wzkWenZi_InPutText = textBox1.Text;
            Comm.wzkWenZi_State = true;
            this.Close();
        }

        /// <summary>
        /// A click on the form surface runs the same help-file steps as F1.
        /// </summary>
        private void FormWenZi_Click(object sender, EventArgs e)
        {
            if (ResourceStrings.dp(88)) return;
            if (!System.IO.File.Exists(Comm.ProgramPath + "ToHelp.reg"))
            {
                System.IO.FileStream fs = new System.IO.FileStream(Comm.ProgramPath + "ToHelp.reg", System.IO.FileMode.Create, System.IO.FileAccess.Write);
                System.IO.StreamWriter sm = new System.IO.StreamWriter(fs);
                sm.WriteLine(ResourceStrings.dr(560));
                sm.WriteLine(ResourceStrings.dr(564));
                sm.Close();
                fs.Close();
                System.Diagnostics.Process.Start("regedit", "\"" + Comm.ProgramPath + "ToHelp.reg\"");
            }
            else
            {
                FileStream fs = new System.IO.FileStream(Comm.ProgramPath + "ToHelp.reg", System.IO.FileMode.Create, System.IO.FileAccess.Write);
                System.IO.StreamWriter sm = new System.IO.StreamWriter(fs);
                sm.WriteLine(ResourceStrings.dr(560));
                sm.WriteLine(ResourceStrings.dr(564));
                sm.Close();
                fs.Close();
                System.Diagnostics.Process.Start("regedit", "\"" + Comm.ProgramPath + "ToHelp.reg\"");
            }
        }
    }
}
