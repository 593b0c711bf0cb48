/*
 * Difference between two composite parameter values that can show itself in a modal comparison
 * window owned by the window given at construction.
 */
using Obtanix.DataAccess;
using Obtanix.Settings;
using System.Windows;

namespace Obtanix.ToolKit.Settings
{
    public class CompositeSettingsValueDifference : CompositeValueDifference
    {
        private readonly Window _owner;

        public CompositeSettingsValueDifference(IParameter targetParameter, IParameter originalParameter, Window owner) : base(targetParameter, originalParameter)
        {
            _owner = owner;
        }

        public void ShowParameterDifferenceWindow(SettingsFile file1, SettingsFile file2, string file1Name, string file2Name)
        {
            // The target parameter is paired with the first file and its name, and the original
            // parameter with the second; ShowDialog blocks until the window closes.
            new CompositeParameterDifferenceViewModel(
                    new CompositeParameterDifferenceView(), 
                    _owner, 
                    TargetParameter,
                    file1, file1Name, 
                    OriginalParameter, 
                    file2, file2Name
                    ).ShowDialog();
        }
    }
}
