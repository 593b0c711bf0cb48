/*
 * Builds two read-only displays of one settings parameter, each taken from a different settings
 * file, and marks where they differ. The outer constructor passes each parameter to
 * ParameterViewModel.Build, which picks a factory from the parameter's runtime type. That factory
 * creates a WinForms control filled from the file's document, and Initialize wraps the control in
 * an auto-scrolling Panel. When the two parameters are comparable, each side asks its factory to
 * highlight against the other side's document, so both displays get marked. The outer view model
 * then exposes the two panels, their file names and the first side's layout orientation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
  public class CompositeParameterDifferenceViewModel : DialogViewModel
  {
    #region nested class ParameterViewModel

    /// <summary>
    /// One side of the comparison: it keeps the factory that built its control, the container
    /// panel, and the document, so that the opposite side can look up the same parameter by name.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001", Justification = "It is not believed that this class requires disposal.")]
    private class ParameterViewModel
    {
      /// <summary>
      /// Stays null when BasicParameterFactory has no row type for the parameter's data type.
      /// </summary>
      private Control _parameter;
      private Panel _container;
      /// <summary>
      /// Each factory instance keeps the control it built and uses it later in
      /// HighlightDifferences, so each ParameterViewModel needs its own factory.
      /// </summary>
      private ICompositeParameterFactory _parameterFactory;

      /// <summary>
      /// The type tests run in order and the first match wins, so a parameter that is an
      /// IBasicParameter is shown as a basic row even if it also matches a later type. The settings
      /// file is passed in as the parameter document that the control reads from.
      /// </summary>
      internal static ParameterViewModel Build(IParameter parameter, SettingsFile file, String fileName)
      {
        if (parameter is IBasicParameter)
          return new ParameterViewModel((IBasicParameter)parameter, fileName, file);
        if (parameter is IArrayParameter)
          return new ParameterViewModel((IArrayParameter)parameter, fileName, file);
        if (parameter is LookupTableParameter)
          return new ParameterViewModel((LookupTableParameter)parameter, fileName, file);
        if (parameter is Obtanix.DataAccess.LogicManagerParameter)
          return new ParameterViewModel((Obtanix.DataAccess.LogicManagerParameter)parameter, fileName, file);

        // This is not caught in the outer constructor, so an unsupported type on either side stops
        // the dialog view model from being created.
        throw new Exception("Unsupported parameter type.");
      }

      private ParameterViewModel(LookupTableParameter lookupTableParam, String fileName, IParameterDocument parameterDocument)
      {
        // Only an index count of exactly 1 selects the 2D table; any other count, for example 2,
        // selects the 3D table.
        _parameterFactory = lookupTableParam.Descriptor.IndexCount != 1 ?
            (ICompositeParameterFactory)new LookupTable3DFactory() :
            (ICompositeParameterFactory)new LookupTable2DFactory();

        Initialize(lookupTableParam.Descriptor, fileName, parameterDocument);
      }

      private ParameterViewModel(IArrayParameter arrayParam, String fileName, IParameterDocument parameterDocument)
      {
        _parameterFactory = new Array1DFactory();
        Initialize(arrayParam.Descriptor, fileName, parameterDocument);
      }

      private ParameterViewModel(IBasicParameter basicParam, String fileName, IParameterDocument parameterDocument)
      {
        _parameterFactory = new BasicParameterFactory();
        Initialize(basicParam.Descriptor, fileName, parameterDocument);
      }

      private ParameterViewModel(Obtanix.DataAccess.LogicManagerParameter logicManagerParam, String fileName, IParameterDocument parameterDocument)
      {
        _parameterFactory = new LogicManagerFactory();
        Initialize(logicManagerParam.Descriptor, fileName, parameterDocument);
      }

      /// <summary>
      /// Only the 2D lookup table reports horizontal orientation; every other factory reports
      /// vertical.
      /// </summary>
      public Boolean IsHorizontalOrientation { get { return _parameterFactory.IsHorizontalOrientation; } }

      public Control Table { get { return _container; } }

      public String TableTitle { get; private set; }

      public IParameterDocument ParameterDocument { get; private set; }

      /// <summary>
      /// The factory compares its own stored control with the parameter of the same name, looked up
      /// in the other side's document.
      /// </summary>
      public void HighlightDifferences(ParameterViewModel tableViewModel)
      {
        _parameterFactory.HighlightDifferences(tableViewModel);
      }

      /// <summary>
      /// The factory must build the control first, because Enabled and the panel contents depend on
      /// it. The Panel is created even when the control is null, so Table is never null once
      /// construction finishes.
      /// </summary>
      private void Initialize(IParameterDescriptor descriptor, String fileName, IParameterDocument parameterDocument)
      {
        _parameter = _parameterFactory.Build(descriptor, parameterDocument);
        TableTitle = fileName;
        ParameterDocument = parameterDocument;

        // Enabled is set to true while the factories leave the control ReadOnly, so it stays
        // active but cannot be edited.
        if (_parameter != null)
          _parameter.Enabled = true;
        _container = new Panel();
        _container.AutoScroll = true;
        if (_parameter != null)
          _container.Controls.Add(_parameter);
      }

      #region ICompositeParameterFactory

      /// <summary>
      /// Build must run before HighlightDifferences, because every implementation that highlights
      /// reads the control it stored during Build.
      /// </summary>
      private interface ICompositeParameterFactory
      {
        Boolean IsHorizontalOrientation { get; }

        Control Build(IParameterDescriptor parameterDescriptor, IParameterDocument parameterDocument);

        void HighlightDifferences(ParameterViewModel tableViewModel);
      }

      #endregion

      #region LookupTable2DFactory

      private class LookupTable2DFactory : ICompositeParameterFactory
      {
        private LookupTable2D _table;

        public Boolean IsHorizontalOrientation { get { return true; } }

        public Control Build(IParameterDescriptor parameterDescriptor, IParameterDocument parameterDocument)
        {
          _table = new LookupTable2D((LookupTableDescriptor)parameterDescriptor);
          // Values are read from the given document, with the null polling group passed in place
          // of a polling group.
          _table.ParametersAvailable(parameterDocument, NullParameterPollingGroup.Singleton);
          _table.ReadOnly = true;

          return _table;
        }

        public void HighlightDifferences(ParameterViewModel tableViewModel)
        {
          // The other document is searched by this table's ParameterName, so the highlight only
          // works when both files use the same parameter name.
          _table.HighlightDifferences(tableViewModel.ParameterDocument.GetTableParameter(_table.ParameterName));
        }
      }

      #endregion

      #region LookupTable3DFactory

      /// <summary>
      /// Same as the 2D factory apart from the control type and its vertical orientation.
      /// </summary>
      private class LookupTable3DFactory : ICompositeParameterFactory
      {
        private LookupTable3D _table;

        public Boolean IsHorizontalOrientation { get { return false; } }

        public Control Build(IParameterDescriptor parameterDescriptor, IParameterDocument parameterDocument)
        {
          _table = new LookupTable3D((LookupTableDescriptor)parameterDescriptor);
          _table.ParametersAvailable(parameterDocument, NullParameterPollingGroup.Singleton);
          _table.ReadOnly = true;

          return _table;
        }

        public void HighlightDifferences(ParameterViewModel tableViewModel)
        {
          _table.HighlightDifferences(tableViewModel.ParameterDocument.GetTableParameter(_table.ParameterName));
        }
      }

      #endregion

      #region Array1DFactory

      private class Array1DFactory : ICompositeParameterFactory
      {
        private Array1D _array;

        public Boolean IsHorizontalOrientation { get { return false; } }

        public Control Build(IParameterDescriptor parameterDescriptor, IParameterDocument parameterDocument)
        {
          _array = new Array1D((ParameterDescriptor)parameterDescriptor);
          _array.ParametersAvailable(parameterDocument, NullParameterPollingGroup.Singleton);
          _array.ReadOnly = true;

          return _array;
        }

        public void HighlightDifferences(ParameterViewModel tableViewModel)
        {
          // Uses an array lookup instead of the table lookup that the lookup-table factories use.
          _array.HighlightDifferences(tableViewModel.ParameterDocument.GetArrayParameter(_array.ParameterName));
        }
      }

      #endregion

      #region LogicManagerFactory

      private class LogicManagerFactory : ICompositeParameterFactory
      {
        private LogicManagerConfigPanel _logicManager;
        /// <summary>
        /// The name is kept because the logic manager panel, unlike the tables, is not asked for
        /// its parameter name when highlighting.
        /// </summary>
        private ParameterName _name;

        public Boolean IsHorizontalOrientation { get { return false; } }

        public Control Build(IParameterDescriptor parameterDescriptor, IParameterDocument parameterDocument)
        {
          _name = parameterDescriptor.Name;
          ILogicManagerParameter logicManagerParameter = parameterDocument.GetLogicManagerParameter(parameterDescriptor.Name);

          _logicManager = new LogicManagerConfigPanel();
          _logicManager.Name = "_logicManagerConfigPanel";
          _logicManager.ConfigureValueDisplay(logicManagerParameter, null);
          // DelayUnits is passed for both the on-delay and the off-delay units.
          _logicManager.ConfigureDelayOnOffText(
              logicManagerParameter.Descriptor.DelayOnText,
              logicManagerParameter.Descriptor.DelayOffText, logicManagerParameter.Descriptor.DelayUnits, logicManagerParameter.Descriptor.DelayUnits);

          _logicManager.Enabled = true;
          _logicManager.ReadOnly = true;

          return _logicManager;
        }

        public void HighlightDifferences(ParameterViewModel tableViewModel)
        {
          _logicManager.HighlightDifferences(tableViewModel.ParameterDocument.GetLogicManagerParameter(_name));
        }
      }

      #endregion

      #region BasicParameterFactory

      /// <summary>
      /// Chooses a row control from the descriptor's data type: enumerated integer, string, numeric
      /// or boolean, or date-time.
      /// </summary>
      private class BasicParameterFactory : ICompositeParameterFactory
      {
        public Boolean IsHorizontalOrientation { get { return false; } }

        public Control Build(IParameterDescriptor parameterDescriptor, Obtanix.DataAccess.IParameterDocument parameterDocument)
        {
          var paramDescriptor = (ParameterDescriptor)parameterDescriptor;
          // The identifier is built from the parameter name with a null device name.
          LocalizedString toolParameterName = ApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName((DeviceName)null, paramDescriptor.Name));

          Control parameter = null;
          // Enumerated integers are tested before the general integer branch below, so they get an
          // enumeration row and not a text row.
          if (paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
          {
            parameter = new EnumerationRow(paramDescriptor, toolParameterName, false, true);
            ((EnumerationRow)parameter).UnitsText = new LocalizedString(paramDescriptor.Units);
            ((EnumerationRow)parameter).ParametersAvailable(parameterDocument, NullParameterPollingGroup.Singleton);
          }
          else if (paramDescriptor.DataTypeDescriptor is StringDescriptor)
          {
            parameter = new StringRow();
            ((StringRow)parameter).ParameterName = paramDescriptor.Name;
            ((StringRow)parameter).Identifier = toolParameterName;
            ((StringRow)parameter).UpdateContinuously = false;
            ((StringRow)parameter).ReadOnly = true;
            ((StringRow)parameter).ParametersAvailable(parameterDocument, NullParameterPollingGroup.Singleton);
          }
          else if (paramDescriptor.DataTypeDescriptor is Sid.Descriptors.IntegerDescriptor ||
              paramDescriptor.DataTypeDescriptor is FloatDescriptor ||
              paramDescriptor.DataTypeDescriptor is FixedRealDescriptor ||
              paramDescriptor.DataTypeDescriptor is BooleanDescriptor)
          {
            parameter = new TextRow();
            ((TextRow)parameter).ParameterName = paramDescriptor.Name;
            ((TextRow)parameter).Identifier = toolParameterName;
            ((TextRow)parameter).UnitsText = new LocalizedString(paramDescriptor.Units);
            ((TextRow)parameter).UpdateContinuously = false;
            ((TextRow)parameter).ReadOnly = true;
            ((TextRow)parameter).ValueComponentLeftEdge = ((TextRow)parameter).PreferredValueComponentLeftEdge;
            ((TextRow)parameter).NumberFormat = ApplicationProperties.Singleton.DecimalPrecision;
            ((TextRow)parameter).ParametersAvailable(parameterDocument, NullParameterPollingGroup.Singleton);
            ((TextRow)parameter).IsBooleanDataType = paramDescriptor.DataTypeDescriptor is BooleanDescriptor;
          }
          else if (paramDescriptor.DataTypeDescriptor is WgTimeDescriptor)
          {
            // Only the DateTime kind of WgTime gets a row; any other kind leaves parameter null.
            if (((WgTimeDescriptor)paramDescriptor.DataTypeDescriptor).Type == WgTimeDescriptor.WgTimeType.DateTime)
            {
              parameter = new DateTimeRow();
              ((DateTimeRow)parameter).ParameterName = paramDescriptor.Name;
              ((DateTimeRow)parameter).Identifier = toolParameterName;
              ((DateTimeRow)parameter).UpdateContinuously = false;
              ((DateTimeRow)parameter).ReadOnly = true;
              ((DateTimeRow)parameter).ParametersAvailable(parameterDocument, NullParameterPollingGroup.Singleton);
            }
          }

          // May return null; Initialize then leaves the panel empty.
          return parameter;
        }

        /// <summary>
        /// This does nothing, so basic parameters are shown without any highlighted differences.
        /// </summary>
        public void HighlightDifferences(ParameterViewModel tableViewModel)
        {
        }
      }

      #endregion
    }

    #endregion

    private readonly CompositeParameterDifferenceViewModel.ParameterViewModel _parameter1ViewModel;
    private readonly CompositeParameterDifferenceViewModel.ParameterViewModel _parameter2ViewModel;

    /// <summary>
    /// Both sides are built before the comparison, so an unsupported type throws before any
    /// highlighting happens.
    /// </summary>
    public CompositeParameterDifferenceViewModel(Window view, Window owner, IParameter parameter1, SettingsFile file1, String file1Name, IParameter parameter2, SettingsFile file2, String file2Name) :
        base(view, owner)
    {
      _parameter1ViewModel = ParameterViewModel.Build(parameter1, file1, file1Name);
      _parameter2ViewModel = ParameterViewModel.Build(parameter2, file2, file2Name);

      // Highlighting runs in both directions so that each side marks its own control; parameters
      // that are not comparable are shown unmarked.
      if (parameter1.IsComparableTo(parameter2))
      {
        _parameter1ViewModel.HighlightDifferences(_parameter2ViewModel);
        _parameter2ViewModel.HighlightDifferences(_parameter1ViewModel);
      }
    }

    /// <summary>
    /// The layout orientation comes from the first side only.
    /// </summary>
    public Boolean IsHorizontalOrientation { get { return _parameter1ViewModel.IsHorizontalOrientation; } }

    /// <summary>
    /// Each of these returns the auto-scrolling container panel, not the parameter control itself.
    /// </summary>
    public Control Table1 { get { return _parameter1ViewModel.Table; } }
    public Control Table2 { get { return _parameter2ViewModel.Table; } }

    public String Table1Name { get { return _parameter1ViewModel.TableTitle; } }
    public String Table2Name { get { return _parameter2ViewModel.TableTitle; } }
  }
}
