/*
 * Holds the filter wheel's shared UI state as one process-wide instance: the wheel positions, the
 * current position, a user-built sequence of steps and three device options, all read and written
 * through FW102CDataService. Initlize must run first. It resets the flags, clears the collections
 * on the UI dispatcher, builds one filter entry per position the device reports and loads the
 * option values. The wheel moves either through the CurrentFilter setter, which runs on a
 * background task, or through MoveFilterSync, which blocks. Both paths toggle IsMoving, which
 * feeds the Enable* properties. Profiles go out through SaveProfile and come back through
 * LoadProfile, which ends in ImportSequences.
 */
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.ServiceLocation;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Thorlabs.FW102C.Plugin.Common;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model.Base;
using Thorlabs.FW102C.Shared.Helper;

namespace Thorlabs.FW102C.Plugin.Model
{
    /// <summary>
    /// The constructor is private, so the only instance is the one Instance creates.
    /// </summary>
    public sealed class FW102CModel : BindableBase
    {
        private static FW102CModel _instance = null;
        /// <summary>
        /// Lock object that guards creation of _instance.
        /// </summary>
        private static readonly object SynObject = new object();
        // Prevent creation outside of the class
        private FW102CModel() 
        {
            // Initlize clears these collections rather than replacing them, so the same instances
            // stay in use after a re-initialization.
            Filters = new ObservableCollection<FW102CFilterConfigMode>();
            FiltersForSequence = new ObservableCollection<FW102CFilterConfigMode>();
            SequenceCollection = new ObservableCollection<FW102CSequenceModel>();
            // The handler renumbers step indexes and refreshes button states on every change to
            // the sequence list.
            SequenceCollection.CollectionChanged += SequenceCollection_CollectionChanged;
            MoveCommand = new DelegateCommand<object>(MoveCommandExecute, MoveCommandCanExecute);
            AddCommand = new DelegateCommand(AddCommandExecute, AddCommandCanExecute);
            RemoveCommand = new DelegateCommand(RemoveCommandExecute, RemoveCommandCanExecute);
            ClearCommand = new DelegateCommand(ClearCommandExecute, ClearCommandCanExecute);
            SaveSettingsCmd = new DelegateCommand(SaveSettingsCmdExecute);
            CancelSettingsCmd = new DelegateCommand(CancelSettingsCmdExecute);
            // Each option wraps a strategy that reads, lists and writes one device setting; the
            // values are only loaded later, in InitOptions.
            SpeedOption = new FW102COption(new FW102CSpeedOption());
            TriggerOption = new FW102COption(new FW102CTriggerOption());
            SensorOption = new FW102COption(new FW102CSensorOption());
        }
        public static FW102CModel Instance
        {
            get
            {
                // This is double-checked locking. The outer test skips the lock once the instance
                // exists. The inner test stops two threads that both saw null from each creating
                // an instance.
                if (_instance == null)
                {
                    lock (SynObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new FW102CModel();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Assigned in Initlize; the members that talk to the device dereference it, so Initlize
        /// must be called before any of them.
        /// </summary>
        private FW102CDataService _dataService;
        /// <summary>
        /// Assigning null to SelectedSequence refreshes RemoveCommand. The Clear calls go through
        /// Dispatcher.Invoke so their change notifications are raised on the UI thread, and because
        /// Invoke blocks, InitFilters then starts from empty lists. If InitFilters throws, the
        /// exception reaches the caller and InitOptions is not run.
        /// </summary>
        public void Initlize()
        {
            _dataService = ServiceLocator.Current.GetInstance<FW102CDataService>();
            IsMoving = false;
            IsImporting = false;
            IsSequenceRunning = false;    
            SelectedSequence = null;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                SequenceCollection.Clear();
                Filters.Clear();
                FiltersForSequence.Clear();
            });

            InitFilters();
            InitOptions();
        }

        #region Internal Event
        /// <summary>
        /// Raised with null sender and arguments after every change to SequenceCollection.
        /// </summary>
        public event EventHandler RaisePlayCommandEventHandler;
        /// <summary>
        /// Raised with null sender and arguments after a step is added and after a whole sequence
        /// is imported.
        /// </summary>
        public event EventHandler RaiseMoveToTargetEventHandler;
        /// <summary>
        /// Raised with the new IsDeviceInitializing value each time that value actually changes.
        /// </summary>
        public event EventHandler<bool> RaiseInitializationHandler;
        #endregion
        #region Commands
        public DelegateCommand<object> MoveCommand { get; private set; }
        public DelegateCommand SaveSettingsCmd { get; private set; }
        public DelegateCommand CancelSettingsCmd { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand RemoveCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        #endregion

        #region Properties

        /// <summary>
        /// Set from the device in InitFilters; MoveCommandExecute and MoveFilterWithPosition use it
        /// as the upper bound of valid positions.
        /// </summary>
        public int PosCount { get; set; }
        public FW102COption SpeedOption { get; set; }
        public FW102COption TriggerOption { get; set; }
        public FW102COption SensorOption { get; set; }
        /// <summary>
        /// Invoked after a successful save and after a cancel.
        /// </summary>
        public Action OptionCloseAction { get; set; }

        public bool EnableStartStopSequence
        {
            // This reduces to !IsImporting && (IsSequenceRunning || !IsMoving). While a sequence
            // runs, the stop button stays enabled even during a move; when idle, start is blocked
            // while the wheel moves.
            get { return !IsImporting && (IsSequenceRunning|| (!IsSequenceRunning && !IsMoving));}
        }
        public bool EnableExport
        {
            get { return !IsImporting && SequenceCollection.Count > 0 && !IsSequenceRunning; }
        }
        public bool EnableSaveLoad
        {
            get { return !IsImporting && !IsSequenceRunning; }
        }

        private bool _isDeviceInitializing;
        public bool IsDeviceInitializing
        {
            get => _isDeviceInitializing;
            set
            {
                if (_isDeviceInitializing == value)
                    return;

                // The equality check above means the event below fires only on a real change.
                this.SetProperty(ref _isDeviceInitializing, value);
                RaiseInitializationHandler?.Invoke(null, _isDeviceInitializing);
            }
        }
        private bool _isMoving;
        public bool IsMoving
        {
            get { return _isMoving; }
            set
            {
                if (Equals(_isMoving, value)) 
                    return;
                this.SetProperty(ref _isMoving, value);
                // Only EnableStartStopSequence reads IsMoving, so it is the only derived property
                // refreshed here.
                OnPropertyChanged(nameof(EnableStartStopSequence));
            }
        }
        private bool _isImporting;
        public bool IsImporting
        {
            get { return _isImporting; }
            set
            {
                if (Equals(_isImporting, value))
                    return;
                this.SetProperty(ref _isImporting, value);
                // IsImporting feeds all three Enable* properties and the Add, Remove and Clear
                // can-execute checks.
                UpdateButtonsStatus();
            }
        }
        private bool _isSequenceRunning;
        public bool IsSequenceRunning
        {
            get { return _isSequenceRunning; }
            set
            {
                if (Equals(_isSequenceRunning, value)) 
                    return;
                this.SetProperty(ref _isSequenceRunning, value); 
                OnPropertyChanged(nameof(EnableStartStopSequence));
                UpdateButtonsStatus();
                // When a sequence stops, IsSelected is cleared on every step.
                if (!_isSequenceRunning) SequenceCollection.ForEach(s => s.IsSelected = false);
            }
        }

        /// <summary>
        /// InitFilters adds the same objects to Filters and FiltersForSequence, so a change made to
        /// a filter through one list shows in the other.
        /// </summary>
        public ObservableCollection<FW102CFilterConfigMode> Filters { get; set; }
        public ObservableCollection<FW102CFilterConfigMode> FiltersForSequence { get; set; }
        private FW102CFilterConfigMode _currentFilter;
        /// <summary>
        /// A null value is stored directly. A value at the same position is ignored, and the new
        /// object is not stored. A different position starts a background move, and the setter
        /// returns at once. A non-null value needs _currentFilter already set, which InitFilters
        /// provides.
        /// </summary>
        public FW102CFilterConfigMode CurrentFilter
        {
            get { return _currentFilter; }
            set
            {
                if (value == null)
                {
                    SetProperty(ref _currentFilter, value);
                }
                else if (_currentFilter.Position != value.Position)
                {
                    Task.Run(() =>
                    {
                        IsMoving = true;
                        // The finally clears IsMoving even if SetPosition throws. The exception
                        // then skips the SetProperty below, so CurrentFilter keeps the old filter;
                        // it updates only after the device reports the move done.
                        try
                        {
                            _dataService.SetPosition(value.Position);
                        }
                        finally
                        {
                            IsMoving = false;
                        }
                        SetProperty(ref _currentFilter, value);
                    }).ContinueWith(t =>
                    {
                        // The header wraps the quoted position in localized text; for position 3
                        // it reads MoveFilter text, then "3" in quotes, then Failed text. The
                        // message is fixed English.
                        var header = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.MoveFilter) +
                                    string.Format(" \"{0}\" ", value.Position) +
                                    PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.Failed);
                        var message = string.Format("Move filter to position \"{0}\" failed!", value.Position);
                        // Runs only when the move faulted or was cancelled.
                        Untils.WriteAndShowError(header, message, t.Exception.InnerException);
                    }, TaskContinuationOptions.NotOnRanToCompletion);
                }
            }
        }

        public ObservableCollection<FW102CSequenceModel> SequenceCollection { get; set; }

        private FW102CSequenceModel _selectedSequence;
        public FW102CSequenceModel SelectedSequence
        {
            get { return _selectedSequence; }
            set
            {
                if (Equals(_selectedSequence, value))
                    return;
                SetProperty(ref _selectedSequence, value);
                // Only RemoveCommand's can-execute depends on the selection; the refresh is
                // marshalled to the UI thread with a blocking Invoke.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    RemoveCommand.RaiseCanExecuteChanged();
                });
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// MoveCommand is not refreshed here because its can-execute always returns true.
        /// </summary>
        private void UpdateButtonsStatus()
        {
            OnPropertyChanged(nameof(EnableSaveLoad));
            OnPropertyChanged(nameof(EnableStartStopSequence));
            OnPropertyChanged(nameof(EnableExport));

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                AddCommand.RaiseCanExecuteChanged();
                RemoveCommand.RaiseCanExecuteChanged();
                ClearCommand.RaiseCanExecuteChanged();
            });
        }
        /// <summary>
        /// For a count of 6, this creates "Filter 1" to "Filter 6" with positions 1 to 6, each
        /// added to both lists by its own UI-thread Invoke. It then selects the filter at the
        /// device's reported position without moving the wheel. A count of zero or less throws with
        /// the count in the message, leaving PosCount unchanged and the lists empty.
        /// </summary>
        private void InitFilters()
        {
            var count = _dataService.GetPositionCount();
            if (count > 0)
            {
                PosCount = count;
                for (var i = 1; i <= count; i++)
                {
                    var name = $"Filter {i}";
                    var filter = new FW102CFilterConfigMode(name, i);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Filters.Add(filter);
                        FiltersForSequence.Add(filter);
                    });
                }

