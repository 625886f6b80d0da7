// Stand-in for the CAD host's API (Autodesk.AutoCAD.*), written from the plug-in's own calls only.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void DocumentLockModeChangedEventHandler(object sender, DocumentLockModeChangedEventArgs e);
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
    public delegate void BeginDoubleClickEventHandler(object sender, BeginDoubleClickEventArgs e);

    public class DocumentLockModeChangedEventArgs : EventArgs
    {
        public DocumentLockModeChangedEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public class BeginDoubleClickEventArgs : EventArgs { }

    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static event EventHandler BeginQuit;
        public static event BeginDoubleClickEventHandler BeginDoubleClick;

        /// <summary>Raised by the host when it is about to quit.</summary>
        public static void OnBeginQuit() { BeginQuit?.Invoke(null, EventArgs.Empty); }

        /// <summary>Raised by the host after a double click in the drawing.</summary>
        public static void OnBeginDoubleClick() { BeginDoubleClick?.Invoke(null, new BeginDoubleClickEventArgs()); }
    }

    public class DocumentCollection
    {
        private Document mdiActiveDocument;
        public event DocumentLockModeChangedEventHandler DocumentLockModeChanged;
        public event DocumentCollectionEventHandler DocumentActivated;

        /// <summary>Making a document current raises DocumentActivated.</summary>
        public Document MdiActiveDocument
        {
            get { return mdiActiveDocument; }
            set
            {
                mdiActiveDocument = value;
                DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        /// <summary>Raised by the host as a command starts and locks the document.</summary>
        public void OnDocumentLockModeChanged(string globalCommandName)
        {
            DocumentLockModeChanged?.Invoke(this, new DocumentLockModeChangedEventArgs(globalCommandName));
        }
    }

    public class Document
    {
        public Document() { Editor = new Editor(this); }
        public Editor Editor { get; }
        public Database Database { get; } = new Database();
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event CommandEventHandler CommandFailed;
        public event EventHandler ImpliedSelectionChanged;

        /// <summary>Raised by the host as a command finishes: ended, cancelled at a prompt, or failed.</summary>
        public void OnCommandEnded(string globalCommandName) { CommandEnded?.Invoke(this, new CommandEventArgs(globalCommandName)); }
        public void OnCommandCancelled(string globalCommandName) { CommandCancelled?.Invoke(this, new CommandEventArgs(globalCommandName)); }
        public void OnCommandFailed(string globalCommandName) { CommandFailed?.Invoke(this, new CommandEventArgs(globalCommandName)); }

        internal void OnImpliedSelectionChanged() { ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty); }
    }
}
