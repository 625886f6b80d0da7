// Stand-in for the CAD host's API (Autodesk.AutoCAD.*), written from the plug-in's own calls only.
// The command line is the console: messages go to standard output, answers come from standard input.
using System;
using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, Error }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message) { Message = message; }
        public string Message { get; }
    }

    public class PromptPointResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public Point3d Value { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() { return (ObjectId[])ids.Clone(); }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class Editor
    {
        private readonly Document document;
        private ObjectId[] impliedSelection = new ObjectId[0];

        internal Editor(Document document) { this.document = document; }

        /// <summary>Set when a prompt was cancelled; the host reads and clears it as a command ends.</summary>
        public bool PromptCancelled { get; set; }

        public void WriteMessage(string message) { Console.Write(message); }

        /// <summary>Reads "x,y" or "x,y,z"; an empty line, or the end of input, cancels.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            Console.Write("\n" + options.Message);
            string line = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
            {
                PromptCancelled = true;
                return new PromptPointResult(PromptStatus.Cancel, new Point3d());
            }
            string[] parts = line.Split(',');
            double[] xyz = new double[3];
            for (int i = 0; i < parts.Length && i < 3; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out xyz[i]))
                    return new PromptPointResult(PromptStatus.Error, new Point3d());
            }
            return new PromptPointResult(PromptStatus.OK, new Point3d(xyz[0], xyz[1], xyz[2]));
        }

        /// <summary>The pickfirst selection; none gives Error, as the host does.</summary>
        public PromptSelectionResult SelectImplied()
        {
            if (impliedSelection.Length == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(impliedSelection));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            impliedSelection = (ObjectId[])selectedObjects.Clone();
            document.OnImpliedSelectionChanged();
        }
    }
}
