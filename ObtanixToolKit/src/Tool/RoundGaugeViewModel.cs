/*
 * Presents a round gauge over one numeric parameter, passing each display setting straight through
 * to a RoundGaugePanelDescriptor and raising change notifications for bindings. The unit caption
 * is derived from the descriptor's units and multiplier. It is recomputed when either changes
 * through this model or on the descriptor itself. Reference lines come from the descriptor's
 * collection and are turned into a sorted, range-filtered list of view models on every read. Event
 * handlers keep the gauge notified of added, removed and edited lines until Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.Shared;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Gauge model that mirrors descriptor settings and keeps its unit text and reference lines up
    /// to date.
    /// </summary>
    public class RoundGaugeViewModel : SingleParameterComponentViewModel, IBasicComponent
    {
        /// <summary>
        /// Single source of every persisted gauge setting; the properties below read and write it
        /// directly and keep no copies of their own.
        /// </summary>
        private readonly RoundGaugePanelDescriptor _descriptor;
        private string _displayedUnits;
        /// <summary>
        /// Holds the result of the last ReferenceLines read; it is replaced on each read and
        /// cleared on collection changes and on Dispose.
        /// </summary>
        private SortedList<double, ReferenceLineViewModel> _orderedReferenceLines = new SortedList<double, ReferenceLineViewModel>();
        /// <summary>
        /// Held only in this model and never written to the descriptor.
        /// </summary>
        private string _templateName;

        public RoundGaugeViewModel(RoundGaugePanelDescriptor descriptor, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            // Each reference line is subscribed individually so that edits to a line, not only
            // additions and removals, refresh the gauge.
            _descriptor.ReferenceLines.CollectionChanged += ReferenceLineCollectionChanged;
            foreach (var referenceLine in _descriptor.ReferenceLines)
            {
                referenceLine.ReferenceLineChanged += ReferenceLinePropertyChanged;
            }

            // The unit caption field starts null, so it is computed here from the descriptor
            // before Initialize runs.
            SetDisplayedUnits();
            Initialize();
        }
        
        public override void Dispose()
        {
            // Unsubscribing here releases the descriptor's references to this model.
            _descriptor.ReferenceLines.CollectionChanged -= ReferenceLineCollectionChanged;
            foreach (var referenceLine in _descriptor.ReferenceLines)
            {
                referenceLine.ReferenceLineChanged -= ReferenceLinePropertyChanged;
            }
            _orderedReferenceLines.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Also passed as the first argument when the gauge is added to a trend.
        /// </summary>
        public LocalizedString Identifier
        {
            get { return _descriptor.Identifier; }
            set
            {
                _descriptor.Identifier = value;
                SignalPropertyChanged(() => Identifier);
            }
        }

        public NumberFormat NumberFormat
        {
            get { return _descriptor.NumberFormat; }
            set
            {
                _descriptor.NumberFormat = value;
                SignalPropertyChanged(() => NumberFormat);
            }
        }

        public float MaximumValue
        {
            get { return _descriptor.MaximumValue; }
            set
            {
                // A maximum equal to the minimum is ignored, which keeps the range non-empty; the
                // change is still signalled so the binding reverts.
                if (value != _descriptor.MinimumValue)
                {
                    _descriptor.MaximumValue = value;
                }
                SignalPropertyChanged(() => MaximumValue);
            }
        }

        public float MinimumValue
        {
            get { return _descriptor.MinimumValue; }
            set
            {
                // Same rule as MaximumValue: a minimum equal to the maximum is not stored.
                if (value != _descriptor.MaximumValue)
                {
                    _descriptor.MinimumValue = value;
                }
                SignalPropertyChanged(() => MinimumValue);
            }
        }

        /// <summary>
        /// DisplayedUnits is recomputed before Multiplier is signalled, so the caption never lags
        /// behind the new factor.
        /// </summary>
        public float Multiplier
        {
            get { return _descriptor.Multiplier; }
            set
            {
                _descriptor.Multiplier = value;
                SetDisplayedUnits();
                SignalPropertyChanged(() => Multiplier);
            }
        }

        /// <summary>
        /// Derived text: any value set here is overwritten whenever SetDisplayedUnits runs, that
        /// is, after a Multiplier change or a Units or Multiplier change on the descriptor.
        /// </summary>
        public string DisplayedUnits
        {
            get { return _displayedUnits; }
            set
            {
                _displayedUnits = value;
                SignalPropertyChanged(() => DisplayedUnits);
            }
        }

        /// <summary>
        /// Read-only here; a change made on the descriptor reaches the caption through
        /// DescriptorPropertyChanged.
        /// </summary>
        public LocalizedString Units
        {
            get { return _descriptor.Units; }
        }

        /// <summary>
        /// The test is an exact float comparison with 1, and the multiplier is formatted with the
        /// current culture, so 0.5 could show as "bar x 0,5" under a comma-decimal culture.
        /// </summary>
        private void SetDisplayedUnits()
        {
            // For example, units "bar" with multiplier 10 display as "bar x 10"; a multiplier of 1
            // shows only the units.
            DisplayedUnits = _descriptor.Multiplier != 1 ? string.Format("{0} x {1}", _descriptor.Units.ToString(), _descriptor.Multiplier) : _descriptor.Units.ToString();
        }

        public SerializableColor SweepColor
        {
            get { return _descriptor.SweepColor; }
            set
            {
                _descriptor.SweepColor = value;
                SignalPropertyChanged(() => SweepColor);
            }
        }

        public SerializableColor NeedleColor
        {
            get { return _descriptor.NeedleColor; }
            set
            {
                _descriptor.NeedleColor = value;
                SignalPropertyChanged(() => NeedleColor);
            }
        }

        public SerializableColor ForegroundColor
        {
            get { return _descriptor.ForegroundColor; }
            set
            {
                _descriptor.ForegroundColor = value;
                SignalPropertyChanged(() => ForegroundColor);
            }
        }

        public SerializableGradient FaceFill
        {
            get { return _descriptor.FaceFill; }
            set
            {
                _descriptor.FaceFill = value;
                SignalPropertyChanged(() => FaceFill);
            }
        }

        public bool ShowBorder
        {
            get { return _descriptor.ShowBorder; }
            set
            {
                _descriptor.ShowBorder = value;
                SignalPropertyChanged(() => ShowBorder);
            }
        }

        public string TemplateName
        {
            get { return _templateName; }
            set
            {
                _templateName = value;
                SignalPropertyChanged(() => TemplateName);
            }
        }

        /// <summary>
        /// Lines are returned in ascending value order; with minimum 0 and maximum 100, lines at
        /// 50, 120, NaN and 20 yield 20 then 50.
        /// </summary>
        public IEnumerable<ReferenceLineViewModel> ReferenceLines
        {
            get
            {
                // The list is rebuilt on every read, so it always reflects the current live
                // values.
                _orderedReferenceLines = new SortedList<double, ReferenceLineViewModel>();
                foreach (var referenceLine in _descriptor.ReferenceLines)
                {
                    var referenceLineViewModel = new ReferenceLineViewModel(referenceLine);
                    // Both bounds are inclusive, so a line exactly at MinimumValue or MaximumValue
                    // is kept.
                    if (!double.IsNaN(referenceLineViewModel.Value) && (!(referenceLineViewModel.Value < MinimumValue) && !(referenceLineViewModel.Value > MaximumValue)))
                    {
                        // Lines are keyed by value, so of two lines with the same value only the
                        // first is shown.
                        if (!_orderedReferenceLines.ContainsKey(referenceLineViewModel.Value))
                        {
                            _orderedReferenceLines.Add(referenceLineViewModel.Value, referenceLineViewModel);
                        }
                    }
                }
                // SortedList.Values is ordered by key, which gives the ascending order the gauge
                // draws in.
                return _orderedReferenceLines.Values;
            }
        }

        /// <summary>
        /// Every add, remove, replace or reset lands here and ends by signalling ReferenceLines, so
        /// bindings re-read and rebuild the list.
        /// </summary>
        private void ReferenceLineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _orderedReferenceLines.Clear();
            // Removed lines are unsubscribed and added ones subscribed; on a replace only the new
            // items are handled.
            if (e.NewItems == null && e.OldItems != null)
            {
                foreach (ReferenceLine.ReferenceLine referenceLine in e.OldItems)
                {
                    referenceLine.ReferenceLineChanged -= ReferenceLinePropertyChanged;
                }
            }
            else if (e.NewItems != null)
            {
                foreach (ReferenceLine.ReferenceLine referenceLine in e.NewItems)
                {
                    referenceLine.ReferenceLineChanged += ReferenceLinePropertyChanged;
                }
            }
            SignalPropertyChanged(() => ReferenceLines);
        }

        /// <summary>
        /// Edits to any subscribed line only raise a notification; the fresh values are picked up
        /// when ReferenceLines is read again.
        /// </summary>
        private void ReferenceLinePropertyChanged(ReferenceLine.ReferenceLine referenceLine)
        {
            SignalPropertyChanged(() => ReferenceLines);
        }

        /// <summary>
        /// The parameter is reduced to its string form by ValueAsString before being handed to the
        /// base SetValue overload.
        /// </summary>
        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            SetValue(ValueAsString(parameter));
            SignalValueChanged();
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SignalValueChanged();
        }

        protected override void ParameterUnassigned()
        {
            SignalValueChanged();
        }

        /// <summary>
        /// A gauge always polls continuously; attempts to set this are ignored.
        /// </summary>
        public override bool UpdateContinuously
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Only float, integer and fixed-real data types can be assigned to a gauge; any other
        /// descriptor type is rejected.
        /// </summary>
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            var dataTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;

            return dataTypeDescriptor is FloatDescriptor 
                || dataTypeDescriptor is IntegerDescriptor 
                || dataTypeDescriptor is FixedRealDescriptor;
        }

        /// <summary>
        /// The gauge's Identifier is used for the trend, with an empty localized string and the
        /// null enumeration for the remaining arguments.
        /// </summary>
        public void AddToTrend()
        {
            AddToTrend(Identifier, new LocalizedString(string.Empty), LocalizedEnumeration.NullLocalizedEnumeration);
        }

        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SignalValueChanged();
        }

        private void SignalValueChanged()
        {
        }

        /// <summary>
        /// The base handler runs first; property names are matched by exact, case-sensitive
        /// comparison, so only "Units" and "Multiplier" refresh the caption.
        /// </summary>
        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            if(e.PropertyName.Equals("Units") || e.PropertyName.Equals("Multiplier"))
            {
                SetDisplayedUnits();
            }
        }
    }
}
