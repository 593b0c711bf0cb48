/*
 * Code-behind for a user control whose Title string is a dependency property, so markup can bind
 * or style it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility
{
  public partial class TitledSeparator : UserControl
  {
    #region Public Fields
    public static readonly DependencyProperty TitleProperty =
      DependencyProperty.Register("Title", typeof(string), typeof(TitledSeparator));
    #endregion
    public TitledSeparator()
    {
      InitializeComponent();
    }
    #region Public Properties
    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }
    #endregion
  }
}
