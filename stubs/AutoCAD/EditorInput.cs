// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.EditorInput): the editor writes to the command line; prompts read the script's next line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Only OK is named in this stub, and the failure results below are plain casts; AutoCAD's
    /// PromptStatus names more results.
    /// </summary>
    public enum PromptStatus
    {
        OK = 5100
    }

    public class PromptOptions
    {
        internal PromptOptions() { }
        internal string m_message;
    }

    public class PromptEntityOptions : PromptOptions
    {
        public PromptEntityOptions(string message) { m_message = message; }
    }

    public class PromptResult
    {
        internal PromptResult() { }
        internal PromptStatus m_status = (PromptStatus)(-5002);
        internal string m_string;
        public PromptStatus Status { get { return m_status; } }
        public string StringResult { get { return m_string; } }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult() { }
        internal ObjectId m_id;
        public ObjectId ObjectId { get { return m_id; } }
    }

    public class SelectedObject
    {
        private ObjectId m_id;
        internal SelectedObject(ObjectId id) { m_id = id; }
        public ObjectId ObjectId { get { return m_id; } }
    }

    /// <summary>
    /// This stub can only be enumerated; AutoCAD's SelectionSet also has Count, an indexer and
    /// GetObjectIds.
    /// </summary>
    public class SelectionSet : IEnumerable
    {
        internal SelectionSet() { }
        internal List<SelectedObject> m_items = new List<SelectedObject>();
        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult() { }
        internal PromptStatus m_status = (PromptStatus)(-5002);
        internal SelectionSet m_set;
        public PromptStatus Status { get { return m_status; } }
        public SelectionSet Value { get { return m_set; } }
    }

    public class Editor
    {
        internal Editor() { }

        public void WriteMessage(string message) { CommandLine.Write(message); }
        public void WriteMessage(string message, params object[] parameter) { CommandLine.Write(string.Format(message, parameter)); }

        private static string Ask(string prompt)
        {
            CommandLine.Write(prompt);
            string answer = CommandLine.Input == null ? null : CommandLine.Input();
            CommandLine.Write((answer ?? "*Cancel*") + "\n");
            return answer;
        }

        private static Entity ByHandle(string text)
        {
            long h;
            Document d = Application.DocumentManager.MdiActiveDocument;
            if (d == null || text == null || !long.TryParse(text.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h))
            {
                return null;
            }
            Entity e = d.Database.ByHandle(h) as Entity;
            return e == null || e.m_erased ? null : e;
        }

        public PromptResult GetString(string message)
        {
            string s = Ask(message);
            return new PromptResult { m_status = s == null ? (PromptStatus)(-5002) : PromptStatus.OK, m_string = s };
        }

        /// <summary>The answer is the entity's handle.</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            Entity e = ByHandle(Ask(options.m_message));
            return new PromptEntityResult { m_status = e == null ? (PromptStatus)(-5002) : PromptStatus.OK, m_id = e == null ? ObjectId.Null : e.Id };
        }

        /// <summary>Answers are handles, or ALL for every model-space entity, up to an empty line.</summary>
        public PromptSelectionResult GetSelection()
        {
            SelectionSet set = new SelectionSet();
            Document d = Application.DocumentManager.MdiActiveDocument;
            string s;
            while (!string.IsNullOrWhiteSpace(s = Ask("Select objects: ")))
            {
                IEnumerable<Entity> picked = s.Trim().Equals("ALL", StringComparison.OrdinalIgnoreCase) ? d.Database.m_modelSpace.Entities : s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(ByHandle).Where(e => e != null);
                foreach (Entity e in picked.Where(e => set.m_items.All(i => i.ObjectId != e.Id)))
                {
                    set.m_items.Add(new SelectedObject(e.Id));
                }
            }
            return new PromptSelectionResult { m_status = set.m_items.Count > 0 ? PromptStatus.OK : (PromptStatus)(-5002), m_set = set.m_items.Count > 0 ? set : null };
        }
    }
}
