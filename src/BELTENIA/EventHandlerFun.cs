using System;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows.Forms;  //所有事件处理程序都依赖 Windows 窗体，所以需要在 Visual Studio 中的工程设置里将引用类型更改为 Windows 窗体，然后再引用该名字空间

namespace BELTENIA
{
    public static class EventHandlerFun
    {
        #region 对应CADCommand.BindShuRuFa()绑定的事件方法
        /// <summary>
        /// 对应CADCommand.BindShuRuFa()绑定的事件方法
        /// 文档锁定更改时…改变输入法到中文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void dm_DocumentLockModeChanged_ChangeInputLanguage(object sender, DocumentLockModeChangedEventArgs e)
        {
            #region 版本锁定
            // Returns before anything else, so with the limit active neither the expiry flag nor
            // the input language changes.
            if (Parameter_Security.IsVersionLimit()) { return; }
            #endregion

            #region 超时验证
            int DateTimeNow = ExtString.ToInt32(DateTime.Now.ToString(Parameter_Security.Date_Netremote_Format()));
            int Register_ExpirationDate = ExtString.ToInt32(Comm.Register_ExpirationDate);
            int DateHourNow = ExtString.ToInt32(DateTime.Now.ToString(Parameter_Security.Date_Netremote_ByHourFormat()));
            string personName = Comm.Register_Name;
            string personTel = Comm.Register_Tel;
            // Both sides are compared as integers, so the format from Parameter_Security must sort
            // numerically in the same order as time.
            if (DateTimeNow < Register_ExpirationDate)
            {
                Comm.ShuRuFa_NotUsed = 0;  //未超期
            }
            else
            {
                // Past expiry, ShuRuFa_NotUsed is 1 only when this value is below 9 or above 18: 8
                // and 19 give 1, while 9 and 18 give 0.
                if (DateHourNow < 9 || DateHourNow > 18)
                {
                    Comm.ShuRuFa_NotUsed = 1;
                }
                else
                {
                    Comm.ShuRuFa_NotUsed = 0;
                }
            }
            #endregion

            // Upper-cased so the comparisons below do not depend on the case the host reports.
            string commandName = e.GlobalCommandName.ToUpper();
            if (commandName == DrawingPublic_HelpUnits.GetString("0100700010000106") || commandName == DrawingPublic_HelpUnits.GetString("0100700010000107") || commandName == DrawingPublic_HelpUnits.GetString("0100700010000108"))  //鼠标移动、XREFOVERLAY、TEXTPAGEEDIT
            {
                Ext.SetChineseLanguage();
                return;
            }
            else if (commandName == DrawingPublic_HelpUnits.GetString("0100700010000109"))  //工具提示
            {
                Ext.SetChineseLanguage();
                return;
            }
            else if (commandName == DrawingPublic_HelpUnits.GetString("0100700010000107") || commandName == DrawingPublic_HelpUnits.GetString("0100700010000110"))  //XREF、XREFOVERLAY  //BindTooltipPopup事件使用
            {
                Ext.SetChineseLanguage();
                return;
            }
            else if (commandName == DrawingPublic_HelpUnits.GetString("0100407020000312") && Comm.ShuRuFa_TianZheng == 1)  //PARTIALREGEN
            {
                // Counts as a double click only when the previous matching event came less than
                // 0.75 times the system double-click time ago; with a 500 ms setting the window is
                // 375 ms.
                if ((DateTime.Now - Comm.Comm_PARTIALREGEN_PreClickTime).TotalMilliseconds < 0.75 * MouseWin32Api.GetDoubleClickTime())  //不使用固定值，用系统双击速度的0.75倍
                {
                    Ext.SetChineseLanguage();
                }
                // Updated on every match, so each quick repeat is measured from the one just
                // before it, not from the first.
                Comm.Comm_PARTIALREGEN_PreClickTime = DateTime.Now;
                return;
            }
            else
            {
                string eName = "";
                if (e.GlobalCommandName.ToUpper().Trim().Contains(DrawingPublic_HelpUnits.GetString("0100700010000111")))  //标记
                {
                    // Splitting on both ')' and ':' and taking index 1 keeps the piece after the
                    // first separator: "P)Q:R" gives Q. The name needs at least one separator here
                    // for index 1 to exist.
                    string[] sName = e.GlobalCommandName.ToUpper().Trim().Split(new char[] { ')', ':' });
                    eName = sName[1].Trim().ToUpper();
                }
                else
                {
                    eName = e.GlobalCommandName.ToUpper().Trim();
                }

                // The Chinese lists are checked first, so a name in both a Chinese list and the
                // English one switches to Chinese; a name in none leaves the language unchanged.
                if (Comm.ShuRuFa_AdditionalCommand2CN.Contains(eName) || Comm.ShuRuFa_DefaultCommand2CN.Contains(eName))  //附加中文命令
                {
                    // Exceptions from the switch are swallowed so none escapes into the host's
                    // event dispatch.
                    try
                    {
                        Ext.SetChineseLanguage();
                    }
                    catch (Exception)
                    { }
                }
                else if (Comm.ShuRuFa_DefaultCommand2EN.Contains(eName))  //附加英文命令
                {
                    try
                    {
                        Ext.SetEnglishLanguage();
                    }
                    catch (Exception)
                    { }
                }

                // Compared with the raw command name, not the upper-cased one used above, so this
                // match is case-sensitive.
                if (Comm.ShuRuFa_CommandShow != 0 && e.GlobalCommandName != DrawingPublic_HelpUnits.GetString("0100700010000112"))  //AcRxResbuf
                {
                    try
                    {
                        Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                        Database db = doc.Database;
                        Editor ed = doc.Editor;
                        ed.WriteMessage(DrawingPublic_HelpUnits.GetString("0100700010000113") + e.GlobalCommandName + DrawingPublic_HelpUnits.GetString("0100700010000114"));
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Activating any document resets input to English.
        /// </summary>
        public static void dm_DocumentCollection_SetEnglishLanguage(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                Ext.SetEnglishLanguage();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Shared by the end, cancel and fail events, so however a command finishes, input goes
        /// back to English.
        /// </summary>
        public static void doc_CommandEvent_SetEnglishLanguage(object sender, CommandEventArgs e)
        {
            try
            {
                Ext.SetEnglishLanguage();
            }
            catch (Exception)
            { }
        }

        public static void doc_ImpliedSelectionChanged_DoSomething(object sender, EventArgs e)
        {
            #region 版本锁定
            if (Parameter_Security.IsVersionLimit()) { return; }
            #endregion
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // Reads the current pickfirst selection; any status other than OK ends here with no
            // output.
            PromptSelectionResult psr = ed.SelectImplied();
            if (psr.Status != PromptStatus.OK)
                return;
            ObjectId[] ids = psr.Value.GetObjectIds();
            string strDBBig5 = "";
            foreach (ObjectId id in ids)
                strDBBig5 += DrawingPublic_HelpUnits.GetString("0100700010000115") + id.ToString();

            ed.WriteMessage(DrawingPublic_HelpUnits.GetString("0100700010000116") + ids.Length.ToString() + "\n");
        }

        public static void object_OpenedForModify(object sender, ObjectEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ed.WriteMessage(DrawingPublic_HelpUnits.GetString("0100700010000117"));
        }

        public static void object_WblockNotice(object sender, WblockNoticeEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ed.WriteMessage(DrawingPublic_HelpUnits.GetString("0100700010000118"));
        }

        public static void AcadApp_BeginQuit_Clean(object sender, EventArgs e)
        {
            try
            {
                // Both low-level hooks are removed before the process ends; errors are swallowed
                // so quitting goes on.
                Comm.Mousehook.UnMouseHook();
                Comm.Keyboardhook.UnKeyboardHook();
            }
            catch (Exception)
            { }
        }

        public static void AcadApp_BeginDoubleClick_DoSomething(object sender, BeginDoubleClickEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
        }

        public static void AcadDoc_BeginDoubleClick_DoSomething(object sender)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            ed.WriteMessage(DrawingPublic_HelpUnits.GetString("0100700010000119"));
        }

        public static void KeyboardHook_Esc_SetEnglishLanguage(object sender, KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only Escape pressed alone matches; Shift+Escape
            // does not.
            if (e.KeyData == Keys.Escape)
            {
                try
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                    Database db = doc.Database;
                    Editor ed = doc.Editor;

                    Ext.SetEnglishLanguage();
                    // Moves the last-click time 500 seconds back so the next matching command can
                    // never count as the second half of a double click.
                    Comm.Comm_PARTIALREGEN_PreClickTime = DateTime.Now.AddSeconds(-500);
                }
                catch (Exception)
                { }
            }
        }

        public static void MouseHook_DbClick_TZWZ(object sender, MouseEventArgs e)
        {
            #region 版本锁定
            // Checked on every double click, before the selection is read.
            if (Parameter_Security.IsStopDbClick()) return;
            #endregion

            if (true)
            {
                try
                {
                    Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                    Database db = doc.Database;
                    Editor ed = doc.Editor;

                    //使用含亲选择集
                    PromptSelectionResult psr = ed.SelectImplied();
                    SelectionSet ss = psr.Value;
                    if (psr.Status == PromptStatus.OK)
                    {
                        int selObjCount = psr.Value.GetObjectIds().Count();
                        // Only a single selected object is considered; none or several leave the
                        // language unchanged.
                        if (selObjCount == 1)
                        {
                            ObjectId id = psr.Value.GetObjectIds()[0];
                            using (Transaction trans = db.TransactionManager.StartTransaction())
                            {
                                Entity Ent = (trans.GetObject(id, OpenMode.ForRead) as Entity);
                                // Compares the exact runtime type name, so a class derived from
                                // either text type does not match.
                                if (Ent.GetType().Name.ToUpper() == DrawingPublic_HelpUnits.GetString("0100700010000120") || Ent.GetType().Name.ToUpper() == DrawingPublic_HelpUnits.GetString("0100700010000121"))  //文字、多行文字
                                {
                                    Ext.SetChineseLanguage();
                                }
                                trans.Commit();
                            }
                        }
                    }
                }
                catch (Exception)
                { }
            }
        }

        public static void TZ_Modify_Do(Object sender, DocumentCollectionEventArgs e)
        {
            Ext.SetEnglishLanguage();
        }
        #endregion
    }
}
