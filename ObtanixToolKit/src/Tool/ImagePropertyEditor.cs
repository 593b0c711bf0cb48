/*
 * Edits an image-valued property in the designer through a modal dialog. EditValue finds the
 * service provider and the selected objects the edit applies to. They can come from a smart-tag
 * action list, an array of selected objects or a single object, and the dialog view model is built
 * from a service that provider supplies. When the user approves, the chosen image's name is copied
 * onto the selected StaticImage and StaticImageDescriptor objects, then the chosen image is
 * returned; otherwise the original value is returned. The view model is kept in a field so
 * SetImageName can read the selection after the dialog closes.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Linq;
    using System.Windows;

    using Obtanix.ToolKit.Design;

    public class ImagePropertyEditor : UITypeEditor
    {
        #region members

        /// <summary>
        /// The image property editor view model
        /// </summary>
        private ImagePropertyEditorViewModel _imagePropertyEditorViewModel;

        #endregion

        #region methods
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IServiceProvider selectedService = null;
            List<object> selectedObjects = new List<object>();

            // From a smart-tag panel the instance is the action list, not the control, so the
            // edited component is taken from it. In this case the dialog gets an IUserInteraction
            // service instead of a DesignToolsView.
            if (context.Instance is DesignerActionList)
            {
                selectedService = ((DesignerActionList)context.Instance).Component as IServiceProvider;
                selectedObjects.Add(selectedService);

                _imagePropertyEditorViewModel = new ImagePropertyEditorViewModel((Window)new ImagePropertyEditorView(),
                    (IUserInteraction)selectedService.GetService(typeof(IUserInteraction)), (Image)value);
            }
            else
            {
                // With a multiple selection the instance is an object array: every entry later
                // receives the image name, but only the first entry is asked for services.
                if (context.Instance.GetType().IsArray)
                {
                    selectedObjects.AddRange((object[])context.Instance);
                    object potentialControl = ((object[])context.Instance)[0];

                    if (potentialControl is IServiceProvider)
                    {
                        selectedService = (IServiceProvider)potentialControl;
                    }
                }
                else if (context.Instance is IServiceProvider)
                {
                    selectedService = (IServiceProvider)context.Instance;
                    selectedObjects.Add(selectedService);
                }

                DesignToolsView designToolsView = (DesignToolsView)selectedService.GetService(typeof(DesignToolsView));
                _imagePropertyEditorViewModel = new ImagePropertyEditorViewModel((Window)new ImagePropertyEditorView(),
                    designToolsView, (Image)value);
            }

            // On approval the name is stamped before the new image is returned; an empty selection
            // gives a null image and, through GetImageName, an empty name.
            if (_imagePropertyEditorViewModel.ShowDialog().Approved)
            {
                SetImageName(selectedObjects);

                return base.EditValue(context, 
                    provider, 
                    _imagePropertyEditorViewModel.SelectedImageViewModel != null
                        ? _imagePropertyEditorViewModel.SelectedImageViewModel.Image
                        : null);
            }

            // A cancelled dialog leaves the property value as it was.
            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the property grid show an ellipsis button that opens EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Objects of other types in the selection are left untouched; both loops write the same
        /// name taken from the current selection.
        /// </summary>
        private void SetImageName(IEnumerable<object> selectedObjects)
        {
            foreach (object selectedObject in
                selectedObjects.Where(c => c is StaticImage))
            {
                ((StaticImage)selectedObject).ImageName =
                    this.GetImageName(this._imagePropertyEditorViewModel.SelectedImageViewModel);
            }

            foreach (object selectedObject in
                selectedObjects.Where(c => c is StaticImageDescriptor))
            {
                ((StaticImageDescriptor)selectedObject).ImageName =
                    this.GetImageName(this._imagePropertyEditorViewModel.SelectedImageViewModel);
            }
        }

        private string GetImageName(ImagePropertyEditorViewModel.ImageViewModel selectedImageViewModel)
        {
            // No selection maps to an empty string rather than null.
            if (selectedImageViewModel == null)
            {
                return string.Empty;
            }

            return selectedImageViewModel.Name;
        }

        #endregion
    }
}
