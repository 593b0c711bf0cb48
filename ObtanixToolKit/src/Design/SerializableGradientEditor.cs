/*
 * A property-grid drop-down editor for SerializableGradient values. It paints the gradient and
 * hosts a WPF PresetGradientPicker in an ElementHost. Each brush change is converted back to a
 * SerializableGradient and written by reflection to every selected object. When the drop-down
 * closes, the picker's selected gradient is converted and returned. Selected Nodes are put into
 * preview mode for the length of the drop-down. The picker's ValueCommitted event closes the
 * drop-down, and a null value starts from a white linear gradient.
 */
namespace Obtanix.ToolKit.Design
{
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.ComponentModel.Design;
   using System.Drawing.Design;
   using System.Globalization;
   using System.Windows;
   using System.Windows.Forms.Design;
   using System.Windows.Forms.Integration;
   using System.Windows.Media;
   using Obtanix.ToolKit.ColorRepresentations;
   using Obtanix.ToolKit.Gradients;
   using Obtanix.ToolKit.ToolGraph;
   using Obtanix.ToolKit.Tool;
   using Obtanix.ToolKit.WpfUtility.GradientSelector;

   public class SerializableGradientEditor : UITypeEditor
   {
      private IWindowsFormsEditorService _editorService;
      private ElementHost _host = new ElementHost();
      /// <summary>
      /// Both gradient colors are this white, so a property with no gradient opens the picker with
      /// white primary and secondary colors.
      /// </summary>
      private static readonly SerializableColor DefaultGradientColor = new SerializableColor(System.Drawing.Color.White);
      /// <summary>
      /// This is a single public static instance shared by every editor, used whenever the edited
      /// value is null.
      /// </summary>
      public static readonly SerializableGradient DefaultGradient = new SerializableLinearGradient(new Point(1, 1), new Point(2, 2), DefaultGradientColor, DefaultGradientColor);

      public SerializableGradientEditor()
      {
      }

      public override void PaintValue(PaintValueEventArgs e)
      {
         // The "as" cast makes a non-gradient value paint nothing instead of throwing, unlike the
         // color editor's hard cast.
         var serializableGradient = e.Value as SerializableGradient;
         if (serializableGradient == null) { return; }
         e.Graphics.FillRectangle(serializableGradient.GetDrawingBrush(e.Bounds), e.Bounds);
      }

      public override bool GetPaintValueSupported(ITypeDescriptorContext context)
      {
         return true;
      }

      public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
      {
         if (context != null && context.Instance != null && provider != null)
         {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (_editorService != null)
            {
               // Several selected objects arrive as an array, and a single object is wrapped in
               // the list so both cases share the loops below.
               var selectedObjects = new List<object>();
               if (context.Instance.GetType().IsArray)
               {
                  selectedObjects.AddRange((object[])context.Instance);
               }
               else
               {
                  selectedObjects.Add(context.Instance);
               }

               PresetGradientPicker gradientPicker = CreateGradientPicker((SerializableGradient)value);
               // One converter serves both the live updates and the final value, so they go
               // through the same conversion.
               var converter = new Obtanix.ToolKit.WpfUtility.GradientSelector.BrushToSerializableGradientConverter();
               gradientPicker.CurrentGradientChanged += delegate(Brush brush)
               {
                  foreach (var obj in selectedObjects)
                  {
                     // ConvertBack runs inside the loop, once for each object. An object without
                     // the named property makes GetProperty return null, and this line throws.
                     obj.GetType().GetProperty(context.PropertyDescriptor.Name).SetValue(obj, converter.ConvertBack(brush, typeof(SerializableGradient), null, CultureInfo.CurrentCulture));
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

               // This blocks until the drop-down closes, either through ValueCommitted or by being
               // dismissed.
               _editorService.DropDownControl(_host);
               Brush gradient = gradientPicker.SelectedGradient;
               // The returned value is whatever the picker holds when the drop-down closes,
               // whether the value was committed or the drop-down was dismissed.
               value = converter.ConvertBack(gradient, typeof(SerializableGradient), null, CultureInfo.CurrentCulture);

               // The preview ends after the final value has been converted.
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

      private object GetDataContext(ITypeDescriptorContext context)
      {
         if (context.Instance is System.Windows.Forms.Control)
            return context.Instance;

         if (context.Instance is DesignerActionList)
            return ((DesignerActionList)context.Instance).Component;

         return null;
      }

      private PresetGradientPicker CreateGradientPicker(SerializableGradient gradient)
      {
         var gradientPicker = new PresetGradientPicker();
         _host.Height = 255;
         _host.Width = 255;
         _host.Child = gradientPicker;
         // A null gradient falls back to the shared DefaultGradient, so the color reads below
         // never see null.
         if (gradient == null)
         {
            gradient = DefaultGradient;
         }
         gradientPicker.PrimaryColor = gradient.PrimaryColor.WpfColor;
         gradientPicker.SecondaryColor = gradient.SecondaryColor.WpfColor;
         gradientPicker.SelectedGradient = gradient.WpfBrush;

         // Each edit creates a new picker, so this handler is attached once per picker, and the
         // null check covers a missing editor service.
         gradientPicker.ValueCommitted += () => _editorService?.CloseDropDown();

         return gradientPicker;
      }
   }
}
