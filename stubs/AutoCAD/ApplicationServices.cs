// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices): documents, system variables, the command line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.ApplicationServices
{
    /// <summary>Hosting hooks for the console: the command line (stdout and the LOGFILEMODE log), prompts, documents.</summary>
    internal static class CommandLine
    {
        internal static TextWriter Out = Console.Out;
        /// <summary>Answers editor prompts (the console hands out the next script line); null means no input.</summary>
        internal static Func<string> Input;
        internal static readonly Queue<string> Pending = new Queue<string>();
        private static string s_log;

        internal static void Write(string text)
        {
            Out.Write(text);
            Out.Flush();
            if (Convert.ToInt32(SysVars.Get("LOGFILEMODE")) != 1)
            {
                return;
            }
            string dir = Convert.ToString(SysVars.Get("LOGFILEPATH"));
            if (!Directory.Exists(dir))
            {
                return;
            }
            if (s_log == null || Path.GetDirectoryName(s_log) != Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar))
            {
                Document d = Application.DocumentManager.MdiActiveDocument;
                string name = d == null ? "Drawing1" : Path.GetFileNameWithoutExtension(d.Name);
                s_log = Path.Combine(Path.GetFullPath(dir), name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".log");
            }
            File.AppendAllText(s_log, text);
        }

        internal static void ResetLog() { s_log = null; }

        /// <summary>Reads the drawing (an empty one when the file is missing or empty) and makes it the active document.</summary>
        internal static Document OpenDocument(string path)
        {
            Document doc = new Document(DrawingFile.Load(path));
            Application.s_docs.Add(doc);
            return doc;
        }

        internal static void SaveDocument(Document doc, string path)
        {
            DrawingFile.Save(doc.Database, path ?? doc.Name);
            if (path != null)
            {
                doc.Database.m_filename = Path.GetFullPath(path);
            }
        }
    }

    internal static class SysVars
    {
        /// <summary>
        /// These are the only variables this stub knows apart from the four that Get computes.
        /// ACADVER and PRODUCT are fixed strings here, whereas AutoCAD reports the running product
        /// and release.
        /// </summary>
        private static readonly Dictionary<string, object> s_vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "LOGFILEMODE", (short)0 },
            { "LOGFILEPATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk", "AutoCAD 2024", "R24.3", "enu") + Path.DirectorySeparatorChar },
            { "CMDECHO", (short)1 },
            { "FILEDIA", (short)1 },
            { "SECURELOAD", (short)1 },
            { "CMDDIA", (short)1 },
            { "PROXYNOTICE", (short)1 },
            { "ACADVER", "24.3s (LMS Tech)" },
            { "PRODUCT", "AutoCAD" },
            { "LOCALE", "ENU" }
        };

        internal static object Get(string name)
        {
            Document d = Application.DocumentManager.MdiActiveDocument;
            string file = d == null ? "" : d.Name;
            switch (name.ToUpperInvariant())
            {
                case "DWGPREFIX": return Path.GetDirectoryName(Path.GetFullPath(file.Length == 0 ? "Drawing1.dwg" : file)) + Path.DirectorySeparatorChar;
                case "DWGNAME": return file.Length == 0 ? "Drawing1.dwg" : Path.GetFileName(file);
                case "INSUNITS": return (short)(d == null ? 1 : (int)d.Database.Insunits);
                case "CLAYER":
                    LayerTableRecord l = d == null ? null : d.Database.Clayer.Obj as LayerTableRecord;
                    return l == null ? "0" : l.Name;
            }
            object v;
            if (!s_vars.TryGetValue(name, out v))
            {
                // Any name missing from the table throws eInvalidInput, including many that
                // AutoCAD defines. AutoCAD throws this only for names it does not know.
                throw new Exception("eInvalidInput");
            }
            return v;
        }

        internal static void Set(string name, object value)
        {
            Document d = Application.DocumentManager.MdiActiveDocument;
            string n = name.ToUpperInvariant();
            if (n == "INSUNITS" && d != null)
            {
                d.Database.Insunits = (UnitsValue)Convert.ToInt32(value);
                return;
            }
            object cur = Get(name);
            if (n == "DWGPREFIX" || n == "DWGNAME" || n == "ACADVER" || n == "PRODUCT" || n == "CLAYER")
            {
                throw new Exception("eInvalidInput");
            }
            s_vars[name] = cur is short ? (object)Convert.ToInt16(value) : Convert.ToString(value);
            if (n == "LOGFILEMODE" || n == "LOGFILEPATH")
            {
                CommandLine.ResetLog();
            }
        }
    }

    public static class Application
    {
        internal static readonly DocumentCollection s_docs = new DocumentCollection();
        public static DocumentCollection DocumentManager { get { return s_docs; } }
        public static object GetSystemVariable(string name) { return SysVars.Get(name); }
        public static void SetSystemVariable(string name, object value) { SysVars.Set(name, value); }
    }

    public class Document
    {
        private Database m_db;
        private Editor m_editor = new Editor();
        internal Document(Database db) { m_db = db; }
        public Database Database { get { return m_db; } }
        public Editor Editor { get { return m_editor; } }
        /// <summary>
        /// This is the database's file name, so a drawing that has no file gives an empty string
        /// here. AutoCAD gives an unsaved drawing a name such as Drawing1.dwg.
        /// </summary>
        public string Name { get { return m_db.Filename; } }
        public TransactionManager TransactionManager { get { return m_db.TransactionManager; } }
        /// <summary>Queues the string; the console runs it after the current command.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) { CommandLine.Pending.Enqueue(command); }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public delegate void ExecuteInApplicationContextCallback(object userData);

    public class DocumentCollectionEventArgs : EventArgs
    {
        private Document m_doc;
        internal DocumentCollectionEventArgs(Document doc) { m_doc = doc; }
        public Document Document { get { return m_doc; } }
    }

    public class DocumentCollection : IEnumerable
    {
        private List<Document> m_docs = new List<Document>();
        private Document m_active;
        internal DocumentCollection() { }

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        internal void Add(Document doc)
        {
            m_docs.Add(doc);
            Raise(DocumentCreated, doc);
            MdiActiveDocument = doc;
        }

        internal void Close(Document doc)
        {
            Raise(DocumentToBeDestroyed, doc);
            m_docs.Remove(doc);
            if (m_active == doc)
            {
                m_active = null;
                HostApplicationServices.WorkingDatabase = null;
            }
            doc.Database.Dispose();
        }

        /// <summary>The active document gets the focus again, as after a command line returns.</summary>
        internal void Reactivate() { Raise(DocumentActivated, m_active); }

        private void Raise(DocumentCollectionEventHandler h, Document doc)
        {
            if (h != null)
            {
                h(this, new DocumentCollectionEventArgs(doc));
            }
        }

        /// <summary>
        /// This is a fixed value in the stub. AutoCAD returns true while code runs in application
        /// context.
        /// </summary>
        public bool IsApplicationContext { get { return false; } }
        public int Count { get { return m_docs.Count; } }
        public Document MdiActiveDocument
        {
            get { return m_active; }
            set
            {
                if (m_active == value)
                {
                    return;
                }
                if (m_active != null)
                {
                    Raise(DocumentToBeDeactivated, m_active);
                }
                m_active = value;
                HostApplicationServices.WorkingDatabase = value == null ? null : value.Database;
                Raise(DocumentBecameCurrent, value);
                Raise(DocumentActivated, value);
            }
        }
        public IEnumerator GetEnumerator() { return m_docs.ToList().GetEnumerator(); }
        /// <summary>
        /// The callback runs at once on the caller's thread, without the switch into command
        /// context that AutoCAD makes.
        /// </summary>
        public Task ExecuteInCommandContextAsync(Func<object, Task> callback, object data) { return callback(data); }
        /// <summary>
        /// The callback runs at once in the caller's context. AutoCAD instead runs it in its
        /// application context.
        /// </summary>
        public void ExecuteInApplicationContext(ExecuteInApplicationContextCallback callback, object userData) { callback(userData); }
    }

    public static class DocumentCollectionExtension
    {
        /// <summary>Opens the drawing as a new active document (the open one of that file when already open).</summary>
        public static Document Open(DocumentCollection docCol, string fileName)
        {
            string full = Path.GetFullPath(fileName);
            Document open = docCol.OfType<Document>().FirstOrDefault(d => d.Name == full);
            if (open != null)
            {
                docCol.MdiActiveDocument = open;
                return open;
            }
            // A missing file gives a new empty document here, whereas AutoCAD's Open fails for a
            // file that does not exist.
            return CommandLine.OpenDocument(fileName);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get { return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager; } }
        public static object GetSystemVariable(string name) { return SysVars.Get(name); }
    }
}
