/*
 * Content control that shows an icon for a StatusImage value. It takes the Error and Lock icons
 * from a merged resource dictionary and clears its content for any other value. It owns one
 * automation peer, whose automation id is set from the current image whenever UI Automation asks
 * for it, so automation clients can tell which icon is shown.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Obtanix.ToolKit.WpfUtility
{
  public class StatusImageContentControl : ContentControl
  {
    readonly StatusImageContentControlAutomationPeer _automationPeer;

    public static readonly DependencyProperty ImageProperty =
      DependencyProperty.Register("Image", typeof(StatusImage), typeof(StatusImageContentControl), new PropertyMetadata(SetProperImage));

    public StatusImageContentControl()
    {
      // Each instance loads the image dictionary and merges it into its own Resources, so the
      // ErrorIcon and LockIcon keys resolve through control.Resources.
      var resources = new ResourceDictionary();
      resources.Source = new Uri("/ToolKit;component/WpfUtility/Resources/Images.xaml", UriKind.RelativeOrAbsolute);
      Resources.MergedDictionaries.Add(resources);

      // The peer is created once and returned from OnCreateAutomationPeer, so SetProperImage
      // invalidates the same peer that automation clients see.
      _automationPeer = new StatusImageContentControlAutomationPeer(this);
    }

    public StatusImage Image
    {
      get { return (StatusImage)GetValue(ImageProperty); }
      set { SetValue(ImageProperty, value); }
    }

    static void SetProperImage(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      StatusImageContentControl control = d as StatusImageContentControl;
      object newImage = e.NewValue;

      // A value that is not a StatusImage falls back to the enum's default value and is switched
      // on like any other value.
      switch (newImage is StatusImage
        ? (StatusImage)newImage
        : default(StatusImage))
      {
        case StatusImage.Error:
          control.Content = control.Resources["ErrorIcon"];
          break;
        case StatusImage.Lock:
          control.Content = control.Resources["LockIcon"];
          break;
        default:
          control.Content = null;
          break;
      }
      // Invalidating the peer makes automation re-query its properties, including the id chosen in
      // GetAutomationIdCore.
      control._automationPeer.InvalidatePeer();
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return _automationPeer;
    }
  }

  class StatusImageContentControlAutomationPeer : FrameworkElementAutomationPeer
  {
    readonly StatusImageContentControl _owner;

    public StatusImageContentControlAutomationPeer(StatusImageContentControl owner) : base(owner)
    {
      _owner = owner;
    }

    protected override string GetAutomationIdCore()
    {
      // Writes _errorImage, _lockImage or _noImage onto the owner's AutomationId, then lets the
      // base read it back, so the reported id tracks the current Image.
      switch (_owner.Image)
      {
        case StatusImage.Error:
          AutomationProperties.SetAutomationId(_owner, "_errorImage");
          break;
        case StatusImage.Lock:
          AutomationProperties.SetAutomationId(_owner, "_lockImage");
          break;
        default:
          AutomationProperties.SetAutomationId(_owner, "_noImage");
          break;
      }

      return base.GetAutomationIdCore();
    }
  }
}
