/*
 * Lets any automation object point to a settable parent, so objects can be linked into a
 * hierarchy.
 */
namespace ObdaFen.Core.Interfaces
{
    public interface IAutomationObject
    {
        IAutomationObject Parent
        {
            get;
            set;
        }
    }
}
