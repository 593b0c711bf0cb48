/*
 * Provides the current ToolDocument, whether tool help is available and its path, plus events for
 * documents opening and closing.
 */
using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
	public interface IToolDocumentProvider
	{
		ToolDocument ToolDocument { get; }
		bool IsToolHelpAvailable { get; }
		string ToolHelpFilePath { get; }

		event Action<object> ToolDocumentOpened;
		event Action ToolDocumentClosed;
	}
}
