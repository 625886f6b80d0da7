using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace BELTENIA.Tests
{
    /// <summary>
    /// The rules the plug-in's jobs rest on.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void WenZi_OkAndDoubleClick_StoreTheTextAndTheFlag()
        {
            Comm.wzkWenZi_State = false;
            PluginHost.WhenShown<WenZi>(form =>
            {
                form.Controls.OfType<TextBox>().Single().Text = "确定";
                form.Controls.OfType<Button>().Single().PerformClick();
            });
            using (WenZi wenZi = new WenZi()) wenZi.ShowDialog();
            Assert.True(Comm.wzkWenZi_State);
            Assert.Equal("确定", Comm.wzkWenZi_InPutText);

            Comm.wzkWenZi_State = false;
            PluginHost.WhenShown<WenZi>(form =>
            {
                TextBox textBox = form.Controls.OfType<TextBox>().Single();
                textBox.Text = "双击";
                PluginHost.Raise(textBox, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
            });
            using (WenZi wenZi = new WenZi()) wenZi.ShowDialog();
            Assert.True(Comm.wzkWenZi_State);
            Assert.Equal("双击", Comm.wzkWenZi_InPutText);
            Comm.wzkWenZi_State = false;
        }

        [Fact]
        public void WenZi_FormClick_WritesToHelpRegForRegedit()
        {
            string reg = Comm.ProgramPath + "ToHelp.reg";
            File.Delete(reg);
            // The regedit stand-in lies beside the plug-in.
            Environment.SetEnvironmentVariable("PATH", Comm.ProgramPath + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            using (WenZi wenZi = new WenZi()) PluginHost.Raise(wenZi, "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { "560", "564" }, File.ReadAllLines(reg));

            // A longer file left from before is replaced whole, not overwritten only at its start.
            File.WriteAllLines(reg, new[] { "old 1", "old 2", "old 3" });
            using (WenZi wenZi = new WenZi()) PluginHost.Raise(wenZi, "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { "560", "564" }, File.ReadAllLines(reg));
        }

        [Fact]
        public void AddDBText_PutsATextWithTheGivenValuesInModelSpace()
        {
            Database db = new Database();
            ObjectId id = ExtDatabase.AddDBText(db, "文字", "标注", 300, AttachmentPoint.BottomLeft, 0.5, 0.1, new Point3d(1, 2, 0), "Standard", 0.7);
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                Assert.Equal(new[] { id }, (BlockTableRecord)trans.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead));
                DBText text = (DBText)trans.GetObject(id, OpenMode.ForRead);
                Assert.Equal("文字", text.TextString);
                Assert.Equal("标注", text.Layer);
                Assert.Equal(300, text.Height);
                Assert.Equal(AttachmentPoint.BottomLeft, text.Justify);
                Assert.Equal(0.5, text.Rotation);
                Assert.Equal(0.1, text.Oblique);
                Assert.Equal(new Point3d(1, 2, 0), text.Position);
                Assert.Equal(new Point3d(1, 2, 0), text.AlignmentPoint);
                Assert.Equal(0.7, text.WidthFactor);
                Assert.Equal(((TextStyleTable)trans.GetObject(db.TextStyleTableId, OpenMode.ForRead))["Standard"], text.TextStyleId);
            }
        }

        [Fact]
        public void ExtString_ToInt32_GivesZeroForTextThatIsNoNumber()
        {
            Assert.Equal(2026, ExtString.ToInt32("2026"));
            Assert.Equal(0, ExtString.ToInt32("20a6"));
            Assert.Equal(0, ExtString.ToInt32(""));
        }

        [Fact]
        public void MouseHook_TwoLeftDownsWithinTheDoubleClickTime_MakeOneDoubleClick()
        {
            MouseHook hook = new MouseHook();
            int doubleClicks = 0;
            hook.OnMouseDbClick_TZWZ += (sender, e) => doubleClicks++;
            hook.SetMouseHook();
            try
            {
                Host.StubClickLeft(1, 1);
                Host.StubClickLeft(1, 1);
                Host.StubClickLeft(1, 1);
                Assert.Equal(1, doubleClicks);
                Thread.Sleep(600);
                Host.StubClickLeft(1, 1);
                Assert.Equal(1, doubleClicks);
            }
            finally
            {
                hook.UnMouseHook();
            }
        }
    }
}
