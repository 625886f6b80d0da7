using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using AcApplication = Autodesk.AutoCAD.ApplicationServices.Application;

namespace BELTENIA.Tests
{
    /// <summary>
    /// The plug-in's jobs, driven through the host stand-in as the start joins them.
    /// </summary>
    public class PluginTests
    {
        private const string English = "04090409";
        private const string Chinese = "08040804";

        public PluginTests()
        {
            _ = PluginHost.StartOutput;
        }

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr displayName);

        [DllImport("libX11")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);

        private static Document Doc => AcApplication.DocumentManager.MdiActiveDocument;

        private static int ModelSpaceCount()
        {
            using (Transaction trans = Doc.Database.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = (BlockTable)trans.GetObject(Doc.Database.BlockTableId, OpenMode.ForRead);
                return ((BlockTableRecord)trans.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead)).Count();
            }
        }

        [Fact]
        public void Start_InstallsBothHooksAndWritesTheBindMessages()
        {
            Assert.Contains("0100700010000100", PluginHost.StartOutput);
            Assert.Contains("0100700010000101", PluginHost.StartOutput);
            Assert.Equal(1, Host.StubHookCount(Host.WH_KEYBOARD_LL));
            Assert.Equal(1, Host.StubHookCount(Host.WH_MOUSE_LL));
        }

        [Fact]
        public void SheZhi_Tc_WritesTheSettingsOnOkOnly()
        {
            Comm.ShuRuFa_AdditionalCommand2CN.Clear();
            Comm.ShuRuFa_CommandShow = 0;
            Action<InputMethodSettingsForm> edit = form =>
            {
                // Keys go to the window with X's input focus, which Xvfb, having no window manager, gives to none.
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                XSetInputFocus(display, form.Handle, 0, IntPtr.Zero);
                XCloseDisplay(display);
                form.Controls.OfType<TextBox>().First().Focus();
                SendKeys.SendWait("line{ENTER}{ENTER} mtext ");
                form.Controls.OfType<CheckBox>().First().Checked = true;
            };

            PluginHost.WhenShown<InputMethodSettingsForm>(form => { edit(form); form.Close(); });
            PluginHost.Run("SheZhi_Tc");
            Assert.Empty(Comm.ShuRuFa_AdditionalCommand2CN);
            Assert.Equal(0, Comm.ShuRuFa_CommandShow);

            PluginHost.WhenShown<InputMethodSettingsForm>(form => { edit(form); ((Button)form.AcceptButton).PerformClick(); });
            PluginHost.Run("SheZhi_Tc");
            Assert.Equal(new[] { "LINE", "MTEXT" }, Comm.ShuRuFa_AdditionalCommand2CN);
            Assert.Equal(1, Comm.ShuRuFa_CommandShow);
            Comm.ShuRuFa_AdditionalCommand2CN.Clear();
            Comm.ShuRuFa_CommandShow = 0;
        }

        [Fact]
        public void WenZi_Tc_ReturnsAtTheLicenceGateAndAddsNothing()
        {
            int before = ModelSpaceCount();
            bool shown = false;
            EventHandler closeDialog = PluginHost.WhenShown<WenZi>(form => { shown = true; form.Close(); });
            string output = PluginHost.Run("WenZi_Tc", "5,5\n");
            System.Windows.Forms.Application.Idle -= closeDialog;
            Assert.False(shown);
            Assert.Equal(before, ModelSpaceCount());
            Assert.DoesNotContain("0100700010000105", output);
        }

        [Fact]
        public void CommandEndCancelFailAndActivation_MakeEnglishActive()
        {
            Ext.SetChineseLanguage();
            Assert.Contains("layout " + English, PluginHost.Run("LINE"));
            Action[] finishes =
            {
                () => Doc.OnCommandCancelled("LINE"),
                () => Doc.OnCommandFailed("LINE"),
                () => AcApplication.DocumentManager.MdiActiveDocument = Doc,
            };
            foreach (Action finish in finishes)
            {
                Ext.SetChineseLanguage();
                Assert.Equal(Chinese, Host.ActiveLayout());
                finish();
                Assert.Equal(English, Host.ActiveLayout());
            }
        }

        [Fact]
        public void Esc_ThroughTheKeyboardHook_MovesTheClickTimeBack()
        {
            Comm.Comm_PARTIALREGEN_PreClickTime = DateTime.Now;
            Ext.SetChineseLanguage();
            string output = PluginHost.Run("ESC");
            Assert.True(Comm.Comm_PARTIALREGEN_PreClickTime < DateTime.Now.AddSeconds(-499));
            Assert.Contains("layout " + English, output);
        }

        [Fact]
        public void SelectionAndDoubleClickOnText_StopAtTheLicenceGate()
        {
            ObjectId id = ExtDatabase.AddDBText(Doc.Database, "文字", "0", 2.5, AttachmentPoint.BaseLeft, 0, 0, new Point3d(10, 10, 0), "Standard", 1);
            Assert.DoesNotContain("0100700010000116", PluginHost.Capture(() => Doc.Editor.SetImpliedSelection(new[] { id })));
            int doubleClicks = 0;
            MouseEventHandler count = (sender, e) => doubleClicks++;
            Comm.Mousehook.OnMouseDbClick_TZWZ += count;
            Ext.SetEnglishLanguage();
            string output = PluginHost.Run("DBLCLICK 10,10");
            Comm.Mousehook.OnMouseDbClick_TZWZ -= count;
            Doc.Editor.SetImpliedSelection(new ObjectId[0]);
            Assert.Equal(1, doubleClicks);
            Assert.Contains("layout " + English, output);
        }

        [Fact]
        public void OpeningForWriteAndWblock_WriteTheirMessages()
        {
            string opened = PluginHost.Capture(() => ExtDatabase.AddDBText(Doc.Database, "文字", "0", 2.5, AttachmentPoint.BaseLeft, 0, 0, new Point3d(), "Standard", 1));
            Assert.Contains("0100700010000117", opened);
            Assert.Contains("0100700010000118", PluginHost.Capture(() => Doc.Database.OnWblockNotice()));
        }

        [Fact]
        public void Quit_RemovesBothHooks()
        {
            Assert.Contains("hooks keyboard 0 mouse 0", PluginHost.Run("QUIT"));
            Comm.Keyboardhook.SetKeyboardHook();
            CADCommand.BindMouseHook_DbClick_TZWZ();
        }

        [Fact]
        public void DirectCalls_UnBindTZModifyAndDocDoubleClick()
        {
            CADCommand.UnBindMouseHook_DbClick_TZWZ();
            Assert.Equal(0, Host.StubHookCount(Host.WH_MOUSE_LL));
            CADCommand.BindMouseHook_DbClick_TZWZ();

            Ext.SetChineseLanguage();
            EventHandlerFun.TZ_Modify_Do(null, new DocumentCollectionEventArgs(Doc));
            Assert.Equal(English, Host.ActiveLayout());

            Assert.Equal("0100700010000119", PluginHost.Capture(() => EventHandlerFun.AcadDoc_BeginDoubleClick_DoSomething(null)));
        }
    }
}
