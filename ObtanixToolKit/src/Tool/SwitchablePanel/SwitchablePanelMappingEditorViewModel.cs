/*
 * Backs the mapping editor dialog by turning a value-to-panel dictionary into a list of editable
 * ValuePanelPairing rows, one per key. The dialog binds to that list, to the selected row and to
 * the panels the provider offers. When the dialog is approved, the caller reads PanelMapping,
 * which rebuilds a fresh dictionary from the rows as they are at that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    public class SwitchablePanelMappingEditorViewModel : DialogViewModel, INotifyPropertyChanged
    {
        #region Member Fields

        private ValuePanelPairing _selectedValuePanelPairing;
        private readonly ISwitchablePanelsProvider _panelsProvider;

        #endregion Member Fields

        #region Constructors

        /// <summary>
        /// Both constructors store the provider and parameter name before Initialize, which raises
        /// change notifications while building the rows.
        /// </summary>
        public SwitchablePanelMappingEditorViewModel(Window view, IUserInteraction userInteraction, Dictionary<string, SwitchablePanel> panelMapping, ISwitchablePanelsProvider panelsProvider, string parameterName)
            : base(view, userInteraction, true)
        {
            _panelsProvider = panelsProvider;
            ParameterName = parameterName;
            Initialize(panelMapping);
        }

        /// <summary>
        /// Same setup as the constructor above, with an owner window passed to the base instead of
        /// a user-interaction service and flag.
        /// </summary>
        public SwitchablePanelMappingEditorViewModel(Window view, Window owner, Dictionary<string, SwitchablePanel> panelMapping, ISwitchablePanelsProvider panelsProvider, string parameterName)
            : base(view, owner)
        {
            _panelsProvider = panelsProvider;
            ParameterName = parameterName;
            Initialize(panelMapping);
        }

        #endregion Constructors

        #region Properties

        public List<ValuePanelPairing> ValuePanelPairingList { get; private set; }

        public ValuePanelPairing SelectedValuePanelPairing
        {
            get { return _selectedValuePanelPairing; }
            set
            {
                _selectedValuePanelPairing = value;
                SignalPropertyChanged(() => SelectedValuePanelPairing);
            }
        }

        /// <summary>
        /// Comes straight from the provider on each read, so the dialog offers whatever panels the
        /// provider holds at that moment.
        /// </summary>
        public List<SwitchablePanel> Panels
        {
            get
            {
                return _panelsProvider.Panels;
            }
        }

        public string ParameterName { get; private set;}

        /// <summary>
        /// Keys come from each row's Enumeration, so the rows built in Initialize give back one key
        /// per original key; two rows sharing an Enumeration would make Add throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<string, SwitchablePanel> PanelMapping
        {
            get
            {
                Dictionary<string, SwitchablePanel> dictionary = new Dictionary<string, SwitchablePanel>();
                foreach (ValuePanelPairing valPair in ValuePanelPairingList)
                {
                    dictionary.Add(valPair.Enumeration, valPair.Panel);
                }
                return dictionary;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Copies the selected row's panel into every row, the selected one included; for example,
        /// if the selected row maps "High" to panel P, every value then maps to P. With nothing
        /// selected, nothing changes.
        /// </summary>
        public void MapAllValues()
        {
            if (SelectedValuePanelPairing == null) return;
            foreach (ValuePanelPairing valPair in ValuePanelPairingList)
            {
                valPair.Panel = SelectedValuePanelPairing.Panel;
            }
            SignalPropertyChanged(() => ValuePanelPairingList);
        }

        /// <summary>
        /// True exactly when MapAllValues would change something, that is, whenever a row is
        /// selected.
        /// </summary>
        public bool CanMapAllValues()
        {
            return SelectedValuePanelPairing != null;
        }
        #endregion Methods

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event Handling

        #region Private Methods

        private void Initialize(Dictionary<string, SwitchablePanel> panelMapping)
        {
            // Rows follow the dictionary's enumeration order, and each row starts with the panel
            // currently mapped to its key.
            ValuePanelPairingList = new List<ValuePanelPairing>();
            foreach(KeyValuePair<string, SwitchablePanel> keyValPair in panelMapping)
            {
                ValuePanelPairingList.Add(new ValuePanelPairing(keyValPair.Key, keyValPair.Value));
            }
            // The view got its data context in the base constructor, so the list is announced
            // before the selection is set.
            SignalPropertyChanged(() => ValuePanelPairingList);
            // The first row is preselected, so the mapping must hold at least one entry; an empty
            // one makes the indexer throw ArgumentOutOfRangeException.
            SelectedValuePanelPairing = ValuePanelPairingList[0];
        }

        /// <summary>
        /// The lambda names the changed property, for example () =&gt; SelectedValuePanelPairing,
        /// and is passed with the PropertyChanged event to the Notify helper.
        /// </summary>
        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        #endregion Private Methods
    }
}
