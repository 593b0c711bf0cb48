/*
 * Access modes for a toolkit value: read-only, writable by both sides, by the device only, or by
 * the program only.
 */
namespace ObdaFen.Protocols.ToolKit
{
	public enum ToolKitAccess
	{
		ReadOnly,
		ReadWrite,
		DeviceOnlyWrite,
		ProgramOnlyWrite
	}
}
