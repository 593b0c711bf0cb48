namespace Obtanix.ToolKit.Licensing
{
	/// <summary>
	/// Options of the ToolKit licence key, by their number in the key's option list.
	/// </summary>
	public enum LicensePackage
	{
		Developer = 0
	}
}
