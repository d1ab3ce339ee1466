/*
 * Runs the connected filter wheel's session for the main view: opening and closing the device,
 * watching its position, and playing the user's filter sequence. Connect opens the device through
 * FW102CDataService and starts InitDevice on a pool task. After a successful initialization, a
 * PoolingService calls PoolingExecuteEvent over and over to read the position and push it into
 * FW102CModel. Three failures in a row make it call Disconnect(true). Disconnect waits for any
 * poll in progress to finish through the shared _requestAnswered flag, then closes the device on
 * the captured scheduler. PlayCommand plays a copy of the sequence on the thread pool until it is
 * cancelled or the iterations are used up.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Event;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Plugin.Model.Base;
using Thorlabs.FW102C.Plugin.Plugin;
using Thorlabs.FW102C.Shared.Common;
using Thorlabs.FW102C.Shared.PoolingService;

namespace Thorlabs.FW102C.Plugin.ViewModel
{
    public class MainContentViewModel : BindableBase
    {
        private FW102CDataService fw102CDataService;
        private PoolingService poolingService;
        private string serialNumber;

        /// <summary>
        /// Resolved once when the type is first initialized, so ServiceLocator must be configured
        /// before any instance is created.
        /// </summary>
        private static EventAggregator eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
        private bool _isDisconnected;
        /// <summary>
        /// Captured from the synchronization context current at type initialization. This needs a
        /// thread that has a context, and it is the scheduler Disconnect's closing step runs on.
        /// </summary>
        private static TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();

        private CancellationTokenSource _cancellationTokenSource;

        public DelegateCommand<object> PlayCommand { get; private set; }

        public FW102CPluginController Controller { set; get; }

        #region Variables Binding
        /// <summary>
        /// Iteration runs the sequence RunTimes times and Infinite repeats it until stopped, as
        /// tested in RunSequenceStep.
        /// </summary>
        private int _selectedRunModeIndex = (int)RunMode.Iteration;
        public int SelectedRunModeIndex
        {
            get
            {
                return _selectedRunModeIndex;
            }
            set
            {
                if (object.Equals(_selectedRunModeIndex, value))
                {
                    return;
                }
                // CountVisibility depends on the mode, so a change notification is raised for it
                // as well.
                SetProperty(ref _selectedRunModeIndex, value);
                OnPropertyChanged("CountVisibility");
            }
        }

        private uint _runTimes = 1;
        public uint RunTimes
        {
            get
            {
                return _runTimes;
            }
            set
            {
                // Values outside 1 to 99 are ignored silently. Because of this, RunSequenceStep
                // writes the backing field directly when it counts down to zero.
                if (object.Equals(_runTimes, value) || (value < 1 || value > 99))
                {
                    return;
                }
                SetProperty(ref _runTimes, value);
            }
        }

        private int _countOfExceptionInPolling;

        private string _statusString;
        /// <summary>
        /// Define the binding variable of status string display
        /// </summary>
        public string StatusString
        {
            get
            {
                return _statusString;
            }
            set
            {
                if (_statusString == value)
                {
                    return;
                }
                SetProperty(ref _statusString, value);
            }
        }
        private SoftwareStatus _status;
        /// <summary>
        /// Define the binding variable of status
        /// </summary>
        public SoftwareStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status == value)
                {
                    return;
                }
                SetProperty(ref _status, value);
            }
        }
        public Visibility CountVisibility
        {
            get
            {
                if (SelectedRunModeIndex == (int)RunMode.Iteration)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        #endregion
        /// <summary>
        /// Cleared at the start of each poll and set again when it ends; true before the first
        /// poll. Disconnect spins on this before disposing the polling service.
        /// </summary>
        private bool _requestAnswered = true;

        public MainContentViewModel()
        {
            // Uses the FW102CDataService instance the plugin registered in the container, so the
            // plugin and the view model share one device connection.
            fw102CDataService = ServiceLocator.Current.GetInstance<FW102CDataService>();
            eventAggregator.GetEvent<UpdateStatusEvent>().
                   Subscribe(OnStatusChange);
            PlayCommand = new DelegateCommand<object>(PlayCommandExecute, PlayCommandCanExecute);

            FW102CModel.Instance.RaisePlayCommandEventHandler += (s, e) =>
            {
                // Runs on the UI dispatcher before CanExecuteChanged is raised, because the model
                // event can come from a thread that is not the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    PlayCommand.RaiseCanExecuteChanged();
                });
            };
        }

        private void PlayCommandExecute(object param)
        {
            // A bool parameter is required. True starts a new run with a fresh token source, and
            // false cancels the current run once. Any other parameter is ignored.
            if (param is bool)
            {
                bool isPlay = (bool)param;
                if (isPlay)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    RunSequenceStep(_cancellationTokenSource.Token);
                }
                else
                {
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    _cancellationTokenSource.Cancel();
                }
            }
        }

        private bool PlayCommandCanExecute(object param)
        {
            // Play is enabled only while the model holds at least one sequence step.
            return FW102CModel.Instance.SequenceCollection.Count > 0;
        }

        private void RunSequenceStep(CancellationToken token)
        {
            ThreadPool.QueueUserWorkItem((t) =>
            {
                CancellationToken ct = (CancellationToken)t;
                // The run works on a copy, so edits to the model's collection during a run do not
                // affect the steps being played.
                var sequenceCollection = new List<FW102CSequenceModel>(FW102CModel.Instance.SequenceCollection);
                IEnumerator<FW102CSequenceModel> tempEnumerator = sequenceCollection.GetEnumerator();
                var tempRunTimes = RunTimes;
                // Precedence makes this (Iteration and RunTimes > 0) or Infinite, and in both
                // cases not cancelled. The mode is read again on each pass, so a change of mode
                // takes effect at the next pass.
                while ((RunTimes > 0 && SelectedRunModeIndex == (int)RunMode.Iteration || SelectedRunModeIndex == (int)RunMode.Infinite) && !ct.IsCancellationRequested)
                {
                    while (!ct.IsCancellationRequested && tempEnumerator.MoveNext())
                    {
                        var item = tempEnumerator.Current;
                        FW102CModel.Instance.UpdateSelected(tempEnumerator.Current);

                        try
                        {
                            // The call blocks until the wheel reaches the filter. If the move
                            // fails, the error is shown and the whole run is cancelled.
                            FW102CModel.Instance.MoveFilterSync(item.Filter, true);//Block next item
                        }
                        catch (Exception ex)
                        {
                            string moveFilterFailed = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.MoveFilter) +
                                $" \"{item.Position}\" " +
                                PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.Failed);
                            string logMessage = $"Move filter to position \"{item.Position}\" failed!";
                            Untils.WriteAndShowError(moveFilterFailed, logMessage, ex);
                            _cancellationTokenSource?.Cancel();
                        }

                        if (!ct.IsCancellationRequested)
                        {
                            int defaultDelayTimeValue = item.DelayTime;
                            // The step's DelayTime counts down in one-second sleeps. Cancellation
                            // is checked between sleeps, so a stop takes effect within about a
                            // second. The value is then put back, so the next pass waits the same
                            // time.
                            while (!ct.IsCancellationRequested && item.DelayTime > 0)
                            {
                                Thread.Sleep(1000);
                                item.DelayTime--;
                            }
                            item.DelayTime = defaultDelayTimeValue;
                        }
                    }
                    if (!ct.IsCancellationRequested)
                    {
                        // The enumerator is reset after each full pass, so the same snapshot plays
                        // again.
                        tempEnumerator.Reset();
                        if (SelectedRunModeIndex == (int)RunMode.Iteration)
                        {
                            // RunTimes 3 counts down 3→2→1 through the setter, then 1→0 through
                            // the field, because the setter rejects 0. The loop then ends after
                            // three passes.
                            if (RunTimes > 1)
                            {
                            RunTimes--;
                            }
                            else
                            {
                                _runTimes--;
                            }
                        }
                    }
                }
                FW102CModel.Instance.IsSequenceRunning = false;
                // Restores the count the user set, which the countdown had used up.
                RunTimes = tempRunTimes;
            }, token);
        }

        public void OnStatusChange(UpdateStatusEventArgs args)
        {
            Status = args.Status;
            StatusString = args.Message;
        }

        private void PoolingExecuteEvent(object sender, PoolingExecuteEventArgs e)
        {
            // Cleared so that a Disconnect running now waits until this poll finishes before
            // disposing the polling service.
            _requestAnswered = false;
            int currentPosition = -1;
            try
            {
                currentPosition = fw102CDataService.GetPosition();

                var currentFilter = FW102CModel.Instance.Filters.FirstOrDefault(f => f.Position == currentPosition);
                if (currentFilter != null)
                {
                    FW102CModel.Instance.MoveFilterSync(currentFilter, false);
                }
                else
                {
                    // An unknown position counts as a failed poll, just like a communication
                    // error.
                    throw new Exception($"Position {currentPosition} is not a valid position!");
                }
                // Any successful poll resets the count of failures in a row.
                _countOfExceptionInPolling = 0;
                _requestAnswered = true;
            }
            catch (Exception)
            {
                _countOfExceptionInPolling++;
                // Set before Disconnect is called, so the wait loop in Disconnect does not wait
                // for this same callback.
                _requestAnswered = true;
                // The third failure in a row (count 3 > 2) treats the device as dropped. The
                // _isDisconnected check keeps this from happening if the device is already
                // disconnected.
                if (_countOfExceptionInPolling > 2 && !_isDisconnected)
                {
                    Disconnect(true);
                    string logMessage = $"Device {serialNumber} dropped!";
                    eventAggregator.GetEvent<DeviceDisconectedEvent>().Publish(new DeviceDisconnectedEventArgs(serialNumber, true));
                    Untils.WriteAndShowError(PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.ConnectLost), logMessage);
                }
            }
        }

        /// <summary>
        /// Initialization runs on a pool task. IsDeviceInitializing is cleared after the await,
        /// whether or not initialization succeeded. Polling starts only after a successful
        /// Initlize, and only if no Disconnect ran meanwhile.
        /// </summary>
        private async void InitDevice(string id)
        {
            Task task = new Task(() =>
            {
                FW102CModel.Instance.IsDeviceInitializing = true;
                try
                {
                    FW102CModel.Instance.Initlize();
                }
                catch (Exception ex)
                {
                    // A failure caused by a Disconnect during initialization is not reported.
                    if (_isDisconnected)
                    {
                        return;
                    }
                    string initializeFailed = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.InitDevice)
                        + " \""
                        + id
                        + "\" "
                        + PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.Failed);
                    string logMessage = $"Initlize device \"{id}\" failed!";
                    Untils.WriteAndShowError(initializeFailed,
                        logMessage,
                        ex);
                    Disconnect(true);
                    // Published with false, which marks a failed initialization, unlike the drop
                    // reported by polling, which publishes true.
                    eventAggregator.GetEvent<DeviceDisconectedEvent>().Publish(new DeviceDisconnectedEventArgs(id, false));
                    return;
                }
                // A Disconnect during Initlize has already closed the device, so polling does not
                // start.
                if (_isDisconnected)
                {
                    return;
                }
                poolingService = new PoolingService();
                poolingService.PoolingExecuteEvent += PoolingExecuteEvent;
                poolingService.StartPooling();
            });

            task.Start();
            await task;

            // Runs after the task ends whether initialization succeeded, failed or was cut short
            // by a disconnect.
            FW102CModel.Instance.IsDeviceInitializing = false;
        }

        public int Connect(string id)
        {
            // A negative result is returned without changing any state, and the controller turns
            // it into an exception.
            int res = fw102CDataService.TryOpenDevice(id);

            if (res < 0)
            {
                return res;
            }

            // The flags are reset before InitDevice starts. Connect returns without waiting for
            // initialization to finish.
            _isDisconnected = false;
            _countOfExceptionInPolling = 0;
            serialNumber = id;
            InitDevice(id);
            return res;
        }

        public void Disconnect(bool isDropped = false)
        {
            // Calls after the first do nothing until Connect clears the flag, so polling failures
            // and user requests do not close the device twice.
            if (_isDisconnected)
            {
                return;
            }

            _isDisconnected = true;

            // On a pool thread, the handler is removed and polling is stopped, and the service is
            // disposed only after any poll in progress has set _requestAnswered.
            Task stopPolling = Task.Run(() =>
            {
                if (poolingService != null)
                {
                    poolingService.PoolingExecuteEvent -= PoolingExecuteEvent;
                    poolingService.StopPooling();
                    while (!_requestAnswered)
                    {
                        Thread.Sleep(10);
                    }
                    poolingService.Dispose();
                    poolingService = null;
                }
            });
            // Closing the device, clearing the status and reporting a drop run on the captured
            // scheduler once polling has stopped.
            stopPolling.ContinueWith((t) =>
            {
                //close the device - disconnecting communications
                fw102CDataService.TryCloseDevice();

                Status = SoftwareStatus.Normal;
                StatusString = string.Empty;

                if (isDropped)
                {
                    BroadcastDeviceDisconnectedMessage();
                }
            }, CancellationToken.None, TaskContinuationOptions.None, scheduler);
            // Blocks only until polling has stopped; the closing continuation may still be pending
            // when Disconnect returns.
            stopPolling.Wait();
        }

        private void BroadcastDeviceDisconnectedMessage()
        {
            // The drop is reported to the host only in host mode, and only if a controller has
            // been set.
            if (!FW102CPlugin.IsStandAlone)
            {
                Controller?.DeviceDropped(serialNumber);
            }
        }

        public bool IsConnected()
        {
            // False when no data service was resolved; otherwise the result is the service's own
            // connection state.
            return fw102CDataService != null && fw102CDataService.IsConnected;
        }
    }
}
