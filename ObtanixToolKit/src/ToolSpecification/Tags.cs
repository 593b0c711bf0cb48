/*
 * Holds the fixed text names for the parts of a tool specification. The first region names each
 * kind of node: the tool, its views and pages, and every control type. The second names the
 * attributes each kind carries, and a last group names the parts of a map from parameter value to
 * visibility. Every member is a compile-time string constant, so there is no state and no call
 * order. Code using a constant gets its text built in when that code is compiled, so a changed
 * value takes effect only once that code is rebuilt.
 */
namespace Obtanix.ToolKit.ToolSpecification
{  
    /// <summary>
    /// Being static, the class can't be instantiated. Being internal, it is visible only inside its
    /// own assembly, plus any assembly granted access to internals. It holds nothing but constants.
    /// </summary>
    internal static class Tags
    {
        #region Section Tags

        /// <summary>
        /// A constant's text can differ from its identifier: NodeTool holds "ServiceTool",
        /// NodeToolKitImagePanel holds "ImagePanel" and NodeGaugePanel holds "RoundGauge". Users of
        /// a constant only ever see its string value, so renaming an identifier leaves the text
        /// alone, while editing a value changes the text for every user at once.
        /// </summary>
        public const string NodeTool = "ServiceTool";
        public const string NodeOnlineView = "OnlineView";
        public const string NodeSettingsView = "SettingsView";
        public const string NodePage = "Page";

        public const string NodeTextRow = "TextRow";
        public const string NodeNumerivView = "NumericView";
        public const string NodeEnumerationRow = "EnumerationRow";
        public const string NodeSwitchablePanelView = "SwitchablePanelView";
        public const string NodeCheckboxRow = "CheckBoxRow";
        public const string NodeLedRow = "LedRow";
        public const string NodeLookupTable2D = "LookupTable2D";
        public const string NodeTrendChart = "TrendChart";
        public const string NodeBarChart = "BarChart";
        public const string NodeParameterGroup = "ParameterGroup";
        public const string NodeToolLabel = "ToolLabel";
        public const string NodeStaticImage = "StaticImage";
        public const string NodeFunctionButton = "FunctionButton";
        public const string NodeToggleButton = "ToggleButton";
        public const string NodeMomentaryButton = "MomentaryButton";
        public const string NodeNavigationButton = "NavigationButton";
        public const string NodeOfflineEditorButton = "OfflineEditorButton";
        public const string NodeRunButton = "RunButton";
        public const string NodeToolPropertiesPanel = "ToolPropertiesPanel";
        public const string NodeEventStatusControl = "EventStatusControl";
        public const string NodeLogicManager = "LogicManager";
        public const string NodeToolKitImagePanel = "ImagePanel";
        public const string NodeGaugePanel = "RoundGauge";
        public const string NodePlot = "Plot";
        public const string NodeSwitchablePanel = "SwitchablePanel";
        public const string NodeLookupTable3D = "LookupTable3D";
        public const string NodeArray1D = "Array1D";
        public const string NodeStringRow = "StringRow";
        public const string NodeDeviceApplication = "DeviceApplication";
        public const string NodePageVisConfiguration = "PageVisibilityConfiguration";
        public const string NodeXYChart = "XYChart";
        public const string NodeDataSeries = "DataSerie";
        public const string NodeDataPoint = "DataPoint";
        public const string NodeUnsupportedControl = "UnsupportedControl";

        #endregion

        #region Attribute Tags

        /// <summary>
        /// These attributes belong to the tool node above. The text "Name" is held by many separate
        /// constants: tool, view, page, device application, switchable panel, data series,
        /// parameter group, function and event status column. Each is its own constant, so changing
        /// one leaves the others at "Name".
        /// </summary>
        public const string AttrToolName = "Name";
        public const string AttrToolVersion = "Version";
        public const string AttrToolDescription = "Description";
        public const string AttrToolHelpFileName = "HelpFileName";
        public const string AttrToolHideHomePage = "HideHomePage";
        public const string AttrToolShowPropsOnHomePage = "ShowPropertiesOnHomePage";

        public const string AttrViewName = "Name";

        public const string AttrPageName = "Name";
        public const string AttrPageIndex = "Index";

