/*
 * A named filter-wheel position with edit and commit semantics. FilterName is the live, bindable
 * name, while _committedFilterName is the last accepted one. SaveCancelConfig either accepts the
 * live name or rolls it back. Position is persisted as PositionID.
 */
using Prism.Mvvm;
using System;
using System.Xml.Serialization;

namespace Thorlabs.FW102C.Plugin.Model.Base
{
    public class FW102CFilterConfigMode: BindableBase
    {
        private string _filterName;
        private string _committedFilterName;

        [XmlElement("PositionName")]
        public string FilterName
        {
            get => _filterName;
            set
            {
                // Null or empty names are ignored, so a position cannot be renamed to empty. For
                // the same reason, cancelling while the committed name is still null leaves the
                // current name unchanged.
                if (string.IsNullOrEmpty(value) || object.Equals(_filterName, value))
                {
                    return;
                }

                SetProperty(ref _filterName, value);
                // The first name set, as by XML deserialization, is also the committed one.
                _committedFilterName = _committedFilterName ?? value;
            }
        }

        [XmlElement("PositionID")]
        public int Position { get; set; }

        public FW102CFilterConfigMode(string name, int pos)
        {
            FilterName = name;
            _committedFilterName = name;
            Position = pos;
        }

        public FW102CFilterConfigMode()
        {

        }

        /// <summary>
        /// Sets the live and committed names together, so a later cancel does not undo this rename.
        /// </summary>
        public void SetFilterName(string name)
        {
            FilterName = name;
            _committedFilterName = name;
        }

        /// <summary>
        /// Passing true accepts the current name as committed; passing false writes the committed
        /// name back through the FilterName setter, which raises the change notification.
        /// </summary>
        public void SaveCancelConfig(bool save)
        {
            if(save)
            {
                _committedFilterName = FilterName;
            }
            else
            {
                FilterName = _committedFilterName;
            }
        }
    }
}
