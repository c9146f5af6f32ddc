using PrivoNex;
using PrivoNex.App;
using PrivoNex.Update;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Pulsar
{
    /// <summary>
    /// Finds the domes on this machine and brings Dome L5 controllers up to the firmware shipped
    /// with the program. FTDI domes are never updated here.
    /// </summary>
    public class LocalDomeSearch : IDisposable
    {
        private static readonly ResourceHexFile L5Image = new ResourceHexFile("RotationL5LoadLoad_1_00", 1.00f);
        private const int LOADER_WAIT_SECONDS = 30;

        private List<Dome> _Domes = new List<Dome>();
        private List<Dome> _DomesToUpdate = new List<Dome>();
        private List<PrivonexConnection> _LoaderPorts = new List<PrivonexConnection>();
        private List<string> _UnableToUpdate = new List<string>();
        private List<IConnection> _Connections = new List<IConnection>();
        private HexFile _Image;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<EventArgs> Complete;

        /// <summary>
        /// Every failure of the update, each with its port
        /// </summary>
        public List<UpdateError> Errors { get; } = new List<UpdateError>();

        /// <summary>
        /// True when there is something to update and the image to do it with
        /// </summary>
        public bool UpdatesRequired
        {
            get { return _DomesToUpdate.Count + _LoaderPorts.Count > 0; }
        }

        public void Search()
        {
            foreach (Dome dome in Dome.GetAllDomes())
            {
                _Connections.Add(dome.GetConnection());
                _Domes.Add(dome);
            }

            // A placeholder image holds no data and does not load, so nothing is updated with it.
            _Image = L5Image.LoadHex(Properties.Resources.ResourceManager);

            foreach (PrivonexConnection port in UpdateDomeL5.GetDomeL5Ports())
            {
                _Connections.Add(port);
                Dome dome = new Dome(port);
                if (dome.Version >= L5Image.Version)
                {
                    _Domes.Add(dome);
                }
                else if (_Image != null)
                {
                    _DomesToUpdate.Add(dome);
                }
                else
                {
                    _UnableToUpdate.Add(port.PortName);
                    _Domes.Add(dome);
                }
            }

            foreach (PrivonexConnection port in UpdateDomeL5.GetDomeL5LoaderPorts())
            {
                _Connections.Add(port);
                if (_Image != null)
                    _LoaderPorts.Add(port);
                else
                    _UnableToUpdate.Add(port.PortName);
            }
        }

        /// <summary>
        /// Port names of the devices that need an update this program cannot give them
        /// </summary>
        public List<string> GetUnableToUpdate()
        {
            return _UnableToUpdate;
        }

        /// <summary>
        /// The found domes that are not waiting for an update
        /// </summary>
        public List<IDome> GetDomes()
        {
            return _Domes.Cast<IDome>().ToList();
        }

        /// <summary>
        /// Returns at once; the update runs on a worker thread and ends with Complete.
        /// </summary>
        public void StartUpdate(PathsManager paths)
        {
            Task.Factory.StartNew(() => Update(paths.BackupsDirectory), TaskCreationOptions.LongRunning);
        }

        private void Update(string backupsDirectory)
        {
            try
            {
                List<PrivonexConnection> programming = BackupDomes(backupsDirectory);
                UpdateDomeL5.PutIntoProgrammingMode(programming);

                List<PrivonexConnection> loaders = _LoaderPorts;
                if (programming.Count > 0)
                {
                    // The domes come back under the loader's USB ID, so every port is let go and
                    // the loader ports are found again.
                    programming.Concat(_LoaderPorts).ToList().ForEach(p => p.Close());
                    loaders = WaitForLoaders(programming.Count + _LoaderPorts.Count);
                    _Connections.AddRange(loaders);
                    if (loaders.Count < programming.Count + _LoaderPorts.Count)
                        AddError(new UpdateError(ErrorCode.TimeoutWhilstEnteringProgrammingMode), string.Join(", ", programming.Select(p => p.PortName)));
                }

                ProgramSettings settings = ProgramSettings.Standard();
                settings.Loader = true;
                for (int i = 0; i < loaders.Count; i++)
                {
                    int done = i;
                    IUpdateHardware update = new UpdateBlueNrg();
                    update.ProgressChanged += (s, e) => ReportProgress((done + e.Progress) / loaders.Count);
                    update.Failed += (s, e) => AddError(e.Error, e.Port);
                    update.StartUpdate(loaders[i], _Image, settings);
                    loaders[i].Close();
                }
                ReportProgress(1);
            }
            catch (Exception e)
            {
                AddError(new UpdateError(ErrorCode.Other, e.ToString()), null);
            }
            finally
            {
                Complete?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Saves the settings of each dome to update; a dome whose settings cannot be read is not
        /// updated. Returns the connections of the domes backed up.
        /// </summary>
        private List<PrivonexConnection> BackupDomes(string backupsDirectory)
        {
            List<PrivonexConnection> backedUp = new List<PrivonexConnection>();
            if (_DomesToUpdate.Count > 0)
                Directory.CreateDirectory(backupsDirectory);

            foreach (Dome dome in _DomesToUpdate)
            {
                PrivonexConnection port = (PrivonexConnection)dome.GetConnection();
                try
                {
                    // The poll would share the line with the backup's requests, so it stops first.
                    dome.Dispose();
                    DomeBackup backup = new DomeBackup(port);
                    backup.BackupSettings();
                    string file = Path.Combine(backupsDirectory, string.Format("Dome_{0}_{1:yyyy-MM-dd_HH-mm-ss}.xml", dome.Serial, DateTime.Now));
                    using (StreamWriter writer = new StreamWriter(file))
                    {
                        new XmlSerializer(typeof(DomeBackup)).Serialize(writer, backup);
                    }
                    backedUp.Add(port);
                }
                catch (Exception e)
                {
                    AddError(new UpdateError(ErrorCode.Other, e.ToString()), port.PortName);
                }
            }
            return backedUp;
        }

        private List<PrivonexConnection> WaitForLoaders(int expected)
        {
            List<PrivonexConnection> loaders = new List<PrivonexConnection>();
            for (int second = 0; second < LOADER_WAIT_SECONDS; second++)
            {
                Thread.Sleep(1000);
                loaders.ForEach(p => p.Close());
                try
                {
                    loaders = UpdateDomeL5.GetDomeL5LoaderPorts();
                }
                catch (Exception e)
                {
                    // A port can vanish while the devices restart: try again.
                    LogManager.WriteLine(e.ToString());
                    loaders = new List<PrivonexConnection>();
                }
                if (loaders.Count >= expected)
                    break;
            }
            return loaders;
        }

        private void ReportProgress(double progress)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress));
        }

        private void AddError(UpdateError error, string port)
        {
            error.Port = port;
            Errors.Add(error);
        }

        /// <summary>
        /// Closes the connections this search opened.
        /// </summary>
        public void Dispose()
        {
            foreach (Dome dome in _Domes.Concat(_DomesToUpdate))
                dome.Dispose();
            foreach (IConnection connection in _Connections)
                connection.Dispose();
        }
    }
}