        /// <summary>
        /// From here down to ReverseLogic the attribute constants carry no control prefix, unlike
        /// the per-control groups that follow. Min, max, multiplier and the rest name attributes
        /// only; no value type or range is set here.
        /// </summary>
        public const string AttrSidParamName = "SidParamName";
        public const string AttrSpecification = "Specification";
        public const string AttrIdentifier = "Identifier";
        public const string AttrDescription = "Description";
        public const string AttrUpdateContinuously = "UpdateContinuously";

        public const string AttrLocation = "Location";
        public const string AttrSize = "Size";
        public const string AttrReadOnly = "ReadOnly";
        public const string AttrIsShared = "IsShared";
        public const string AttrTabIndex = "TabIndex";
        public const string AttrFontSize = "FontSize";
        public const string AttrFontStyle = "FontStyle";
        public const string AttrHighlightColor = "HighlightColor";
        public const string AttrNumberFormat = "NumberFormat";
        public const string AttrUnits = "Units";
        public const string AttrMinValue = "MinValue";
        public const string AttrMaxValue = "MaxValue";
        public const string AttrMultiplier = "Multiplier";
        public const string AttrReverseLogic = "ReverseLogic";

        /// <summary>
        /// Device application attributes reuse the texts "Name", "Specification" and "Identifier"
        /// through their own constants. Its description attribute is "ApplicationDescription", not
        /// the general "Description", so the two constants can't be swapped.
        /// </summary>
        public const string AttrDeviceApplicationName = "Name";
        public const string AttrDeviceApplicationSpecification = "Specification";
        public const string AttrDeviceApplicationDescription = "ApplicationDescription";
        public const string AttrDeviceApplicationIdentifier = "Identifier";

        public const string AttrLedRowTrueColor = "TrueColor";
        public const string AttrLedRowFalseColor = "FalseColor";

        public const string AttrEnumerationRowControlType = "ControlType";

        /// <summary>
        /// Text rows give their fast and slow steps as percentage attributes. Numeric views instead
        /// carry the AllowFastIncrement and AllowSlowIncrement attributes, so each control kind has
        /// its own pair.
        /// </summary>
        public const string AttrTextRowShowUpDownButtons = "ShowUpDownButtons";
        public const string AttrTextRowFastIncrementPercentage = "FastIncrementPercentage";
        public const string AttrTextRowSlowIncrementPercentage = "SlowIncrementPercentage";
        public const string AttrNumericViewAllowFastIncrement = "AllowFastIncrement";
        public const string AttrNumericViewAllowSlowIncrement = "AllowSlowIncrement";

        /// <summary>
        /// A switchable panel carries its default and else panel names as attributes. Each mapping
        /// is a separate "PanelMapping" node holding a "ParamValue" and a "PanelName". Image panel
        /// mappings use the same "ParamValue" text through their own constant,
        /// AttrToolKitImagePanelImageValue.
        /// </summary>
        public const string AttrSwitchablePanelDefaultPanelName = "DefaultPanelName";
        public const string AttrSwitchablePanelElsePanelName = "ElsePanelName";
        public const string AttrSwitchablePanelName = "Name";
        public const string NodeSwitchablePanelMapping = "PanelMapping";
        public const string AttrSwitchablePanelMappingValue = "ParamValue";
        public const string AttrSwitchablePanelMappingPanelName = "PanelName";

        public const string AttrXYChartTitle = "Title";

        public const string AttrDataSeriesName = "Name";

        public const string AttrDataPointXValue = "HorizontalValue";
        public const string AttrDataPointYValue = "VerticalValue";

        /// <summary>
        /// The IndexLabel group and the Output group have no 2D or 3D marker in their names. The 3D
        /// table adds separate horizontal and vertical index groups, each with a label, number
        /// format, units and continuous-update flag.
        /// </summary>
        public const string AttrLookupTableIsRangeIndexing = "IsRangeIndexing";

        public const string AttrLookupTableIndexLabel = "IndexLabel";
        public const string AttrLookupTableIndexNumberFormat = "IndexNumberFormat";
        public const string AttrLookupTableIndexUnits = "IndexUnits";
        public const string AttrLookupTableUpdateIndexContinuously = "UpdateIndexContinuously";

        public const string AttrLookupTableOutputLabel = "OutputLabel";
        public const string AttrLookupTableOutputNumberFormat = "OutputNumberFormat";
        public const string AttrLookupTableOutputUnits = "OutputUnits";
        public const string AttrLookupTableUpdateOutputContinuously = "UpdateOutputContinuously";

