/*
 * Flashes a hex file onto a device over an update port and reports progress, completion or failure
 * through events. StartUpdate is the entry point: it calls Update, which checks the file, opens
 * the port, optionally backs up settings, enters programming mode, erases, then sends each hex
 * line and waits for a "0" reply. Each failing step records an UpdateError in _Error before
 * returning false, and StartUpdate passes that error to the Failed event. Progress and error
 * fields are reset at the start of each Update, so one instance can be reused for successive runs.
 */
using PrivoNex.Update;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace Pulsar
{
    public class UpdateBlueNrg : IUpdateHardware
    {
        private double _Progress;
        private UpdateError _Error;

        /// <summary>
        /// Count of hex lines accepted so far; divided by the line total to give Progress.
        /// </summary>
        private int _lineProgress;

        /// <summary>
        /// Progress value last sent through ProgressChanged, used by SetProgress to limit how often
        /// the event fires.
        /// </summary>
        private double _lastReportedProgress;
        public UpdateError Error => _Error;
        public double Progress => _Progress;
        public bool ForceFail { get; set; }

        public bool Checks
        {
            get { return _Checks; }
            set { _Checks = value; }
        }

        private bool _Checks = true;


        public event EventHandler<FailedEventArgs> Failed;
        public event EventHandler<UpdateCompleteEventArgs> Complete;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Returns true only when the whole update succeeded; with ForceFail set it fails with
        /// ErrorCode.ForceFail without touching the port or file. Both events name the device as
        /// UpdateDeviceType.Link.
        /// </summary>
        public bool StartUpdate(IUpdatePort port, IUpdateFile file, ProgramSettings settings, Backup backup = null)
        {
            if (ForceFail)
            {
                _Error = new UpdateError(ErrorCode.ForceFail);
                Failed?.Invoke(this, new FailedEventArgs(port.PortName, UpdateDeviceType.Link, _Error));
                return false;
            }
            else if (Update(port, file, settings, backup))
            {
                Complete?.Invoke(this, new UpdateCompleteEventArgs(port.PortName, UpdateDeviceType.Link));
                return true;
            }
            else
            {
                Failed?.Invoke(this, new FailedEventArgs(port.PortName, UpdateDeviceType.Link, _Error));
                return false;
            }
        }
        private bool Update(IUpdatePort port, IUpdateFile file, ProgramSettings settings, Backup backup = null)
        {
            _Progress = 0;
            _lineProgress = 0;
            _lastReportedProgress = 0;
            _Error = null;

            // The file type and load state are checked before the port is opened, and each failure
            // returns false with its own error code.
            if (!(file is HexFile))
            {
                _Error = new UpdateError(ErrorCode.InvalidFile);
                port.Close();
                return false;
            }

            if (!file.Loaded)
            {
                _Error = new UpdateError(ErrorCode.UnableToLoadFile, file.Error);
                port.Close();
                return false;
            }

            List<string> Code = (file as HexFile).GetCode();

            try
            {
                port.TryOpen();
                if (backup != null)
                {
                    // Settings are backed up after the port opens but before programming mode, so
                    // the backup is taken even if the device later refuses to enter programming
                    // mode.
                    backup.BackupSettings();
                }

                if (EnterProgrammingMode(port, settings))
                {
                    try
                    {
                        if (Erase(port))
                        {
                            // Waits a second after a good erase, then raises the read timeout from
                            // the 100 ms used while erasing to 1000 ms for the per-line replies.
                            Thread.Sleep(1000);

                            port.ReadTimeout = 1000;
                            foreach (string line in Code)
                            {
                                if (!SendCodeLine(port, line))
                                {
                                    // A failed line gets one more full attempt after the buffers
                                    // are discarded; since SendCodeLine itself writes a line up to
                                    // twice, a line can be written up to four times before the
                                    // update stops.
                                    port.DiscardBuffers();
                                    if (!SendCodeLine(port, line))
                                    {
                                        port.Close();
                                        return false;
                                    }

                                }
                                _lineProgress++;
                                SetProgress((double)_lineProgress / Code.Count());

                            }

                            Thread.Sleep(1000);
                            // On success the port is switched back to StandardBaud and left open
                            // rather than closed.
                            port.ChangeBaudRate(settings.StandardBaud);
                            return true;
                        }
                        else
                        {
                            port.Close();
                            return false;
                        }
                    }
                    catch (TimeoutException e)
                    {
                        // Erase catches its own exceptions, so a timeout reaching here comes from
                        // reading a line reply in SendCodeLine.
                        _Error = new UpdateError(ErrorCode.ConnectionTimeoutWhilstEnteringProgrammingMode);
                        port.Close();
                        return false;
                    }
                }
                else
                {
                    port.Close();
                    return false;
                }


            }
            catch (TimeoutException e)
            {
                // Reached for timeouts outside the inner block, such as from opening the port or
                // backing up settings, because EnterProgrammingMode also catches its own
                // exceptions.
                port.Close();
                _Error = new UpdateError(ErrorCode.UnableToEnterProgrammingMode);
                return false;
            }
            catch (Exception e)
            {
                port.Close();
                _Error = new UpdateError(ErrorCode.Other, e.ToString());
                return false;
            }
        }

        private bool EnterProgrammingMode(IUpdatePort port, ProgramSettings settings)
        {
            try
            {
                // With Loader set the device is taken to be accepting code already, so no commands
                // are sent.
                if (settings.Loader)
                {
                    return true;
                }
                bool ProgrammerModeActive = false;

                port.WriteLine(settings.ProgCommand);

                if (settings.BaudChangeNeeded)
                {
                    port.ChangeBaudRate(settings.LoaderBaud);
                }


                // Polls up to five times, one second apart, sending ConfirmCommand and checking
                // the reply; read and write failures are swallowed so a slow device simply uses
                // another attempt.
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        port.DiscardBuffers();
                    }
                    catch { }

                    try
                    {
                        port.WriteLine(settings.ConfirmCommand);

                        if (settings.ConfirmResponceValid(port.NotEmptyReadLine()))
                        {
                            ProgrammerModeActive = true;
                            break;
                        }
                    }
                    catch { }
                }

                if (ProgrammerModeActive)
                {
                    // A second valid confirmation is required after the first; a bad second reply
                    // is reported with a different error code from never getting a valid reply.
                    port.WriteLine(settings.ConfirmCommand);
                    if (settings.ConfirmResponceValid(port.NotEmptyReadLine()))
                    {
                        return true;
                    }
                    else
                    {
                        _Error = new UpdateError(ErrorCode.ErrorWhilstEnteringProgrammingMode);
                        return false;
                    }
                }
                else
                {
                    _Error = new UpdateError(ErrorCode.TimeoutWhilstEnteringProgrammingMode);
                    return false;
                }




            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.Other, e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Returns false instead of throwing when the read fails, leaving responce unchanged, so
        /// Erase can poll in a loop.
        /// </summary>
        private bool GetResponce(IUpdatePort port, ref string responce)
        {
            try
            {
                responce = port.NotEmptyReadLine();
                return true;

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Only the reply "0" counts as success; any other reply becomes an error naming the hex
        /// line and reply, which is also stored in _Error.
        /// </summary>
        private UpdateError GetError(string line, string responce)
        {
            if (responce.Equals("0"))
            {
                return null;
            }
            else
            {
                return _Error = new UpdateError(ErrorCode.ResponceNotValid, $"Line:{line}\tResponce:{responce}");

            }
        }
        private bool Erase(IUpdatePort port)
        {
            try
            {
                string responce = "";
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // With a 100 ms read timeout the loop below retries reads for up to two minutes
                // while the erase runs; if no reply ever arrives, responce stays empty and
                // GetError reports it as invalid.
                port.ReadTimeout = 100;
                port.WriteLine(">U");
                do
                {
                    if (GetResponce(port, ref responce))
                    {
                        break;
                    }
                }
                while (stopWatch.Elapsed.TotalMinutes < 2);

                stopWatch.Stop();
                UpdateError error = GetError(">U", responce);
                if (error == null)
                {
                    return true;
                }
                else
                {
                    _Error = error;
                    return false;
                }

            }
            catch (Exception e)
            {
                _Error = new UpdateError(ErrorCode.Other, e.ToString());
                return false;
            }
        }
        private bool SendCodeLine(IUpdatePort port, string line)
        {
            // Every ':' in the line is replaced with ';' before sending.
            port.WriteLine(line.Replace(':', ';'));
            // The end record gets no reply from the device, so it is not waited on.
            if (line.Equals(":00000001FF"))
            {
                return true;
            }

            if (port.NotEmptyReadLine().Equals("0"))
            {
                return true;
            }
 
            // If the first reply is not "0", waits a second and resends the same line once; only
            // the second reply decides the result and the stored error.
            Thread.Sleep(1000);
            port.WriteLine(line.Replace(':', ';'));

            string reply = port.NotEmptyReadLine();
            UpdateError error = GetError(line, reply);
            if (error == null)
            {
                return true;
            }
            else
            {
                _Error = error;
                return false;
            }
        }

        private void SetProgress(double newProgress)
        {
            _Progress = newProgress;

            if (_lastReportedProgress + 0.01 <= _Progress || _Progress >= 1)
            {
                _lastReportedProgress = _Progress;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(_Progress));
            }
        }
    }
}