                int position = _dataService.GetPosition();
                MoveFilterWithPosition(position, false);
            }
            else
            {
                throw new Exception($"Position count is {count}");
            }
        }
        /// <summary>
        /// Hands the data service to each option in turn: speed, trigger, then sensor.
        /// </summary>
        private void InitOptions()
        {
            SpeedOption.Init(_dataService);
            TriggerOption.Init(_dataService);
            SensorOption.Init(_dataService);
        }
        /// <summary>
        /// On Add, every step in the collection (the sender) gets a 1-based Index, so steps after
        /// an inserted one shift up. On Remove, all steps are renumbered. Other actions, such as
        /// the Reset raised by Clear, leave indexes alone. Every change then fires the play event
        /// and refreshes the buttons.
        /// </summary>
        private void SequenceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (var sequence in sender as System.Collections.IList)
                        {
                            var fs = sequence as FW102CSequenceModel;
                            fs.Index = SequenceCollection.IndexOf(fs) + 1;
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (var sequence in SequenceCollection)
                        {
                            sequence.Index = SequenceCollection.IndexOf(sequence) + 1;
                        }
                    }
                    break;
                default:
                    break;
            }

            RaisePlayCommandEventHandler?.Invoke(null, null);
            UpdateButtonsStatus();
        }

        private void MoveCommandExecute(object param)
        {
            // Inputs that are not strings, or not integer text, are ignored.
            if (param is string param_str && int.TryParse(param_str, out var step))
            {
                var target = _currentFilter.Position + step;
                // Out-of-range targets wrap to the far end instead of taking a modulus. With
                // PosCount 6: position 6 plus 1 gives 7, which becomes 1; position 1 minus 1 gives
                // 0, which becomes 6; position 5 plus 3 gives 8, which also becomes 1.
                if (target < 1) target = PosCount;
                if (target > PosCount) target = 1;

                MoveFilterWithPosition(target, true);
            }
        }
        private bool MoveCommandCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// The new step uses the FiltersForSequence entry for the current position.
        /// </summary>
        private void AddCommandExecute()
        {
            var filter = FiltersForSequence.FirstOrDefault(fs => fs.Position == _currentFilter.Position);
            if (filter == null) return;

            var sequence = new FW102CSequenceModel(filter);
            var selectedIndex = SelectedSequence?.Index;

            // Index is 1-based, so using it as a 0-based insert index places the new step right
            // after the selected one. With step 2 of 5 selected, the new step is inserted at 2 and
            // becomes step 3. A selected last step, or no selection, appends instead.
            if (selectedIndex < SequenceCollection.Count && selectedIndex != null)
            {
                SequenceCollection.Insert(SelectedSequence.Index, sequence);
            }
            else
            {
                SequenceCollection.Add(sequence);
            }

            SelectedSequence = sequence;

            RaiseMoveToTargetEventHandler?.Invoke(null, null);
        }
        private bool AddCommandCanExecute()
        {
            // Caps the sequence at 256 steps, the same limit LoadProfile trims to.
            return !IsImporting && SequenceCollection.Count < 256 && !IsSequenceRunning;
        }
        /// <summary>
        /// After removal, the step now at the same position is selected, or the last step if the
        /// removed one was last. Removing index 4 of 5 leaves 4 steps, so index 4 is clamped to 3.
        /// If the list becomes empty, no new step is chosen.
        /// </summary>
        private void RemoveCommandExecute()
        {
            var index = SequenceCollection.IndexOf(SelectedSequence);

            SequenceCollection.Remove(SelectedSequence);
            if (index > SequenceCollection.Count - 1) index = SequenceCollection.Count - 1;
            if (index >= 0)
                SelectedSequence = SequenceCollection[index];
        }
        private bool RemoveCommandCanExecute()
        {
            return !IsImporting && SelectedSequence != null;
        }
        private void ClearCommandExecute()
        {
            // Clear raises Reset, so the handler keeps indexes as they are but still fires the
            // play event and refreshes the buttons.
            SequenceCollection.Clear();
            SelectedSequence = null;
        }
        private bool ClearCommandCanExecute()
        {
            return !IsImporting && SequenceCollection.Count > 0 && !IsSequenceRunning;
        }
        /// <summary>
        /// Save or cancel the config from options UI to device.
        /// </summary>
        /// <param name="save">Save(true) or cancel(false)</param>
        private void SaveCancelConfig(bool save)
        {
            foreach (var filter in Filters) filter.SaveCancelConfig(save);
            SpeedOption.SaveCancelConfig(save);
            TriggerOption.SaveCancelConfig(save);
            SensorOption.SaveCancelConfig(save);
            // Filters and options commit or revert their pending values first; only a save then
            // asks the device to persist its settings.
            if (save)
            {
                _dataService.SaveSettings();
            }
        }
        private void SaveSettingsCmdExecute()
        {
            // Any exception from a filter, an option or SaveSettings is reported, and
            // OptionCloseAction is then skipped.
            try
            {
                SaveCancelConfig(true);
                LogHelper.Info("Save current settings successfully!");
                OptionCloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                var header = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.SaveSettingsFailed);
                var message = "Save current settings failed!";
                Untils.WriteAndShowError(header, message, ex);
            }
        }
        private void CancelSettingsCmdExecute()
        {
            // Unlike save, exceptions here are not caught and reach the caller.
            SaveCancelConfig(false);
            OptionCloseAction?.Invoke();
        }
        /// <summary>
        /// Move the CurrentFilter to a target.
        /// </summary>
        /// <param name="position">The target position.</param>
        /// <param name="moveFilter">Move the filter or only change the filter setting.</param>
        private bool MoveFilterWithPosition(int position, bool moveFilter)
        {
            // Returns false for positions outside 1 to PosCount or with no matching filter; the
            // callers here ignore the result.
            if(position < 1 || position > PosCount)
            {
                return false;
            }

            var filter = Filters.FirstOrDefault(f => f.Position == position);
            if (filter == null)
            {
                return false;
            }
            if(filter!= null)
            {
                // True goes through the CurrentFilter setter and starts an asynchronous device
                // move. False only updates the field and notifies listeners, without touching the
                // device, which is how the initial position is shown.
                if(moveFilter)
                {
                    CurrentFilter = filter;
                }
                else
                {
                    _currentFilter = filter;
                    OnPropertyChanged(nameof(CurrentFilter));
                }
            }
            return true;
        }
        public void UpdateSelected(FW102CSequenceModel step)
        {
            SequenceCollection.ForEach(sq => sq.IsSelected = false);
            SelectedSequence = step;
            SelectedSequence.IsSelected = true;
        }
        /// <summary>
        /// Unlike the CurrentFilter setter, this blocks the calling thread until the move ends. If
        /// SetPosition throws, IsMoving is cleared, the exception propagates and the current filter
        /// is unchanged. With moveDevice false, only the shown filter is updated.
        /// </summary>
        public void MoveFilterSync(FW102CFilterConfigMode filter, bool moveDevice = true)
        {
            if (moveDevice)
            {
                IsMoving = true;
                try
                {
                    _dataService.SetPosition(filter.Position);
                }
                finally
                {
                    IsMoving = false;
                }
            }
            _currentFilter = filter;
            OnPropertyChanged(nameof(CurrentFilter));
        }
        /// <summary>
        /// Returns an empty string on success, or the first failure's message. Steps are applied in
        /// order (speed, trigger, sensor, filter, names, sequence) and processing stops at the
        /// first failure, so earlier steps stay applied. The filter move is started but not
        /// awaited.
        /// </summary>
        public string LoadProfile(FW102CProfileModel profile)
        {
            if (!SpeedOption.LoadProfile(profile.SpeedMode))
            {
                return "Set speed option to " + profile.SpeedMode + " failed!";
            }
            if (!TriggerOption.LoadProfile(profile.TriggerMode))
            {
                return "Set trigger option to " + profile.TriggerMode + " failed";
            }
            if (!SensorOption.LoadProfile(profile.SensorMode))
            {
                return "Set sensor option to " + profile.SensorMode + " failed";
            }
            var targetFilter = Filters.FirstOrDefault(f => f.Position == profile.FilterPosition);
            if (targetFilter != null)
            {
                CurrentFilter = targetFilter;
            }
            else
            {
                return string.Format("Set filter to position {0} failed", profile.FilterPosition);
            }

            var positoinNames = profile.PositionDefined;
            // Every wheel position must have a name entry in the profile; extra entries are
            // ignored.
            foreach(var filter in Filters)
            {
                var positionName = positoinNames.FirstOrDefault(f => f.Position == filter.Position);
                if(positionName != null)
                {
                    filter.SetFilterName(positionName.FilterName);
                }
                else
                {
                    return string.Format("Position {0} has no matched profile", filter.Position);
                }
            }

            foreach (var sequence in profile.SequenceDefined)
            {
                var matchedFilter = Filters.FirstOrDefault(f => f.Position == sequence.Position);
                // Used only to report a 1-based step number in the failure message.
                var index = profile.SequenceDefined.IndexOf(sequence);
                if (matchedFilter != null)
                {
                    // Relinks each loaded step to the live filter object for its position.
                    sequence.Filter = matchedFilter;
                }
                else
                {
                    return string.Format("Sequence step {0} has no matched filter", index + 1);
                }
            }

            // The profile's list is trimmed in place; 300 steps become RemoveRange(256, 44),
            // keeping the first 256.
            if (profile.SequenceDefined.Count > 256) profile.SequenceDefined.RemoveRange(256, profile.SequenceDefined.Count - 256);
            ImportSequences(profile.SequenceDefined);

            return string.Empty;
        }
        /// <summary>
        /// Replaces the whole sequence on the UI thread and clears the selection; the
        /// move-to-target event is raised inside the Invoke, so its handlers run on that thread.
        /// </summary>
        public void ImportSequences(System.Collections.Generic.IEnumerable<FW102CSequenceModel> sequences)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                SequenceCollection.Clear();
                SequenceCollection.AddRange(sequences);
                SelectedSequence = null;

                RaiseMoveToTargetEventHandler?.Invoke(null, null);
            });
        }
        /// <summary>
        /// ToList copies the lists, but the filter and step objects inside them are shared with the
        /// model. The option modes are stored as the ToString text of their enum values.
        /// </summary>
        public void SaveProfile(out FW102CProfileModel profile)
        {
            profile = new FW102CProfileModel
            {
                PCount = PosCount,
                SpeedMode = SpeedOption.Current.Value.ToString(),
                TriggerMode = TriggerOption.Current.Value.ToString(),
                SensorMode = SensorOption.Current.Value.ToString(),
                FilterPosition = CurrentFilter.Position,
                PositionDefined = Filters.ToList(),
                SequenceDefined = SequenceCollection.ToList(),
            };
        }
        #endregion
    }
}
