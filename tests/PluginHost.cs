using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BELTENIA.Tests
{
    /// <summary>
    /// The plug-in, started once on the host stand-in as the host starts it, for all the tests.
    /// </summary>
    internal static class PluginHost
    {
        internal static readonly Host Host = new Host();
        internal static readonly string StartOutput = Capture(() => Host.Load(typeof(CADCommand).Assembly));

        static PluginHost()
        {
        }

        /// <summary>
        /// One typed line; what the host and the plug-in wrote comes back.
        /// </summary>
        internal static string Run(string line, string input = "")
        {
            return Capture(() => Host.Run(line), input);
        }

        internal static string Capture(Action action, string input = "")
        {
            TextWriter standardOutput = Console.Out;
            TextReader standardInput = Console.In;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(input));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(standardOutput);
                Console.SetIn(standardInput);
            }
            return output.ToString();
        }

        /// <summary>
        /// Acts on the dialog of type T once it shows, from inside its modal loop; the handler
        /// comes back, for a test that must remove it when no dialog shows.
        /// </summary>
        internal static EventHandler WhenShown<T>(Action<T> action) where T : Form
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                T form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null || !form.Visible) return;
                System.Windows.Forms.Application.Idle -= idle;
                action(form);
            };
            System.Windows.Forms.Application.Idle += idle;
            return idle;
        }

        /// <summary>
        /// Raises a control's event as Windows Forms does, through its protected On... method.
        /// </summary>
        internal static void Raise(Control control, string onEvent, EventArgs e)
        {
            typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }
    }
}
