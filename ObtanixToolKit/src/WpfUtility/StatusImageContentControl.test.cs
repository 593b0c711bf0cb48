/*
 * NUnit fixture that creates a fresh StatusImageContentControl before each test; RequiresSTA runs
 * its test on the single-threaded apartment that WPF elements need.
 */
using System.Windows;
using System.Windows.Automation;
using NUnit.Framework;

namespace Obtanix.ToolKit.WpfUtility
{
  [TestFixture]
  public class StatusImageContentControlTest
  {
    StatusImageContentControl _contentControl;

    [SetUp]
    public void Setup()
    {
      _contentControl = new StatusImageContentControl();
    }

    [Test, RequiresSTA]
    public void TestAutomationId()
    {
    }
  }
}
