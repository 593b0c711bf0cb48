/*
 * A named, styled series of DataPoint children in the tool graph. Children from Node hold the
 * points, while DataPoints is a lazily built ObservableCollection mirror that AddChild,
 * RemoveChild and the move methods keep in the same order. The series re-raises its points'
 * ValueChanged, republishes Status and ErrorText when a member point's status changes, and passes
 * the service provider and parameter-registry registration down to each point. Every style setter
 * records an EditOperation with the old and new values. Serialization stores only the name and
 * style fields; points come back through the base Node data and are resubscribed in
 * OnDeserialization.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool.Structure;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    [Serializable]
    public class DataSeries : Node, INotifyPropertyChanged, ISerializable, IDeserializationCallback, ILocalizable
    {
        private LocalizedString _name = null;
        private ParameterDocumentUserRegistry _parameterDocumentRegistrationService;
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;
        private bool _isClosed = false;
        /// <summary>
        /// The default colour is opaque red, built from the WPF colour's channels.
        /// </summary>
        private SerializableColor _color = new SerializableColor(Colors.Red.A, Colors.Red.R, Colors.Red.G, Colors.Red.B);
        private bool _showPoints = false;
        private bool _showInLegend = true;
        private double _lineThickness = 1;
        private double _dataPointSize = 4;
        /// <summary>
        /// Stays null until DataPoints is first read, and is reset to null after a failed move so
        /// that it is rebuilt from Children.
        /// </summary>
        private ObservableCollection<DataPoint> _dataPoints = null;

        public event System.Action ValueChanged;


        public DataSeries(string name, IServiceProvider serviceProvider)
        {
            _name = new LocalizedString(name);
            ServiceProvider = serviceProvider;
        }


        /// <summary>
        /// Each point is deep-copied and added through AddChild, so the copies are subscribed and
        /// mirrored like newly added points. The name and colour objects are taken as they are.
        /// </summary>
        public DataSeries(DataSeries dataSeries)
        {
            _name = dataSeries._name;
            _isClosed = dataSeries._isClosed;
            _showPoints = dataSeries._showPoints;
            _showInLegend = dataSeries._showInLegend;
            _lineThickness = dataSeries._lineThickness;
            _dataPointSize = dataSeries._dataPointSize;
            _color = dataSeries._color;
            foreach (DataPoint point in dataSeries.DataPoints)
            {
                var pointCopy = new DataPoint(point);
                AddChild(pointCopy);
            }
        }

        /// <summary>
        /// The DataPoints mirror is not restored here; it is built from Children on first read.
        /// </summary>
        internal DataSeries(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            _name = (LocalizedString)info.GetValue("_name", typeof(LocalizedString));
            _isClosed = info.GetBoolean("_isClosed");
            _color = (SerializableColor)info.GetValue("_color", typeof(SerializableColor));
            _showPoints = info.GetBoolean("_showPoints");
            _showInLegend = info.GetBoolean("_showInLegend");
            _lineThickness = info.GetDouble("_lineThickness");
            _dataPointSize = info.GetDouble("_dataPointSize");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_name", _name);
            info.AddValue("_isClosed", _isClosed);
            info.AddValue("_color", _color);
            info.AddValue("_showPoints", _showPoints);
            info.AddValue("_showInLegend", _showInLegend);
            info.AddValue("_lineThickness", _lineThickness);
            info.AddValue("_dataPointSize", _dataPointSize);
        }

        public void OnDeserialization(object sender)
        {
            // Each DataPoint wires its own value listeners in its own OnDeserialization; this loop
            // only hooks the series to the points.
            foreach (DataPoint dataPoint in Children)
                SubscribeToDataPointEvents(dataPoint);
        }


        public LocalizedString Name
        {
            get { return _name; }
            set
            {
                // Created before the assignment so that it holds the previous name for undo.
                IEditOperation<LocalizedString> editOperation = new EditOperation<LocalizedString>(this, "Name", _name, value);
                _name = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public SerializableColor Color
        {
            get { return _color; }
            set
            {
                IEditOperation<SerializableColor> editOperation = new EditOperation<SerializableColor>(this, "Color", _color, value);
                _color = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
            set
            {
                IEditOperation<bool> editOperation = new EditOperation<bool>(this, "IsClosed", _isClosed, value);
                _isClosed = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool ShowDataPoints
        {
            get { return _showPoints; }
            set
            {
                IEditOperation<bool> editOperation = new EditOperation<bool>(this, "ShowDataPoints", _showPoints, value);
                _showPoints = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool ShowInLegend
        {
            get { return _showInLegend; }
            set
            {
                IEditOperation<bool> editOperation = new EditOperation<bool>(this, "ShowInLegend", _showInLegend, value);
                _showInLegend = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public double LineThickness
        {
            get { return _lineThickness; }
            set
            {
                IEditOperation<double> editOperation = new EditOperation<double>(this, "LineThickness", _lineThickness, value);
                _lineThickness = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public double DataPointSize
        {
            get { return _dataPointSize; }
            set
            {
                IEditOperation<double> editOperation = new EditOperation<double>(this, "DataPointSize", _dataPointSize, value);
                _dataPointSize = value;
                SignalPropertyChanged(editOperation);
            }
        }


        /// <summary>
        /// The first read copies Children in order, and later reads return the same collection
        /// until _dataPoints is cleared.
        /// </summary>
        public ObservableCollection<DataPoint> DataPoints
        {
            get
            {
                if (_dataPoints == null)
                {
                    _dataPoints = new ObservableCollection<DataPoint>();
                    foreach (DataPoint dataPoint in Children)
                        _dataPoints.Add(dataPoint);
                }

                return _dataPoints;
            }
        }


        /// <summary>
        /// Combines the flags of all points and picks one by the same priority as DataPoint.Status.
        /// For example, one point Invalid and another Maximum gives Invalid; an empty series gives
        /// None.
        /// </summary>
        public ParameterStatus Status
        {
            get
            {
                ParameterStatus status = ParameterStatus.None;
                foreach (DataPoint dataPoint in DataPoints)
                    status |= dataPoint.Status;

                if (status.HasFlag(ParameterStatus.Adjusting))
                    return ParameterStatus.Adjusting;
                if (status.HasFlag(ParameterStatus.Loading))
                    return ParameterStatus.Loading;
                if (status.HasFlag(ParameterStatus.OutOfRange))
                    return ParameterStatus.OutOfRange;
                if (status.HasFlag(ParameterStatus.Invalid))
                    return ParameterStatus.Invalid;
                if (status.HasFlag(ParameterStatus.Minimum))
                    return ParameterStatus.Minimum;
                if (status.HasFlag(ParameterStatus.Maximum))
                    return ParameterStatus.Maximum;
                return ParameterStatus.None;
            }
        }

        public string ErrorText
        {
            // The text is looked up from whichever single status Status picked.
            get { return ParameterStatusTextImageMap.GetText(Status); }
        }

        /// <summary>
        /// Only the setter is overridden. The provider is pushed to the existing children, and
        /// points added later receive it in AddChild.
        /// </summary>
        public override IServiceProvider ServiceProvider
        {
            set
            {
                base.ServiceProvider = value;
                foreach (Node child in Children)
                    child.ServiceProvider = value;
            }
        }

        #region Public


        public override void AddChild(Node child)
        {
            // The mirror is built before the child joins Children, so a new point is missing from
            // it and is set up once, by this call or by the nested one that AddParent makes.
            var dataPoints = DataPoints;
            base.AddChild(child);
            // The cast throws InvalidCastException for a child that is not a DataPoint, after the
            // base add has already run.
            if (!dataPoints.Contains((DataPoint)child))
            {
                var dataPoint = (DataPoint)child;
                dataPoint.ServiceProvider = ServiceProvider;
                SubscribeToDataPointEvents(dataPoint);
                if (_parameterDocumentRegistrationService != null)
                    dataPoint.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
                // Re-reading DataPoints returns the same mirror captured above, since nothing in
                // between clears it.
                DataPoints.Add((DataPoint)child);
            }
        }

        /// <summary>
        /// Only the ValueChanged handler is removed here; the status watch stays, which is why
        /// DataPointStatusChanged ignores points no longer in Children.
        /// </summary>
        public override void RemoveChild(Node child)
        {
            if (DataPoints.Contains((DataPoint)child))
            {
                var dataPoint = (DataPoint)child;
                DataPoints.Remove(dataPoint);
                dataPoint.ValueChanged -= DataPointValueChanged;
                if (_parameterDocumentRegistrationService != null)
                    dataPoint.Unregister(_parameterDocumentRegistrationService);
            }
            base.RemoveChild(child);
        }

        /// <summary>
        /// When the point is already last, Move throws ArgumentOutOfRangeException. The mirror is
        /// then dropped so that the next read rebuilds it from Children, and the base move is
        /// skipped.
        /// </summary>
        public override void MoveChildDown(Node child)
        {
            if (DataPoints.Contains((DataPoint)child))
            {
                var dp = (DataPoint)child;
                int index = DataPoints.IndexOf(dp);
                try
                {
                    DataPoints.Move(index, index + 1);
                }
                catch (Exception e)
                {
                    _dataPoints = null;
                    throw e;
                }
            }

            base.MoveChildDown(child);
        }

        /// <summary>
        /// Mirrors MoveChildDown; moving the first point up throws, and the same mirror reset
        /// follows.
        /// </summary>
        public override void MoveChildUp(Node child)
        {
            if (DataPoints.Contains((DataPoint)child))
            {
                var dp = (DataPoint)child;
                int index = DataPoints.IndexOf(dp);
                try
                {
                    DataPoints.Move(index, index - 1);
                }
                catch (Exception e)
                {
                    _dataPoints = null;
                    throw e;
                }
            }

            base.MoveChildUp(child);
        }

        /// <summary>
        /// True only when there is at least one point and every point has both X and Y. For
        /// example, three valued points give true; an empty series gives false.
        /// </summary>
        public bool IsValued
        {
            get
            {
                foreach (DataPoint dataPoint in DataPoints)
                    if (dataPoint.IsValued == false)
                        return false;
                return (DataPoints.Count > 0);
            }
        }

        #endregion

        #region IParameterDocumentUserRegistryUser Members

        /// <summary>
        /// The arguments are stored even when they are null, but they are only forwarded to the
        /// children when a registry is present.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _parameterDocumentRegistrationService = registrationService;
            _pollingGroupProviderDelegate = pollingGroupProvider;

            if (_parameterDocumentRegistrationService != null)
            {
                foreach (Node node in Children)
                {
                    var point = (DataPoint)node;
                    point.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
                }
            }
        }

        /// <summary>
        /// The stored registry and delegate are cleared whether or not anything was registered.
        /// </summary>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            if (_parameterDocumentRegistrationService != null)
            {
                foreach (Node node in Children)
                {
                    var point = (DataPoint)node;
                    point.Unregister(_parameterDocumentRegistrationService);
                }
            }
            _parameterDocumentRegistrationService = null;
            _pollingGroupProviderDelegate = null;
        }

        #endregion

        #region Private Methods

        private void DataPointValueChanged()
        {
            System.Action handler = ValueChanged;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// A removed point can still report status changes through the watch set up in
        /// SubscribeToDataPointEvents, so those reports are dropped here.
        /// </summary>
        private void DataPointStatusChanged(DataPoint sender)
        {
            if (!Children.Contains(sender))
                return;

            SignalPropertyChanged("Status");
            SignalPropertyChanged("ErrorText");
        }

        private void SubscribeToDataPointEvents(DataPoint dataPoint)
        {
            // Watches the point's Status expression, so a change in either of its values reaches
            // the series as one status change.
            dataPoint.SubscribeToChange(() => dataPoint.Status, DataPointStatusChanged);
            dataPoint.ValueChanged += DataPointValueChanged;
        }

        #endregion

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return _name.ToString();
        }

        #region ILocalizable Members

        public void AddLocalizationIndicesTo(System.Collections.Generic.ICollection<string> indices)
        {
            indices.Add(Name.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Going through the Name setter records the change as an undoable edit and raises its
            // property change.
            Name = new LocalizedString(Name.DefaultText, LocalizationProvider.GetLocalizationIndex((string[])null, Name.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text and drops the localization index.
            Name = new LocalizedString(Name.DefaultText);
        }

        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer receives the localized name, not the plain text.
            formatter.RenderDataSeries(Name);
        }
    }
}
