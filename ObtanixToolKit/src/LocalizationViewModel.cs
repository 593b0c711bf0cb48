using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// Localizes the open tool: with the chosen localization add-in, every view's texts get their
	/// localization indices and one resource file per add-in locale is written into the tool's
	/// resources folder ("Pump.wtool.Resources").
	/// </summary>
	internal class LocalizationViewModel : DialogViewModel
	{
		private readonly ToolDocument _toolDocument;
		private readonly IUserInteraction _userInteraction;

		public LocalizationViewModel(Window view, Window owner, ToolDocument toolDocument, IUserInteraction userInteraction)
			: base(view, owner)
		{
			_toolDocument = toolDocument;
			_userInteraction = userInteraction;
			try
			{
				AddInNames = LocalizationProvider.GetAvailableAddInNames();
			}
			catch (IOException)
			{
				AddInNames = new string[0];
			}
			view.DataContext = this;
		}

		public string[] AddInNames { get; private set; }

		public string SelectedAddInName { get; set; }

		/// <summary>
		/// Writes the localizations once the dialog is approved with an add-in selected.
		/// </summary>
		public new Result ShowDialog()
		{
			var result = base.ShowDialog();
			if (result.Approved && !string.IsNullOrEmpty(SelectedAddInName))
				CreateLocalizations();
			return result;
		}

		private void CreateLocalizations()
		{
			try
			{
				LocalizationProvider.CreateLocalizationAddIn(SelectedAddInName);
				var indices = new List<string>();
				foreach (BaseView view in _toolDocument.AllViews)
				{
					view.AssignLocalizationIndices();
					view.AddLocalizationIndicesTo(indices);
				}
				LocalizationProvider.ResourcesFolder = new DirectoryInfo(_toolDocument.FileName + ".Resources");
				LocalizationProvider.CreateLocalizations(indices);
			}
			catch (Exception e)
			{
				_userInteraction.DisplayError(null, "Unable to create the localizations: " + e.Message);
			}
		}
	}
}
