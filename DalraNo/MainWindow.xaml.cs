/*
 * Hosts the configuration window. Selecting an item in the sidebar loads a settings page into a
 * navigation frame. Meanwhile a background loop polls a Windows service every few seconds and
 * shows its state in a label and a pair of start/stop buttons. Start and Stop act on the same
 * ServiceController that the loop refreshes, so their effect shows only on the next poll. Save and
 * Discard hand off to ConfigurationManager and then reload the current page so it reads the
 * settings again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalraNo.Infrastructure;
using DalraNo.ViewModels;

namespace DalraNo
{
    public partial class MainWindow
    {
        /// <summary>
        /// The service is looked up by this name alone; if no such service is installed, every poll
        /// reports Unknown.
        /// </summary>
        private const string ServiceName = "AlohaSpyRelay";
        /// <summary>
        /// Polling period. A click on Start or Stop changes the label and buttons only when a later
        /// poll sees the new state, so the display can lag by up to five seconds plus the time the
        /// service takes to change.
        /// </summary>
        private const int StatusCheckingIntervalMilliseconds = 5000;

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private readonly ServiceController _serviceController;
        private BackgroundWorker _serviceStatusWorker;
        /// <summary>
        /// Also serves as the window's DataContext, and is handed the same frame that the sidebar
        /// navigates.
        /// </summary>
        private readonly MainViewModel _mainViewModel;

        public MainWindow()
        {
            _serviceController = new ServiceController(ServiceName);
            InitializeComponent();
            // InitializeComponent must run first, because it assigns the named element
            // navigationframe; before that call the field is null.
            _mainViewModel = new MainViewModel {NavigationFrame = navigationframe};
            DataContext = _mainViewModel;
            // Progress reports are handled on the UI thread, which is busy running this
            // constructor, so the first status appears only after the constructor returns.
            InitializeServiceStatusWorker();
            ConfigurationManager.LoadOnStartup();
        }

        private void InitializeServiceStatusWorker()
        {
            // WorkerReportsProgress must be true or ReportProgress throws; progress reports are
            // the loop's only way to hand status to the UI, since ProgressChanged is raised on the
            // thread that started the worker.
            _serviceStatusWorker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            _serviceStatusWorker.DoWork += ServiceStatusWorker_DoWork;
            _serviceStatusWorker.ProgressChanged += ServiceStatusWorker_ProgressChanged;
            _serviceStatusWorker.RunWorkerAsync();
        }

        private void ServiceStatusWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread and never returns; it touches no UI element. Refresh is needed
            // because ServiceController caches Status, and without it every poll would report the
            // first value read.
            while (true)
            {
                try
                {
                    _serviceController.Refresh();
                    _serviceStatusWorker.ReportProgress(0, _serviceController.Status);
                }
                catch (InvalidOperationException)
                {
                    // A service that is not installed, or a failed query, shows as Unknown and
                    // polling goes on.
                    _serviceStatusWorker.ReportProgress(0, null);
                }
                Thread.Sleep(StatusCheckingIntervalMilliseconds);
            }
        }

        /// <summary>
        /// Only Stopped and Running set the buttons. Pending or paused states, and the null sent
        /// after a failed query, fall to the default case. It changes the text but keeps the colour
        /// and the enabled state from the last report; after Running and then a failed query, for
        /// example, the label reads Unknown in green with Stop still enabled.
        /// </summary>
        private void ServiceStatusWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.UserState)
            {
                case ServiceControllerStatus.Stopped:
                    servicestatuslabel.Content = "Stopped";
                    servicestatuslabel.Foreground = Brushes.IndianRed;
                    servicestartbutton.IsEnabled = true;
                    servicestopbutton.IsEnabled = false;
                    break;
                case ServiceControllerStatus.Running:
                    servicestatuslabel.Content = "Running";
                    servicestatuslabel.Foreground = Brushes.ForestGreen;
                    servicestartbutton.IsEnabled = false;
                    servicestopbutton.IsEnabled = true;
                    break;
                default:
                    servicestatuslabel.Content = "Unknown";
                    break;
            }
        }

        /// <summary>
        /// Every sidebar item is expected to be a NavigationButton with a link; any other item, or
        /// a cleared selection, leaves the current page as it is.
        /// </summary>
        private void Sidebar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sidebar.SelectedItem is NavigationButton navigationButton)
                navigationframe.Navigate(navigationButton.NavigationLink);
        }

        private void ServiceStartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Start sends the request and returns without waiting for the service to run.
                _serviceController.Start();
            }
            catch (Exception ex)
            {
                // The inner exception's message goes on a second line, which stays empty when
                // there is none.
                MessageBox.Show($"{ex.Message}\n{ex.InnerException?.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ServiceStopButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Like Start, Stop returns before the service has stopped.
                _serviceController.Stop();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}\n{ex.InnerException?.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationManager.SaveConfiguration();
            // Reloading the page makes its bindings read the settings again through the page view
            // model getters.
            navigationframe.NavigationService.Refresh();
        }

        private void DiscardChangesButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationManager.DiscardChanges();
            // Same reload, so the page shows whatever values ConfigurationManager leaves after
            // discarding.
            navigationframe.NavigationService.Refresh();
        }
    }
}