        public const string AttrLookupTable3DHorizontalIndexLabel = "HorizontalIndexLabel";
        public const string AttrLookupTable3DHorizontalIndexNumberFormat = "HorizontalIndexNumberFormat";
        public const string AttrLookupTable3DHorizontalIndexUnits = "HorizontalIndexUnits";
        public const string AttrLookupTable3DUpdateHorizontalIndexContinuously = "UpdateHorizontalIndexContinuously";

        public const string AttrLookupTable3DVerticalIndexLabel = "VerticalIndexLabel";
        public const string AttrLookupTable3DVerticalIndexNumberFormat = "VerticalIndexNumberFormat";
        public const string AttrLookupTable3DVerticalIndexUnits = "VerticalIndexUnits";
        public const string AttrLookupTable3DUpdateVerticalIndexContinuously = "UpdateVerticalIndexContinuously";

        /// <summary>
        /// Bars and thresholds are child node names under a bar chart, even though they sit in the
        /// attribute region. Threshold and reference line attributes share the texts "Type",
        /// "ConstantValue" and "LineColor", but through separate constants.
        /// </summary>
        public const string NodeBarChartBar = "Bar";
        public const string NodeBarChartThreshold = "Threshold";

        public const string AttrBarChartLabel = "Label";
        public const string AttrBarChartTitle = "Title";
        public const string AttrBarChartBarColor = "BarColor";
        public const string AttrBarChartDisplayChartValues = "DisplayChartValues";
        public const string AttrBarChartGridAxisTitle = "GridAxisTitle";
        public const string AttrBarChartHighValue = "HighValue";
        public const string AttrBarChartLowValue = "LowValue";
        public const string AttrBarChartMajorGrid = "MajorGrid";
        public const string AttrBarChartMinorGrid = "MinorGrid";
        public const string AttrBarChartOrientation = "Orientation";
        public const string AttrBarChartParameterNameAxisTitle = "ParameterNameGridAxisTitle";
        public const string AttrBarChartLineColor = "LineColor";
        public const string AttrBarChartAboveColor = "AboveColor";
        public const string AttrBarChartConstantValue = "ConstantValue";
        public const string AttrBarChartThresholdType = "Type";
        public const string AttrBarChartThresholdDisplayType = "DisplayType";

        /// <summary>
        /// The buffered editing panel's node name is declared in the attribute region. Its title
        /// constant, which holds "Title", has no Attr prefix.
        /// </summary>
        public const string NodeBufferedEditingPanel = "BufferedEditingPanel";
        public const string BufferedEditingPanelTitle = "Title";

        public const string NodeReferenceLine = "ReferenceLine";
        public const string AttrReferenceLineType = "Type";
        public const string AttrReferenceLineConstantValue = "ConstantValue";
        public const string AttrReferenceLineLineColor = "LineColor";

        /// <summary>
        /// A trend chart is described by a sample rate, a time span, a legend height and a plotting
        /// style. Each of its plots then has a label, a color and scale settings, where AutoScale
        /// sits alongside explicit ScaleLow and ScaleHigh.
        /// </summary>
        public const string AttrTrendChartSampleRate = "SampleRate";
        public const string AttrTrendChartTimeSpan = "TimeSpan";
        public const string AttrTrendChartLegendHeight = "LegendHeight";
        public const string AttrTrendChartPlottingStyle = "PlottingStyle";
        
        public const string AttrPlotLabel = "Label";
        public const string AttrPlotColor = "Color";
        public const string AttrPlotAutoScale = "AutoScale";
        public const string AttrPlotScaleLow = "ScaleLow";
        public const string AttrPlotScaleHigh = "ScaleHigh";
        public const string AttrPlotShowSamples = "ShowSamples";

        public const string AttrParameterGroupName = "Name";
        public const string AttrParameterGroupShowRightSeparator = "ShowRightSeparator";
        
        /// <summary>
        /// Tool label text has separate attributes for direction, trimming, format and alignment,
        /// so each can be set on its own.
        /// </summary>
        public const string AttrToolLabelText = "Text";
        public const string AttrToolLabelTextDirection = "TextDirection";
        public const string AttrToolLabelTextTrimming = "TextTrimming";
        public const string AttrToolLabelTextFormat = "TextFormat";
        public const string AttrToolLabelTextAlign = "TextAlign";

        public const string AttrGaugePanelNeedleColor = "NeedleColor";
        public const string AttrGaugePanelSweepColor = "SweepColor";
        
        public const string AttrFunctionName = "Name";
        public const string AttrConfMessage = "ConfirmationMessage";

