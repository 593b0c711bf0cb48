/*
 * Pairs an enumeration string, fixed at construction, with a panel that can be reassigned. Each
 * Panel assignment raises PropertyChanged naming Panel, even when the same panel is set again.
 */
using System;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    public class ValuePanelPairing : INotifyPropertyChanged
    {
        private SwitchablePanel _panel;

        public ValuePanelPairing(string enumeration, SwitchablePanel panel)
        {
            Enumeration = enumeration;
            _panel = panel;
        }

        public string Enumeration { get; private set; }

        public SwitchablePanel Panel
        {
            get
            {
                return _panel;
            }
            set
            {
                _panel = value;
                // Raised after the field is updated, so a listener that reads Panel sees the new
                // value.
                SignalPropertyChanged(() => Panel);
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(System.Linq.Expressions.Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
        #endregion
    }
}
