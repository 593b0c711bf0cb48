/*
 * A designer for the tool-properties panel that turns off drag and drop and shows only its Size,
 * Height and Width properties.
 */
using System.Collections;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
	class ToolPropertiesPanelDesigner : ShareableControlDesigner
	{
		#region Constructors

		public ToolPropertiesPanelDesigner()
		{
		}
		#endregion

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			base.EnableDragDrop(false);
		}

		protected override void PostFilterProperties(IDictionary properties)
		{
			// These descriptors are saved before the Clear, so only the three properties are put
			// back into the dictionary.
			var propNames = new[]{"Size","Height","Width"};
			var propDescriptors = new PropertyDescriptor[propNames.Length];
			for(int i = 0; i < propNames.Length; i++)
			{
				propDescriptors[i] = (PropertyDescriptor)properties[propNames[i]];
			}

			properties.Clear();

			for (int i = 0; i < propNames.Length; i++)
			{
				properties[propNames[i]] = propDescriptors[i];
			}
			base.PostFilterProperties(properties);
		}

	}
}
