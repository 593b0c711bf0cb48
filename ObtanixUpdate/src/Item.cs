/*
 * Defines an abstract tree node whose path is built by walking parent links up to the root.
 * Subclasses supply expansion, file and directory operations with matching Can checks, size
 * calculation and rendering. The base class handles property-change notification and identity.
 * Equality and hashing depend only on runtime type and path, so two items of the same type at the
 * same path count as the same item.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;

namespace Obtanix.Update
{
    public abstract class Item : INotifyPropertyChanged
    {
        public abstract bool IsExpanded { get; }

        public abstract Task Expand(CancellationToken cancel);

        public abstract Task AddFile(Stream data, PathName filePath, CancellationToken cancel,
                                     IProgress<uint> progress);

        public abstract Task RemoveFile(PathName filePath, CancellationToken cancel);

        public abstract Task AddDirectory(PathName directoryPath, CancellationToken cancel);

        public abstract Task RemoveDirectory(PathName directoryPath, CancellationToken cancel);

        public abstract Task ExpectDirectory(PathName directoryPath, CancellationToken cancel);

        public abstract Task CancelAction(CancellationToken cancel);

        public abstract bool CanAddFile();

        public abstract bool CanRemoveFile();

        public abstract bool CanAddDirectory();

        public abstract bool CanRemoveDirectory();

        public abstract bool CanExpectDirectory();

        public abstract long GetSize(PathName localFileRootPath);

        public event PropertyChangedEventHandler PropertyChanged;

        public Item(string name, Item parent, ItemAction action)
        {
            Name   = name;
            Parent = parent;
            Action = action;
        }

        Item Parent { get; set; }

        public string Name { get; private set; }

        public PathName Path
        {
            // An item with no parent is the root and yields PathName.Root whatever its Name. Every
            // other item appends its Name to its parent's path, recursing upward, so root then "a"
            // then "b" gives Root appended with "a" and then "b".
            get { return Parent == null ? PathName.Root : Parent.Path.AppendName(Name); }
        }

        public ItemAction Action { get; set; }

        public virtual bool HasSubItems
        {
            get { return false; }
        }

        public virtual bool CanCancelAction()
        {
            // Only a parentless item, the root, refuses cancellation here, though subclasses may
            // override this.
            return Parent != null;
        }

        // This will be called each time a property value changes
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var propertyChanged = PropertyChanged;

            if(propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // This is called to get a safe, typed expression tree from a prop
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(PropertySupport.ExtractPropertyName(propertyExpression));
        }

        protected virtual bool SetProperty<T>(ref T storage, T value,
                [CallerMemberName] string propertyName = null)
        {
            // An unchanged value raises no event and returns false, so callers can use the result
            // to skip follow-up work.
            if(Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public override bool Equals(object other)
        {
            var item = other as Item;
            return item != null && GetType() == item.GetType() && this.Path.Equals(item.Path);
        }

        public override int GetHashCode()
        {
            // This combines the same two parts Equals compares, so items that are equal always
            // share a hash code.
            return Path.GetHashCode() ^ GetType().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        public abstract void Render(IFormatter formatter);
    }
}
