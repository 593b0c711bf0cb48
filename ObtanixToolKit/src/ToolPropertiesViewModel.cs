/*
 * A dialog view model that shows a tool document's file name, tool name, version and description,
 * and an optional list of SID file properties. The constructors copy these values once. Because
 * the base constructor already attached the view model to the view, they then raise a change
 * notification for all properties so the bindings read the filled-in values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.WpfUtility;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid;

namespace Obtanix.ToolKit
{
    public class ToolPropertiesViewModel : DialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Never null: the constructor without SID data gives it an empty list.
        /// </summary>
        private List<SidFileProperties> _sidData;

        /// <summary>
        /// Private so every public constructor also fills in the tool values; the base class gets
        /// the view and owner.
        /// </summary>
        private ToolPropertiesViewModel(Window view, Window owner) : base(view, owner)
        {
        }

        public ToolPropertiesViewModel(Window view, Window owner, ToolDocument toolDocument) : this(view, owner)
        {
            ToolFileName = toolDocument.FileName;
            ToolName = toolDocument.ToolName.ToString();
            Version = toolDocument.Version.ToString();
            Description = toolDocument.Description.ToString();
            // Capacity 0, so the SID list starts empty and binds as no rows.
            _sidData = new List<SidFileProperties>(0);
            SignalValuesSet();
        }

        public ToolPropertiesViewModel(Window view, Window owner, ToolDocument toolDocument, SidFileProperties[] sidProperties) : this(view, owner)
        {
            ToolFileName = toolDocument.FileName;
            ToolName = toolDocument.ToolName.ToString();
            Version = toolDocument.Version.ToString();
            Description = toolDocument.Description.ToString();
            // The array's entries are copied into a new list; later changes to the array do not
            // reach the view model.
            _sidData = new List<SidFileProperties>(sidProperties.Length);
            _sidData.AddRange(sidProperties);
            SignalValuesSet();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The base constructor made this the view's data context before the values were set.
        /// </summary>
        private void SignalValuesSet()
        {
            // An empty property name tells WPF bindings that every property changed, so one event
            // refreshes them all.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        public string ToolFileName { get; private set; }

        public string ToolName { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// Unlike the other values, Description has a public setter, so the view can write it back;
        /// this does not change the tool document.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Returns the list itself, not a copy, and no change notification is raised when its
        /// contents change.
        /// </summary>
        public List<SidFileProperties> SIDItems { get { return _sidData; } }
    }
}
