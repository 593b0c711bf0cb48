/*
 * Disposable view model for a current page, which can be reloaded, saved, changed or cleared.
 */
using System;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
  public interface IPageViewModel: IDisposable
  {
    Page CurrentPage { get; }
    void ReloadPage();
    void Save();
    void GoToPage(Page page);
     void Clear();
  }
}
