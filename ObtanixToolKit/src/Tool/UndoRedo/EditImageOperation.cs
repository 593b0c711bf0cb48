/*
 * Edit operation for an image property whose label names the old and new image as the image
 * repository knows them.
 */
using System.Drawing;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool.UndoRedo
{
    public class EditImageOperation : EditOperation<Image>
    {
        private Image _oldValue;
        public EditImageOperation(Node node, string propertyName, Image oldValue, Image newValue) :
            base(node, propertyName, oldValue, newValue)
        {
            _oldValue = oldValue;
        }

        public override string ToString()
        {
            // An image for which the repository gives a null or empty name shows as "(none)", for
            // example "Change Image from (none) to Logo".
            string oldImageName = string.IsNullOrEmpty(ImageRepository.Singleton.GetName(_oldValue)) ? "(none)" :
                ImageRepository.Singleton.GetName(_oldValue);

            string newImageName = string.IsNullOrEmpty(ImageRepository.Singleton.GetName(NewValue)) ? "(none)" :
                ImageRepository.Singleton.GetName(NewValue);
            return string.Format("Change {0} from {1} to {2}", PropertyName, oldImageName, newImageName);
        }
    }
}
