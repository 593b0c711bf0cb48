/*
 * Button that holds an event-status command descriptor and sizes its own width to fit its text,
 * exposing whether the command is a command-all.
 */
using Obtanix.Sid.Descriptors;
using System.Drawing;
using System.Windows.Forms;
using EcmSid = Obtanix.Sid.EventStatus;
using Obtanix.ToolKit.Tool.ListView;

namespace Obtanix.ToolKit.Tool.EventStatusControl
{
  internal class CommandButton : Button
  {
    public CommandButton(string buttonText, EventStatusDescriptor.CommandDescriptor commandDescriptor)
    {
      this.Text = buttonText;

      SizeF size = this.CreateGraphics().MeasureString(Text, this.Font);
      // Measured text width is rounded up, then 32 pixels of padding are added, e.g. 40.2 becomes
      // 73.
      this.Width = (int)System.Math.Ceiling(size.Width) + 32;

      this.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
      CommandDescriptor = commandDescriptor;
    }

    public EventStatusDescriptor.CommandDescriptor CommandDescriptor { get; private set; }
    public bool IsCommandAll { get { return CommandDescriptor.IsCommandAll; } }
  }
}
