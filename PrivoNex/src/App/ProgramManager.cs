/*
 * Sets up the per-user folders and the log, forwards log lines to LogManager, and on an exception
 * writes a full report into the log before copying that log to the exceptions folder.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrivoNex.App
{
    public class ProgramManager
    {
        private String _Company;        //use the company name to find
        private String _Product;        //the paths for the settings folders and such

        private PathsManager _PathsManager;

        public ProgramManager(string company, string product)
        {
            _Company = company;
            _Product = product;

            _PathsManager = new PathsManager(_Company, _Product);

            LogManager.InitLogManager(_PathsManager.LogsDirectory, 7);
            LogManager.DeleteOldLogs();
        }

        public PathsManager PathsManager
        {
            get { return _PathsManager; }
        }

        public void Log(string line)
        {
            LogManager.WriteLine(line);
        }

        public void Log(string format, params object[] args)
        {
            LogManager.WriteLine(format, args);
        }

        public void Exception(Exception e)
        {
            try
            {
                ManualResetEvent block = new ManualResetEvent(false);
                // The report is written on a pool thread while the caller waits up to 20 seconds,
                // so a hang while formatting cannot block for longer than that.
                Task.Factory.StartNew(() =>
                {
                    Log(e.Print());
                    block.Set();
                });
                block.WaitOne(new TimeSpan(0, 0, 20));
            }
            finally
            {
                // These pauses around the flush give pending trace output time to reach the file
                // before MakeCurrentException closes and copies it.
                Thread.Sleep(1000);
                System.Diagnostics.Trace.Flush();
                Thread.Sleep(2000);

                LogManager.MakeCurrentException(_PathsManager.ExceptionsDirectory, e);
            }
        }
    }
}
