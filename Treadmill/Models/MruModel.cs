/*
 * Keeps at most ten recent script paths, newest first, loaded from and saved to mru.txt under
 * Utils.DataPath. Both methods assign ScriptMrus a new list, so its setter raises the change for
 * each update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralvinex.Tracer;
using Treadmill.Utilities;

namespace Treadmill.Models
{
    /// <summary>
    /// The recently used scripts, newest first, kept in a text file of the application data folder.
    /// </summary>
    public class MruModel : ModelBase
    {
        public const int MAX_SCRIPTS = 10;

        public static MruModel Inst = new MruModel();

        private List<string> scriptMrus = new List<string>();

        public string MruFile { get; set; }

        public MruModel()
        {
            MruFile = Path.Combine(Utils.DataPath, "mru.txt");
        }

        public List<string> ScriptMrus
        {
            get { return scriptMrus; }
            set { scriptMrus = value; NotifyPropertyChanged("ScriptMrus"); }
        }

        public bool LoadMru()
        {
            try
            {
                // A missing file leaves the current list unchanged. Blank lines are skipped before
                // the first ten are kept.
                if (File.Exists(MruFile))
                    ScriptMrus = File.ReadAllLines(MruFile).Where(x => x.Length > 0).Take(MAX_SCRIPTS).ToList();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to LoadMru: " + ex.Message);
            }
        }

        /// <summary>
        /// Puts the script first in the list, saving the list when asked.
        /// </summary>
        public bool AppendScript(string fileName, bool save)
        {
            try
            {
                // The name goes first and its case-insensitive duplicates are dropped:
                // ["a","b","c"] with "B" gives ["B","a","c"]. With ten names already listed and a
                // new one added, the last falls off.
                var list = new List<string> { fileName };
                list.AddRange(ScriptMrus.Where(x => !string.Equals(x, fileName, StringComparison.OrdinalIgnoreCase)));
                ScriptMrus = list.Take(MAX_SCRIPTS).ToList();
                if (save)
                {
                    // The folder is created before writing, since a first save may find none.
                    Utils.EnsurePath(Path.GetDirectoryName(MruFile));
                    File.WriteAllLines(MruFile, ScriptMrus);
                }
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to AppendScript: " + ex.Message);
            }
        }
    }
}
