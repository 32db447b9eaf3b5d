/*
 * Guard helpers that throw a plain System.Exception carrying the given message when a check fails.
 * Callers therefore catch Exception rather than a specific type.
 */
namespace PathFinderSDK.Utils
{
    using System;
    using System.IO;
    using System.Windows;

    public class Exceptions
    {
        /// <summary>
        /// The ErrorOn variants first show a modal message box owned by the application's main
        /// window, so they need a running WPF application with a main window. The exception is
        /// thrown only after the box is closed.
        /// </summary>
        public static void ErrorOnNull(object obj, string msg)
        {
            if (obj == null)
            {
                MessageBox.Show(Application.Current.MainWindow, msg);
                throw new Exception(msg);
            }
        }

        public static void ErrorOnFalse(bool value, string msg)
        {
            if (!value)
            {
                MessageBox.Show(Application.Current.MainWindow, msg);
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// The ThrowOn variants throw without any user interface, which is why the data and client
        /// classes use only these.
        /// </summary>
        public static void ThrowOnNull(object obj, string msg)
        {
            if (obj == null)
            {
                throw new Exception(msg);
            }
        }

        public static void ThrowOnEmptyString(string s, string msg)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new Exception(msg);
            }
        }

        public static void ThrowOnFalse(bool value, string msg)
        {
            if (!value)
            {
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Rejects a null or empty name before asking the file system, and throws the same message
        /// in both cases.
        /// </summary>
        public static void ThrowOnMissingFile(string fileName, string msg)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new Exception(msg);
            }

            if (!File.Exists(fileName))
            {
                throw new Exception(msg);
            }
        }

        public static void ThrowOnMissingDirectory(string directoryName, string msg)
        {
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new Exception(msg);
            }

            if (!Directory.Exists(directoryName))
            {
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Treats any non-zero code, negative ones included, as an error; only 0 passes.
        /// </summary>
        public static void ThrowOnError(int res, string msg)
        {
            if (res != 0) throw new Exception(msg);
        }
    }
}
