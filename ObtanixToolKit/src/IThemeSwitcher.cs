/*
 * Exposes the available theme names and gets or sets the current theme.
 */
using System.Collections.Generic;

namespace Obtanix.ToolKit
{
	public interface IThemeSwitcher
	{
		string CurrentTheme { get; set; }

		ICollection<string> Themes { get; }
	}
}
