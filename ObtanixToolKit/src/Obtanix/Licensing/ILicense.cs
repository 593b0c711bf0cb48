/*
 * Disposable license that can be checked, authorized against a Windows Forms owner window, queried
 * for numbered options, and transferred in or out through a directory.
 */
using System;
using System.Windows.Forms;

namespace Obtanix.Licensing
{
   public interface ILicense : IDisposable
	{
      bool IsAuthorized();
      bool Authorize(IWin32Window owner);
      bool IsOptionAvailable(int optionNumber);

		void TransferLicIn(string directoryName);
		void TransferLicOut(string directoryName);
		void RegisterLicTransfer(string directoryName);
	}
}
