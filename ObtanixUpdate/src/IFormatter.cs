// Receives the items of an update as Item.Render walks them.
namespace Obtanix.Update
{
    public interface IFormatter
    {
        void WriteDirectory(ItemAction action, PathName path);
        void WriteFile(ItemAction action, PathName path);
    }
}
