/*
 * Checks and requests developer license authorization, verifies the license, and signals
 * authorization changes.
 */
using System;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Licensing
{
	public interface ILicenseProvider
	{
		event Action LicenseAuthorizationChanged;
		bool IsDeveloperLicenseAuthorized { get; }

		void AuthorizeLicense();

		bool VerifyLicense();
	}
}
