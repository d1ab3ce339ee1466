/*
 * One step of a filter sequence: which filter to move to, how long to delay, and UI-only state
 * (selection and list index). Filter is not serialized; only Position and TimeDelay are written to
 * XML. FromCsv rebuilds a step by finding the filter with the matching position in
 * FW102CModel.Instance.FiltersForSequence.
 */
using Prism.Mvvm;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Thorlabs.FW102C.Plugin.Model.Base
{
    public class FW102CSequenceModel : BindableBase
    {
        private bool _isSelected;
        private int _index;
        private FW102CFilterConfigMode _filter;
        /// <summary>
        /// Default delay of 1, which is kept whenever an out-of-range value is assigned.
        /// </summary>
        private int _delayTime = 1;

        public FW102CSequenceModel(FW102CFilterConfigMode filter)
        {
            Filter = filter;
        }

        public FW102CSequenceModel()
        {

        }

        public int MaxDelay { get { return 2592000; } }
        public int Position { get; set; }

        [XmlElement("TimeDelay")]
        public int DelayTime
        {
            get => _delayTime;
            set
            {
                // Accepts 0 through MaxDelay inclusive. Any other value is dropped silently,
                // keeping the previous delay.
                if (value < 0 || value > MaxDelay)
                {
                    return;
                }
                if (Equals(_delayTime, value)) return;
                SetProperty(ref _delayTime, value);
            }
        }

        [XmlIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (Equals(_isSelected, value)) return;
                SetProperty(ref _isSelected, value);
            }
        }

        [XmlIgnore]
        public int Index
        {
            get => _index;
            set
            {
                if (Equals(_index, value)) return;
                SetProperty(ref _index, value);
            }
        }

        [XmlIgnore]
        public FW102CFilterConfigMode Filter
        {
            get => _filter;
            set
            {
                // Position is an unnotified auto-property copied from the new filter, so this
                // setter raises its change event by hand. The filter must be non-null because
                // _filter.Position is read.
                if (Equals(_filter, value))
                {
                    return;
                }
                SetProperty(ref _filter, value);
                Position = _filter.Position;
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// Reads the third field as the filter position and the fourth as the delay; the first two
        /// fields are ignored. For example, "a,b,3,5" gives the step for the filter at position 3
        /// with delay 5. Several inputs throw: fewer than four fields, non-numeric text, a negative
        /// position (outside ushort), or no filter at that position. An out-of-range delay leaves
        /// the default of 1.
        /// </summary>
        public static FW102CSequenceModel FromCsv(string csvLine)
        {
            string[] values = csvLine.Split(',');
            ushort position = Convert.ToUInt16(values[2]);
            var matchedFilter = FW102CModel.Instance.FiltersForSequence.FirstOrDefault(f => f.Position == position);
            if (matchedFilter != null)
            {
                return new FW102CSequenceModel(matchedFilter)
                {
                    DelayTime = Convert.ToInt32(values[3]),
                };
            }
            else throw new Exception();
        }
    }
}
