using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Typed form of BindingCollection: binds the named properties of a TTarget to a TSource.
    /// </summary>
    public static class BindingCollectionSet<TSource, TTarget, TKey> where TSource : INotifyPropertyChanged
    {
        public class BindingCollection : Obtanix.ToolKit.Tool.BindingCollection
        {
            public BindingCollection(TSource source, TTarget target, params TKey[] properties)
                : base(source, target, System.Array.ConvertAll(properties, p => p.ToString()))
            {
            }
        }
    }
}
