using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace BELTENIA
{
    /// <summary>
    /// 插件入口：加载时绑定输入法切换的事件和钩子，卸载时解除鼠标钩子
    /// </summary>
    public class PluginApplication : IExtensionApplication
    {
        public void Initialize()
        {
            CADCommand.BindShuRuFa();
            CADCommand.BindKeyboardHook_Esc_SetEnglishLanguage_Event();
            CADCommand.BindMouseHook_DbClick_TZWZ();
            CADCommand.BindBeginDoubleClick_DoSomething();
            CADCommand.BindOpenedForModify_DoSomething();
            Application.DocumentManager.MdiActiveDocument.ImpliedSelectionChanged += new EventHandler(EventHandlerFun.doc_ImpliedSelectionChanged_DoSomething);  //选择集改变
        }

        public void Terminate()
        {
            CADCommand.UnBindMouseHook_DbClick_TZWZ();
        }
    }
}
