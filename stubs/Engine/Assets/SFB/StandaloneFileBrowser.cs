// Stand-in for StandaloneFileBrowser (the asset is not available here): the file and folder dialogs
// are answered one line each, from the answer file when one is set (each answer is taken out of the
// file), else typed on the console. An empty answer cancels; an answer that does not fit the dialog
// (a missing file or folder, an extension outside the filters) gives the cancelled result.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        /// <summary>
        /// The file of answers, one per line, used up in order (set by the host; by default the
        /// environment variable APP_FILE_DIALOG_ANSWERS). When it is not set, the console is asked.
        /// </summary>
        public static string AnswerFile { get; set; } = Environment.GetEnvironmentVariable("APP_FILE_DIALOG_ANSWERS");

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            ExtensionFilter[] filters = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
            return OpenFilePanel(title, directory, filters, multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string path = Ask("Choose file", title, extensions, directory);
            if (path == null || !File.Exists(path) || !Fits(path, extensions))
            {
                return new string[0];
            }
            return new[] { path };
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            string path = Ask("Choose folder", title, null, directory);
            if (path == null || !Directory.Exists(path))
            {
                return new string[0];
            }
            return new[] { path };
        }

        /// <summary>The path to save to; the extension is added when the answer has none.</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            ExtensionFilter[] filters = string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
            string path = Ask("Save file", title + ", default " + defaultName, filters, directory);
            if (path == null)
            {
                return "";
            }
            if (filters != null && Path.GetExtension(path).Length == 0)
            {
                path += "." + extension;
            }
            return Fits(path, filters) && Directory.Exists(Path.GetDirectoryName(path)) ? path : "";
        }

        private static bool Fits(string path, ExtensionFilter[] filters)
        {
            if (filters == null || filters.Length == 0)
            {
                return true;
            }
            string ext = Path.GetExtension(path).TrimStart('.');
            return filters.Any(f => f.Extensions != null && f.Extensions.Any(e => e == "*" || string.Equals(e, ext, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>One answer as a full path (relative ones start at the dialog's directory); null when cancelled.</summary>
        private static string Ask(string what, string title, ExtensionFilter[] filters, string directory)
        {
            string answer;
            if (!string.IsNullOrEmpty(AnswerFile))
            {
                answer = TakeAnswer(AnswerFile);
            }
            else
            {
                string types = filters == null ? "" : " [" + string.Join(", ", filters.SelectMany(f => f.Extensions ?? new string[0])) + "]";
                Console.Write(what + " (" + title + ")" + types + ": ");
                answer = UnityEngine.Host.ReadConsoleLine();
            }
            answer = answer?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }
            string start = string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : directory;
            return Path.GetFullPath(Path.Combine(start, answer));
        }

        /// <summary>Takes the first line out of the answer file; null when it has none left.</summary>
        private static string TakeAnswer(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            string[] lines = File.ReadAllLines(file);
            if (lines.Length == 0)
            {
                return null;
            }
            File.WriteAllLines(file, lines.Skip(1));
            return lines[0];
        }
    }
}
