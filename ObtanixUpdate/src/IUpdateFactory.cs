// Builds the loader of an update; reports it through the callback handed to the factory.
namespace Obtanix.Update
{
    public interface IUpdateFactory
    {
        void Build();
    }
}
