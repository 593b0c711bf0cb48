/*
 * Code-behind for a search input control. It exposes its search text, a search command, a clear
 * command and a clear-button visibility flag as dependency properties, so a view model can bind to
 * them. Pressing Enter in the inner text box runs the bound search command with a null parameter.
 * SetFocus moves keyboard focus into the templated text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility
{
  public partial class SearchBox
  {
    #region Public Fields
    public static readonly DependencyProperty SearchCriteriaProperty =
      DependencyProperty.Register("SearchCriteria", typeof(string), typeof(SearchBox));
    public static readonly DependencyProperty SearchCommandProperty =
      DependencyProperty.Register("SearchCommand", typeof(ICommand), typeof(SearchBox));
    public static readonly DependencyProperty ClearTextCommandProperty =
      DependencyProperty.Register("ClearTextCommand", typeof(ICommand), typeof(SearchBox));
    public static readonly DependencyProperty ShowClearSearchButtonProperty =
      DependencyProperty.Register("ShowClearSearchButton", typeof(bool), typeof(SearchBox));
    #endregion

    public SearchBox()
    {
      InitializeComponent();
    }

    #region Public Properties
    public string SearchCriteria
    {
      get { return (string)GetValue(SearchCriteriaProperty); }
      set { SetValue(SearchCriteriaProperty, value); }
    }
    public ICommand SearchCommand
    {
      get { return (ICommand)GetValue(SearchCommandProperty); }
      set { SetValue(SearchCommandProperty, value); }
    }
    public ICommand ClearTextCommand
    {
      get { return (ICommand)GetValue(ClearTextCommandProperty); }
      set { SetValue(ClearTextCommandProperty, value); }
    }
    public bool ShowClearSearchButton
    {
      get { return (bool)GetValue(ShowClearSearchButtonProperty); }
      set { SetValue(ShowClearSearchButtonProperty, value); }
    }
    #endregion

    /// <summary>
    /// Handles KeyUp from the inner text box, so it fires on key release. It calls SearchCommand
    /// with no parameter, so a command must be bound before Enter is pressed.
    /// </summary>
    void TextBox_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter || e.Key == Key.Return)
        SearchCommand.Execute(null);
    }

    /// <summary>
    /// Looks up the text box by name in the applied control template. It works only after the
    /// template has been applied and contains an element named _searchTextBox.
    /// </summary>
    public void SetFocus()
    {
      TextBox searchTextBox = (TextBox)Template.FindName("_searchTextBox", this);
      searchTextBox.Focus();
    }
  }
}