        /// <summary>
        /// These four attributes describe a button with one state. Toggle buttons below replace
        /// each of them with a False and a True pair for text, button color, text color and image
        /// name.
        /// </summary>
        public const string AttrButtonText = "ButtonText";
        public const string AttrButtonColor = "ButtonColor";
        public const string AttrButtonTextColor = "TextColor";
        public const string AttrButtonImageName = "ImageName";

        public const string AttrToogleButtonFalseText = "FalseText";
        public const string AttrToogleButtonTrueText = "TrueText";
        public const string AttrToogleButtonFalseButtonColor = "FalseButtonColor";
        public const string AttrToogleButtonTrueButtonColor = "TrueButtonColor";
        public const string AttrToogleButtonFalseTextColor = "FalseTextColor";
        public const string AttrToogleButtonTrueTextColor = "TrueTextColor";
        public const string AttrToogleButtonFalseImageName = "FalseImageName";
        public const string AttrToogleButtonTrueImageName = "TrueImageName";
        
        /// <summary>
        /// The properties panel takes only a dock style attribute.
        /// </summary>
        public const string AttrToolPropertiesDockStyle = "DockStyle";

        /// <summary>
        /// An image panel lists "ImageMapping" child nodes, each pairing a "ParamValue" with an
        /// "ImageName". "ElseImageName" is the fallback attribute on the panel itself.
        /// </summary>
        public const string NodeToolKitImagePanelImageMapping = "ImageMapping";
        public const string AttrToolKitImagePanelElseImageName = "ElseImageName";
        public const string AttrToolKitImagePanelImageValue = "ParamValue";
        public const string AttrToolKitImagePanelImageName = "ImageName";

        /// <summary>
        /// Event status columns are "Column" child nodes, each with a name, header text, width and
        /// visibility flag.
        /// </summary>
        public const string NodeEventStatusColumn = "Column";
        public const string AttrEventStatusColumnName = "Name";
        public const string AttrEventStatusColumnHeaderText = "HeaderText";
        public const string AttrEventStatusColumnWidth = "Width";
        public const string AttrEventStatusColumnVisible = "Visible";

        /// <summary>
        /// The logic manager shares the "Title" text with bar charts, XY charts and the buffered
        /// editing panel. It shares "ShowRightSeparator" with parameter groups.
        /// </summary>
        public const string AttrLogicManagerTitle = "Title";
        public const string AttrLogicManagerDelayOffText = "DelayOffText";
        public const string AttrLogicManagerDelayOffUnits = "DelayOffUnits";
        public const string AttrLogicManagerDelayOnText = "DelayOnText";
        public const string AttrLogicManagerDelayOnUnits = "DelayOnUnits";
        public const string AttrLogicManagerShowRightSeparator = "ShowRightSeparator";

        /// <summary>
        /// A navigation button names its target page with "PageIndex", which differs from the
        /// "Index" attribute a page uses for itself.
        /// </summary>
        public const string AttrNavigationButtonPageIndex = "PageIndex";

        /// <summary>
        /// AttrOfflineEditorButtonSVIndex holds the text "SettingsViewIndex". The button also
        /// carries a page mapping, an editor title and a default page.
        /// </summary>
        public const string AttrOfflineEditorButtonPageMapping = "PageMapping";
        public const string AttrOfflineEditorButtonEditorTitle = "EditorTitle";
        public const string AttrOfflineEditorButtonDefaultPage = "DefaultPage";
        public const string AttrOfflineEditorButtonSVIndex = "SettingsViewIndex";

        /// <summary>
        /// A run button stores a command and its arguments as two separate attributes.
        /// </summary>
        public const string AttrRunButtonCommand = "Command";
        public const string AttrRunButtonCommandArguments = "CommandArguments";

        /// <summary>
        /// An unsupported control records its kind in a "Type" attribute. That text is also held by
        /// the bar chart threshold and reference line type constants.
        /// </summary>
        public const string AttrUnsupportedControlType = "Type";

        #endregion

        #region misc

        /// <summary>
        /// These names describe a visibility map, which pairs a parameter "Value" with an
        /// "IsVisible" flag. The map's name text is exactly as written in the constant, so any edit
        /// changes what every user of it gets.
        /// </summary>
        public const string ValueVisibilityMap = "ParameterValueToVisibilty";
        public const string VisibilityParameterValue = "Value";
        public const string Visibility = "IsVisible";
        #endregion misc
    }
}
