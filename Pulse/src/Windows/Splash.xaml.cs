/*
 * Startup window that centres itself on the primary screen, searches for local domes, and then
 * either opens the main window, leads through an update, or offers Retry, Close and Demo. A 50 ms
 * System.Timers.Timer advances a progress bar independently of the search. Its Elapsed event runs
 * on a pool thread, so every UI change goes through Dispatcher.BeginInvoke. _LocalSearcher is the
 * shared state: each search replaces it, and the update, continue and completion handlers all read
 * it. StartProgram shows MainWindow and then closes the splash.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Timers;

using Pulsar;
using PrivoNex.App;
using PrivoNex.Util;
using PrivoNex.Update;

namespace Pulse.Windows
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        /// <summary>
        /// Tick counter for prgSplash; it runs from 0 to 100 and is reset at the start of every
        /// search.
        /// </summary>
        private int _Progress;
        private LocalDomeSearch _LocalSearcher;
        /// <summary>
        /// Drives only the splash progress bar and is unrelated to how far the search has got.
        /// </summary>
        private Timer Timer = new Timer();

        public Splash()
        {
            InitializeComponent();

            // The helper returns the left and top coordinates that centre a window of this width
            // and height on the primary screen.
            Tuple<Double, Double> CenterPosition = UIHelper.PrimaryScreenCenterWindow(this.Width, this.Height);
            this.Left = CenterPosition.Item1;
            this.Top = CenterPosition.Item2;

            // 100 ticks at 50 ms each fill the bar (Maximum 100) in about 5 seconds.
            Timer.Interval = 50;
            Timer.Elapsed += Timer_Tick;
            _Progress = 0;
            this.prgSplash.Maximum = 100;

            // The search runs inside the constructor, so its outcome is decided before the window
            // is first shown.
            this.StartSearch();
        }


        #region Dome Search


        /// <summary>
        /// Start to search for stuff
        /// </summary>
        private void StartSearch()
        {
            // The reset goes through the dispatcher because StartSearch is also called from the
            // update Complete handler, which may not be on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => { this.prgSplash.Value = 0; }));

            _Progress = 0;
            this.Timer.Start();
            this.SearchingUI();

            // The FTDI driver check is only logged and does not affect which branch is taken
            // below.
            bool ftdiDriver = PrivoNex.Util.Util.IsFTDIDriverInstalled();
            ESApplication.Log("FTDI Drivers: {0}", ftdiDriver);

            // On a retry, or on a new search after an update, the previous searcher is disposed
            // before it is replaced.
            if (_LocalSearcher != null)
                _LocalSearcher.Dispose();

            _LocalSearcher = new LocalDomeSearch();
            // The checks below read UpdatesRequired, GetUnableToUpdate and GetDomes immediately
            // after this call returns.
            _LocalSearcher.Search();

            // Precedence: a required update wins over devices that cannot be updated; only with
            // neither are the found domes handed over directly, and with no dome at all the
            // Retry, Close and Demo choices are shown.
            if (_LocalSearcher.UpdatesRequired)
            {
                // UpdateUI shows the outer update grid; StartUpdateUI only switches the stages
                // inside it, so both calls are needed.
                this.UpdateUI();
                this.StartUpdateUI();
            }
            else if (_LocalSearcher.GetUnableToUpdate().Count > 0)
            {
                this.UnableToUpdateUI();
            }
            else if (_LocalSearcher.GetDomes().Count == 0)
            {
                this.NoDomesUI();
            }
            else
            {
                // Registers the domes before MainWindow is created; DomeTerminal later reads the
                // first of these through DomeManager.Get(0).
                DomeManager.AddDomes(_LocalSearcher.GetDomes());
                this.StartProgram();
            }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Start to do an updates
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The progress and completion handlers are attached after the update has been started.
            _LocalSearcher.StartUpdate(App.Instance.Manager.PathsManager);
            _LocalSearcher.ProgressChanged += _LocalSearcher_UpdateProgressChanged;
            _LocalSearcher.Complete += _LocalSearcher_UpdateComplete;

            this.UpdatingUI();
        }

        private void _LocalSearcher_UpdateComplete(object sender, EventArgs e)
        {
            // Any errors switch the update grid to the failed stage and list one bullet label per
            // error.
            if (_LocalSearcher.Errors.Count > 0)
            {
                this.FailedUI();

                foreach (UpdateError error in _LocalSearcher.Errors)
                {
                    // Each loop iteration captures its own error, so every queued lambda formats
                    // the entry it was created for.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Label label = new Label();
                        // With Code 26 the label reads "<port> - 0x1A: <message>"; Extra appears
                        // only in the log, not in the label.
                        label.Content = String.Format("{0} - 0x{1:X}: {2}", error.Port, error.Code, error.Message);
                        LogManager.WriteLine("Failed Extra: \"{0}\" ", error.Extra);
                        label.Style = (Style)this.Resources["BulletLabel"];
                        stkErrors.Children.Add(label);
                    }));
                }
            }
            else
            {
                // A successful update with no domes found waits 5000 ms on the thread that raised
                // Complete, then reruns the whole search from the start.
                if (_LocalSearcher.GetDomes().Count == 0)
                {
                    System.Threading.Thread.Sleep(5000);
                    this.StartSearch();
                    return;
                }
                DomeManager.AddDomes(_LocalSearcher.GetDomes());
                this.StartProgram();
            }
        }

        private void _LocalSearcher_UpdateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // RangeBase.Value rejects NaN and infinities, so those reports are dropped and the bar
            // keeps its last value.
            this.Dispatcher.BeginInvoke(new Action(() => { if (!double.IsNaN(e.Progress) && !double.IsInfinity(e.Progress)) prgUpdate.Value = e.Progress; }));
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            // Goes straight to MainWindow without calling DomeManager.AddDomes here.
            this.StartProgram();
        }

        private void lblClose_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // OK confirms starting without updating; Cancel leaves the splash on the update stage.
            if (System.Windows.MessageBox.Show(Application.Current.Resources["W_SPH_NotUpdatedSureMessage"].ToString(), Application.Current.Resources["W_SPH_NotUpdatedSureTitle"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                this.StartProgram();
            }
        }
        #endregion
        #region Change UI

        /// <summary>
        /// The five outer grids (searching, none found, update, server select, unable to update)
        /// are switched by helpers like this one, each showing exactly one grid and hiding the
        /// other four.
        /// </summary>
        private void UnableToUpdateUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                grdUnableToUpdate.Visibility = Visibility.Visible;

                grdSearching.Visibility = Visibility.Hidden;
                grdNoneFound.Visibility = Visibility.Hidden;
                grdUpdate.Visibility = Visibility.Hidden;
                grdServerSelect.Visibility = Visibility.Hidden;
            }));
        }

        private void SearchingUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.grdSearching.Visibility = Visibility.Visible;

                this.grdNoneFound.Visibility = Visibility.Hidden;
                this.grdUpdate.Visibility = Visibility.Hidden;
                this.grdServerSelect.Visibility = Visibility.Hidden;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        private void NoDomesUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.grdSearching.Visibility = Visibility.Hidden;

                this.grdNoneFound.Visibility = Visibility.Visible;
                this.grdUpdate.Visibility = Visibility.Hidden;
                this.grdServerSelect.Visibility = Visibility.Hidden;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        private void UpdateUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.grdSearching.Visibility = Visibility.Hidden;
                this.grdNoneFound.Visibility = Visibility.Hidden;

                this.grdUpdate.Visibility = Visibility.Visible;
                this.grdServerSelect.Visibility = Visibility.Hidden;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        private void ServerSelectUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.grdSearching.Visibility = Visibility.Hidden;
                this.grdNoneFound.Visibility = Visibility.Hidden;
                this.grdUpdate.Visibility = Visibility.Hidden;

                this.grdServerSelect.Visibility = Visibility.Visible;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// The update-stage helpers swap the panels inside the update area and set the title from
        /// application resources. Only this start stage shows lblClose, the option to continue
        /// without updating.
        /// </summary>
        private void StartUpdateUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lblTitle.Content = Application.Current.Resources["W_SPH_NeedUpdating"].ToString();
                this.lblClose.Visibility = Visibility.Visible;

                this.grdStartUpdate.Visibility = Visibility.Visible;
                this.stkUpdating.Visibility = Visibility.Hidden;
                this.stkPowerCycle.Visibility = Visibility.Hidden;
                this.grdComplete.Visibility = Visibility.Hidden;
                this.grdFailed.Visibility = Visibility.Hidden;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// Hides lblClose so that MainWindow cannot be started while an update is in progress.
        /// </summary>
        private void UpdatingUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lblTitle.Content = Application.Current.Resources["W_SPH_Updating"].ToString();
                this.lblClose.Visibility = Visibility.Hidden;

                this.grdStartUpdate.Visibility = Visibility.Hidden;
                this.stkUpdating.Visibility = Visibility.Visible;
                this.stkPowerCycle.Visibility = Visibility.Hidden;
                this.grdComplete.Visibility = Visibility.Hidden;
                this.grdFailed.Visibility = Visibility.Hidden;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        private void PowerCycleUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lblTitle.Content = Application.Current.Resources["W_SPH_PwrCycle"].ToString();
                this.lblClose.Visibility = Visibility.Hidden;

                this.grdStartUpdate.Visibility = Visibility.Hidden;
                this.stkUpdating.Visibility = Visibility.Hidden;
                this.stkPowerCycle.Visibility = Visibility.Visible;
                this.grdComplete.Visibility = Visibility.Hidden;
                this.grdFailed.Visibility = Visibility.Hidden;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        private void CompleteUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lblTitle.Content = Application.Current.Resources["W_SPH_Complete"].ToString();
                this.lblClose.Visibility = Visibility.Hidden;

                this.grdStartUpdate.Visibility = Visibility.Hidden;
                this.stkUpdating.Visibility = Visibility.Hidden;
                this.stkPowerCycle.Visibility = Visibility.Hidden;
                this.grdComplete.Visibility = Visibility.Visible;
                this.grdFailed.Visibility = Visibility.Hidden;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// FailedUI only swaps stages; stkErrors is filled separately by the Complete handler.
        /// </summary>
        private void FailedUI()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lblTitle.Content = Application.Current.Resources["W_SPH_Failed"].ToString();
                this.lblClose.Visibility = Visibility.Hidden;

                this.grdStartUpdate.Visibility = Visibility.Hidden;
                this.stkUpdating.Visibility = Visibility.Hidden;
                this.stkPowerCycle.Visibility = Visibility.Hidden;
                this.grdComplete.Visibility = Visibility.Hidden;
                this.grdFailed.Visibility = Visibility.Visible;
                this.grdUnableToUpdate.Visibility = Visibility.Hidden;
            }));
        }

        #endregion



        #region General Functions


        /// <summary>
        /// Runs on a pool thread, so the bar value is set through the dispatcher; the timer stops
        /// once the count reaches 100.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            _Progress = _Progress + 1;
            this.Dispatcher.BeginInvoke(new Action(() => { this.prgSplash.Value = _Progress; }));

            if (_Progress >= 100)
            {
                this.Timer.Stop();
            }
        }

        private void StartProgram()
        {
            // Invoke waits until MainWindow has been created and shown, so the Close queued below
            // runs only after another window is open.
            this.Dispatcher.Invoke(new Action(() =>
            {
                MainWindow main = new MainWindow();
                main.Show();
            }));

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Close();
            }));
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Repeats the full StartSearch, including disposing the current searcher and resetting the
        /// progress bar.
        /// </summary>
        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            this.StartSearch();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Ends the process immediately with exit code 0 rather than closing the windows one by
            // one.
            Environment.Exit(0);
        }
        private void btnDemo_Click(object sender, RoutedEventArgs e)
        {
            // Registers a single DemoDome in place of search results, so MainWindow opens with no
            // dome hardware found.
            DomeManager.AddDomes(new List<IDome>() { new DemoDome()});
            StartProgram();
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // Hands over the domes from the last search, just as the final branch of StartSearch
            // does.
            DomeManager.AddDomes(_LocalSearcher.GetDomes());
            StartProgram();
        }

        #endregion
    }
}
