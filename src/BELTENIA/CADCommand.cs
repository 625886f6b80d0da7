using System;
using System.Text;
using System.Windows.Forms;
using System.Data;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using LayoutManager = Autodesk.AutoCAD.DatabaseServices.LayoutManager;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

namespace BELTENIA
{
    public static class CADCommand
    {
        public static void BindShuRuFa()
        {
            DocumentCollection dm = Application.DocumentManager;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // Each call adds another subscription, so calling this twice makes every handler run
            // twice.
            dm.DocumentLockModeChanged += new DocumentLockModeChangedEventHandler(EventHandlerFun.dm_DocumentLockModeChanged_ChangeInputLanguage);  //文档锁定方式更改
            dm.DocumentActivated += new DocumentCollectionEventHandler(EventHandlerFun.dm_DocumentCollection_SetEnglishLanguage);  //激活文档

            // These three are attached only to the document active at call time; documents opened
            // or activated later get only the collection-level events above.
            doc.CommandEnded += new CommandEventHandler(EventHandlerFun.doc_CommandEvent_SetEnglishLanguage);  //命令结束
            doc.CommandCancelled += new CommandEventHandler(EventHandlerFun.doc_CommandEvent_SetEnglishLanguage);  //命令取消
            doc.CommandFailed += new CommandEventHandler(EventHandlerFun.doc_CommandEvent_SetEnglishLanguage);  //命令失败

            // Releases the hooks kept in Comm before the host exits.
            Application.BeginQuit += new EventHandler(EventHandlerFun.AcadApp_BeginQuit_Clean);  //程序开始退出
        }
        public static void BindKeyboardHook_Esc_SetEnglishLanguage_Event()
        {
            // Kept in Comm so AcadApp_BeginQuit_Clean reaches this same instance to unhook it.
            Comm.Keyboardhook = new KeyboardHook();
            Comm.Keyboardhook.SetKeyboardHook();
            Comm.Keyboardhook.OnKeyDownEvent += new KeyEventHandler(EventHandlerFun.KeyboardHook_Esc_SetEnglishLanguage);
        }

        public static void BindMouseHook_DbClick_TZWZ()
        {
            // Kept in Comm for the same reason as the keyboard hook, so quitting can unhook this
            // instance.
            Comm.Mousehook = new MouseHook();
            Comm.Mousehook.SetMouseHook();
            Comm.Mousehook.OnMouseDbClick_TZWZ += new MouseEventHandler(EventHandlerFun.MouseHook_DbClick_TZWZ);
        }

        public static void UnBindMouseHook_DbClick_TZWZ()
        {
            Comm.Mousehook.UnMouseHook();
            Comm.Mousehook.OnMouseDbClick_TZWZ -= new MouseEventHandler(EventHandlerFun.MouseHook_DbClick_TZWZ);
        }

        public static void BindBeginDoubleClick_DoSomething()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            // Subscribed at application level, so it fires for double clicks in any document.
            Application.BeginDoubleClick += new BeginDoubleClickEventHandler(EventHandlerFun.AcadApp_BeginDoubleClick_DoSomething);

            ed.WriteMessage("\n" + DrawingPublic_HelpUnits.GetString("0100700010000100"));
        }


        public static void BindOpenedForModify_DoSomething()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            // Attached to this one drawing's database only; other open drawings are not watched.
            db.ObjectOpenedForModify += new ObjectEventHandler(EventHandlerFun.object_OpenedForModify);
            db.WblockNotice += new WblockNoticeEventHandler(EventHandlerFun.object_WblockNotice);

            ed.WriteMessage("\n" + DrawingPublic_HelpUnits.GetString("0100700010000101"));
        }

        [CommandMethod("SheZhi_Tc")]
        public static void SheZhiShuRuFa()
        {
            InputMethodSettingsForm shuRuFaSheZhi = new InputMethodSettingsForm();
            shuRuFaSheZhi.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen; //中心位置显示
            shuRuFaSheZhi.ShowDialog();
        }

        [CommandMethod("WenZi_Tc")]
        public static void WenZi_Tc()
        {
            #region 版本锁定
            if (Parameter_Security.IsVersionLimit()) { return; }
            #endregion
            // Chinese input while the dialog and point prompt are in use; the end of the command
            // switches back to English.
            Ext.SetChineseLanguage();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            #region 操作全在这里写
            Transaction trans = db.TransactionManager.StartTransaction();
            try
            {
                WenZi wenZi = new WenZi();
                wenZi.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                wenZi.Text = DrawingPublic_HelpUnits.GetString("0100700010000102");
                // The dialog is modal, so wzkWenZi_State and wzkWenZi_InPutText are read only
                // after it closes.
                wenZi.ShowDialog();

                if (Comm.wzkWenZi_State)
                {
                    #region 插入文字
                    Point3d wzk_Pt;
                    PromptPointOptions pPtOpts = new PromptPointOptions(DrawingPublic_HelpUnits.GetString("0100700010000103"));
                    PromptPointResult pPtRes = doc.Editor.GetPoint(pPtOpts);
                    // Returning inside try still runs finally, so the transaction is disposed
                    // without a commit; the flag is cleared first, as at the end of the command.
                    if (pPtRes.Status == PromptStatus.Cancel)
                    {
                        Comm.wzkWenZi_State = false;
                        return;
                    }
                    wzk_Pt = pPtRes.Value;

                    ExtDatabase.AddDBText(db, Comm.wzkWenZi_InPutText, DrawingPublic_HelpUnits.GetString("0100700010000104"), 300, AttachmentPoint.BottomLeft, 0, 0, wzk_Pt, eTextStyleName.Standard.ToString(), 0.7);
                    #endregion
                }
                //提交事务处理
                trans.Commit();
            }
            finally
            {
                // Disposing without a prior Commit discards anything added in this transaction.
                trans.Dispose();
            }
            #endregion
            // Cleared so the flag from this run does not carry into the next one.
            Comm.wzkWenZi_State = false;

            ed.WriteMessage("\n" + DrawingPublic_HelpUnits.GetString("0100700010000105"));
            Ext.SetEnglishLanguage();
        }
    }
}
