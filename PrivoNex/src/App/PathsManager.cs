/*
 * Derives the per-user folders as company and product under the documents folder, with Logs,
 * Exceptions and Backups beneath them, and creates them during construction. The Backups path is
 * only computed and never created here, so any code that uses it must create the folder first.
 */
using System;
using System.IO;

namespace PrivoNex.App
{
    public class PathsManager
    {
        private String _BaseDirectory;
        private String _LogsDirectory;
        private String _ExceptionsDirectory;
        private String _BackupsDirectory;

        private const string LOGS_FOLDER = "Logs";
        private const string EXCEPTIONS_FOLDER = "Exceptions";
        private const string BACKUP_FOLDER = "Backups";

        public PathsManager(string company, string product)
        {
            // With company C and product P, the base is Documents\C\P, and Logs becomes
            // Documents\C\P\Logs.
            _BaseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), company, product);
            _LogsDirectory = Path.Combine(_BaseDirectory, LOGS_FOLDER);
            _ExceptionsDirectory = Path.Combine(_BaseDirectory, EXCEPTIONS_FOLDER);
            _BackupsDirectory = Path.Combine(_BaseDirectory, BACKUP_FOLDER);

            Directory.CreateDirectory(_BaseDirectory);
            Directory.CreateDirectory(_LogsDirectory);
            Directory.CreateDirectory(_ExceptionsDirectory);
        }

        public String BaseDirectory
        {
            get { return _BaseDirectory; }
        }

        public String LogsDirectory
        {
            get { return _LogsDirectory; }
        }

        public String ExceptionsDirectory
        {
            get { return _ExceptionsDirectory; }
        }

        public String BackupsDirectory
        {
            get { return _BackupsDirectory; }
        }
    }
}
