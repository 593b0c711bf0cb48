/*
 * A Popup that takes its appearance from a shared style. The static constructor loads one resource
 * dictionary for the whole type, and each instance then reads its Style from that dictionary by
 * key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObdaFen.Common.ContextHelper
{
  public class ContextHelperPopup : Popup
  {
    #region Fields

    private static ResourceDictionary mContextHelperResourceDictionary;

    #endregion

    #region Static Constructor

    static ContextHelperPopup()
    {
      mContextHelperResourceDictionary = new ResourceDictionary();
      // Setting Source loads the dictionary immediately, so a bad URI fails during type
      // initialization.
      mContextHelperResourceDictionary.Source = new Uri("/MotoSim.Common;component/ContextHelper/ContextHelperStyles.xaml", UriKind.RelativeOrAbsolute);
      return;
    }

    #endregion

    #region Constructor

    public ContextHelperPopup()
    {
      Style = (Style)mContextHelperResourceDictionary["DefaultContextHelperPopupStyle"];
      return;
    }

    #endregion
  }
}
