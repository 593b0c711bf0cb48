/*
 * A property-grid drop-down editor for SerializableColor values. It paints a color swatch and
 * hosts a WPF ThemedColorPicker in an ElementHost. Each color change is written at once to every
 * selected object by reflection, and the final color is returned when the drop-down closes.
 * Selected Nodes get StartPreviewPropertyChanged before the drop-down opens and
 * EndPreviewPropertyChanged after it closes. A SystemColorName attribute on the property allows
 * system colors.
 */
namespace Obtanix.ToolKit.Design
{
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Drawing;
   using System.Drawing.Design;
   using System.Windows.Forms.Design;
   using System.Windows.Forms.Integration;
   using Obtanix.ToolKit.ColorRepresentations;
   using Obtanix.ToolKit.Gradients;
   using Obtanix.ToolKit.ToolGraph;
   using Obtanix.ToolKit.WpfUtility.ColorPicker;

   public class SerializableColorEditor : UITypeEditor
   {
      /// <summary>
      /// Kept as a field so the ColorSelected handler can close the drop-down.
      /// </summary>
      private IWindowsFormsEditorService _editorService;
      /// <summary>
      /// One host is reused across edits. CreateColorPicker replaces its child each time.
      /// </summary>
      private ElementHost _host = new ElementHost();

      public override void PaintValue(PaintValueEventArgs e)
      {
         // A null value paints nothing. Any other value must be a SerializableColor, or the cast
         // throws.
         if (e.Value == null) { return; }
         var color = ((SerializableColor)e.Value).DrawingColor;

         using (var brush = new SolidBrush(color))
         {
            e.Graphics.FillRectangle(brush, e.Bounds);
         }
      }

      public override bool GetPaintValueSupported(ITypeDescriptorContext context)
      {
         return true;
      }

      public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
      {
         // Without a context, an instance or a provider, the value is returned unchanged.
         if (context != null && context.Instance != null && provider != null)
         {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (_editorService != null)
            {
               var selectedObjects = new List<object>();
               // A property grid with several objects selected supplies them as an array. A single
               // object is wrapped in the list so both cases share the loops below.
               if (context.Instance.GetType().IsArray)
               {
                  selectedObjects.AddRange((object[])context.Instance);
               }
               else
               {
                  selectedObjects.Add(context.Instance);
               }

               SystemColorNameAttribute systemColor =
                   (SystemColorNameAttribute)context.PropertyDescriptor.Attributes[typeof(SystemColorNameAttribute)];
               ThemedColorPicker colorPicker = CreateColorPicker((SerializableColor)value, systemColor != null);
               colorPicker.ColorSelected += delegate(System.Windows.Media.Color color)
               {
                  _editorService?.CloseDropDown();
               };
               colorPicker.CurrentColorChanged += delegate(System.Windows.Media.Color color)
               {
                  foreach (var obj in selectedObjects)
                  {
                     // The property is looked up on each object's runtime type by the descriptor's
                     // name, and every change creates a new SerializableColor. An object without
                     // that property makes GetProperty return null, and this line throws.
                     obj.GetType().GetProperty(context.PropertyDescriptor.Name).SetValue(obj, new SerializableColor(color));
                  }
               };

               // Only the first object's type is tested. When it is a Node, every selected object
               // that is a Node gets the preview.
               if (selectedObjects[0] is Node)
               {
                  foreach (var obj in selectedObjects)
                  {
                     (obj as Node)?.StartPreviewPropertyChanged();
                  }
               }

               if (systemColor != null)
               {
                  colorPicker.SystemColor = SerializableColor.FromKnownColor(systemColor.Color);
               }

               // DropDownControl does not return until the drop-down closes, either through
               // CloseDropDown in ColorSelected or by being dismissed.
               _editorService.DropDownControl(_host);
               // the changes will show when the control propertyValueEventHandler invokes.  We do not need to do anything here.

               System.Windows.Media.Color wpfColor = colorPicker.SelectedColor;
               // The selected color is read before the picker is disposed.
               colorPicker.Dispose();
               if (colorPicker.IsSystemColorSelected)
               {
                  // When a system color is chosen, the value is rebuilt from the attribute's known
                  // color rather than the picked WPF color, so it stays a known color.
                  value = SerializableColor.FromKnownColor(systemColor.Color);
               }
               else
               {
                  value = new SerializableColor(wpfColor);
               }

               // The preview ends only after the final value is computed.
               if (selectedObjects[0] is Node)
               {
                  foreach (var obj in selectedObjects)
                  {
                     (obj as Node)?.EndPreviewPropertyChanged();
                  }
               }
            }
         }

         return value;
      }

      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         if (context != null && context.Instance != null)
         {
            // A drop-down is offered only when there is an instance to edit. Otherwise the base
            // edit style applies.
            return UITypeEditorEditStyle.DropDown;
         }
         return base.GetEditStyle(context);
      }

      private ThemedColorPicker CreateColorPicker(SerializableColor color, bool systemColorAllowed)
      {
         var colorPicker = new ThemedColorPicker();
         _host.Height = systemColorAllowed ? 308 : 276;
         _host.Margin = System.Windows.Forms.Padding.Empty;
         _host.Child = colorPicker;
         // A null color leaves the picker at its own default selection.
         if (color != null)
         {
            colorPicker.SelectedColor = color.WpfColor;
         }

         return colorPicker;
      }

      private System.Windows.Media.Color GetColor(KnownColor knownColor)
      {
         var systemColor = Color.FromKnownColor(knownColor);
         return System.Windows.Media.Color.FromArgb(systemColor.A, systemColor.R, systemColor.G, systemColor.B);
      }
   }
}
