// What an update does to an item of the device's file system.
namespace Obtanix.Update
{
    public enum ItemAction
    {
        None,
        Copy,
        Add,
        Remove,
        Expect
    }
}
