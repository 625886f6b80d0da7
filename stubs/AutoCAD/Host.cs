// Stand-in for the CAD program itself: a console that loads one plug-in and plays the host's part.
//   mono acad.exe <plug-in dll>
// Each typed line is a command name, ESC, DBLCLICK x,y or QUIT; after each, the active keyboard
// layout is printed. Keys and clicks go through the Win32 hook stand-in (libuser32.so).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD
{
    public class Host
    {
        public const int WH_KEYBOARD_LL = 13;
        public const int WH_MOUSE_LL = 14;
        private const int VK_ESCAPE = 0x1B;

        [DllImport("user32.dll")]
        public static extern IntPtr GetKeyboardLayout(int threadId);
        [DllImport("user32.dll")]
        public static extern int StubHookCount(int idHook);
        [DllImport("user32.dll")]
        public static extern void StubPressKey(int vkCode);
        [DllImport("user32.dll")]
        public static extern void StubClickLeft(int x, int y);

        private Assembly plugin;
        private IExtensionApplication application;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: acad <plug-in dll>");
                return 2;
            }
            Host host = new Host();
            host.Load(Assembly.LoadFrom(args[0]));
            string line;
            while ((line = Console.ReadLine()) != null && host.Run(line.Trim())) { }
            return 0;
        }

        /// <summary>The active layout as an input locale identifier, e.g. 04090409.</summary>
        public static string ActiveLayout()
        {
            return ((long)GetKeyboardLayout(0) & 0xFFFFFFFF).ToString("X8");
        }

        /// <summary>Makes one drawing current and starts the plug-in.</summary>
        public void Load(Assembly pluginAssembly)
        {
            plugin = pluginAssembly;
            Application.DocumentManager.MdiActiveDocument = new Document();
            Type start = plugin.GetTypes().First(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract);
            application = (IExtensionApplication)Activator.CreateInstance(start);
            application.Initialize();
            Console.WriteLine("\nlayout " + ActiveLayout());
        }

        /// <summary>Runs one typed line; false after QUIT.</summary>
        public bool Run(string line)
        {
            if (line.Length == 0) return true;
            string word = line.Split(' ')[0].ToUpperInvariant();
            if (word == "QUIT")
            {
                Application.OnBeginQuit();
                application.Terminate();
                Console.WriteLine("\nhooks keyboard " + StubHookCount(WH_KEYBOARD_LL) + " mouse " + StubHookCount(WH_MOUSE_LL));
                return false;
            }
            if (word == "ESC")
            {
                StubPressKey(VK_ESCAPE);
            }
            else if (word == "DBLCLICK")
            {
                string[] xy = line.Substring(word.Length).Split(',');
                int x = int.Parse(xy[0].Trim(), CultureInfo.InvariantCulture);
                int y = int.Parse(xy[1].Trim(), CultureInfo.InvariantCulture);
                StubClickLeft(x, y);
                StubClickLeft(x, y);
                Application.OnBeginDoubleClick();
            }
            else
            {
                RunCommand(word);
            }
            Console.WriteLine("\nlayout " + ActiveLayout());
            return true;
        }

        private void RunCommand(string globalName)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Application.DocumentManager.OnDocumentLockModeChanged(globalName);
            MethodInfo command = plugin.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.GetCustomAttributes<CommandMethodAttribute>().Any(a => string.Equals(a.GlobalName, globalName, StringComparison.OrdinalIgnoreCase)));
            doc.Editor.PromptCancelled = false;
            try
            {
                if (command != null) command.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("\n" + e.InnerException.Message);
                doc.OnCommandFailed(globalName);
                return;
            }
            if (doc.Editor.PromptCancelled) doc.OnCommandCancelled(globalName);
            else doc.OnCommandEnded(globalName);
        }
    }
}
