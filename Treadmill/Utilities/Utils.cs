using System;
using System.IO;
using System.Windows;
using System.Xml.Linq;
using Ralvinex.Tracer;

namespace Treadmill.Utilities
{
    /// <summary>
    /// Treadmill's folders and files.
    /// </summary>
    public static class Utils
    {
        public static readonly string DataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Treadmill");

        /// <summary>
        /// The folder the scripts are opened from first.
        /// </summary>
        public static string ScriptsPath
        {
            get { return EnsurePath(Path.Combine(DataPath, "Scripts")); }
        }

        /// <summary>
        /// The trace file: the host's, or Treadmill's own when the host writes none.
        /// </summary>
        public static string ScriptLogFile
        {
            get { return TraceX.TraceFile ?? Path.Combine(EnsurePath(DataPath), "Treadmill.log"); }
        }

        /// <summary>
        /// Creates the folder when it is missing and gives it back.
        /// </summary>
        public static string EnsurePath(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Extensions
    {
        public static void SetAttribute(this XElement element, string name, object value)
        {
            element.SetAttributeValue(name, value == null ? string.Empty : value.ToString());
        }

        public static void SetAttributeInt(this XElement element, string name, int value)
        {
            element.SetAttributeValue(name, value);
        }

        /// <summary>
        /// The attribute's text, or null when the element has none.
        /// </summary>
        public static string GetAttribute(this XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        /// <summary>
        /// The attribute as a number, or 0 when it is missing or not a number.
        /// </summary>
        public static int GetAttributeInt(this XElement element, string name)
        {
            int value;
            return int.TryParse(element.GetAttribute(name), out value) ? value : 0;
        }

        public static Visibility ToVisibility(this bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The value brought into [min, max].
        /// </summary>
        public static int Limit(this int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
