/*
 * FW102COption turns an OptionBase into a bindable choice list with commit and rollback. The
 * constructor builds Sources from the option's allowed values. Init must then supply the data
 * service and select the device's current value before SaveCancelConfig or LoadProfile, since both
 * write through that service. FW102CProfileModel is the XML snapshot of a device profile: position
 * count, modes as enum names, position, position names, and sequence steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Prism.Mvvm;
using System.Xml.Serialization;
using Thorlabs.FW102C.Plugin.Model.Base;

namespace Thorlabs.FW102C.Plugin.Model
{
    public class FW102COption : BindableBase
    {
        private FW102COptionMode _current;
        private FW102COptionMode _committedOptionMode;
        private Abstract.OptionBase _option;
        private FW102CDataService _service;

        public List<Base.FW102COptionMode> Sources { get; set; }
        public FW102COptionMode Current
        {
            get => _current;
            set
            {
                if (Equals(_current, value)) return;
                this.SetProperty(ref _current, value);
            }
        }



        /// <summary>
        /// Only builds the choice list here; nothing is read from the device until Init.
        /// </summary>
        public FW102COption(Abstract.OptionBase option)
        {
            _option = option;
            var sources = option.GetSource();
            Sources = new List<FW102COptionMode>();
            foreach (var obj in sources)
            {
                Sources.Add(new FW102COptionMode(obj));
            }
        }

        public void Init(FW102CDataService service)
        {
            _service = service;
            var value = _option.GetOptionValue(_service);
            // Matches with Equals on the boxed enum values, so a device value missing from Sources
            // throws below instead of leaving Current unset.
            var mode = Sources.FirstOrDefault(s => s.Value.Equals(value));
            if (mode != null)
            {
                // Sets the live and committed choices together, so a cancel right after Init has
                // nothing to roll back.
                _current = mode;
                OnPropertyChanged(nameof(Current));
                _committedOptionMode = mode;
            }
            else
            {
                throw new Exception($"Can not find option {value.ToString()} in option list!");
            }
        }

        /// <summary>
        /// Saving commits and writes the value to the device. Cancelling only restores Current and
        /// sends nothing to the device.
        /// </summary>
        public void SaveCancelConfig(bool save)
        {
            if (save)
            {
                _committedOptionMode = Current;
                _option.SetOptionValue(_service, Current.Value);
            }
            else
            {
                Current = _committedOptionMode;
            }
        }

        public bool LoadProfile(string profile)
        {
            // Profiles store modes as enum member names, so matching is by ToString text. An
            // unknown name returns false and leaves every field unchanged. A match is committed
            // and written to the device at once.
            var mode = Sources.FirstOrDefault(s => s.Value.ToString() == profile);
            if (mode == null)
            {
                return false;
            }
            else
            {
                _committedOptionMode = mode;
                Current = mode;
                _option.SetOptionValue(_service, Current.Value);
                return true;
            }
        }
    }

    [Serializable]
    public class FW102CProfileModel
    {
        /// <summary>
        /// Serialized as an XML attribute named "Pcount" on the root element.
        /// </summary>
        [XmlAttribute("Pcount")]
        public int PCount { get; set; }        
        public string SpeedMode { get; set; }
        public string TriggerMode { get; set; }
        public string SensorMode { get; set; }
        public int FilterPosition { get; set; }

        [XmlArray]
        public List<Base.FW102CFilterConfigMode> PositionDefined { get; set; }
        /// <summary>
        /// Each step serializes its Position and TimeDelay, but not its Filter or UI state.
        /// </summary>
        public List<Base.FW102CSequenceModel> SequenceDefined { get; set; }
    }
}
