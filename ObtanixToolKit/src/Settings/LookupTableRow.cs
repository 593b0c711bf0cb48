/*
 * Supplies the composite row for lookup table parameters, holding a number format that starts at
 * the application's decimal precision setting and can be replaced through NumberFormat. Its launch
 * button builds a lookup table editor with that format and shows it as a dialog.
 */
using System;

using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Properties;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ParameterFieldType;

using Obtanix.Sid.Helpers;

namespace Obtanix.ToolKit.Settings
{
	public class LookupTableRow : CompositeTypeRow, IFormatable, IServiceProvider
	{
		private NumberFormat _numberFomat;

		private IUserInteraction _userInteraction;

		#region Constructors
		public LookupTableRow(ToolParameterName toolParameterName, LookupTableDescriptor descriptor, IUserInteraction userInteraction)
			: base(toolParameterName, descriptor)
		{
			_numberFomat = ApplicationProperties.Singleton.DecimalPrecision;

			this._userInteraction = userInteraction;
		}
		#endregion

		#region IFormatable members
		public NumberFormat NumberFormat
		{
			get { return _numberFomat; }
			set { _numberFomat = value; }
		}
		#endregion

		protected override void OnLaunchButtonClick(object sender, EventArgs e)
		{
			SettingsLookupTableEditorViewModel settingLookupEditorVM = new SettingsLookupTableEditorViewModel(new SettingsLookupTableEditorView(), this._userInteraction, (LookupTableDescriptor)_descriptor, _numberFomat, (System.Windows.Forms.IWin32Window)this._userInteraction.Owner);
			// The editor is handed the same document this row stored in ParametersAvailable, so it
			// works on the same parameter values.
			settingLookupEditorVM.ParametersAvailable(this._paramDocument, NullParameterPollingGroup.Singleton);
			settingLookupEditorVM.ShowDialog();
		}

		#region IServiceProvider Members

		/// <summary>
		/// Calls made through an IServiceProvider reference land here; they are forwarded to the
		/// parent control when it is a provider, else null is returned.
		/// </summary>
		object IServiceProvider.GetService(Type serviceType)
		{
			IServiceProvider toolDocumentProvider = this.Parent as IServiceProvider;

			if (toolDocumentProvider == null)
				return null;

			return toolDocumentProvider.GetService(serviceType);
		}

		#endregion
	}
}
