using System;

namespace Obtanix.ToolKit
{
   /// <summary>
   /// Page history entry; ToString gives the display name and Guid identifies the entry.
   /// </summary>
   public interface IHistoryItem
   {
      event Action<IHistoryItem> NameChanged;

      Guid Guid { get; }

      // Want this to be the display name of the object
      new string ToString();

      bool Equals(object obj);
   }
}
