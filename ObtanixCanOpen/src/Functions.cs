/*
 * Disposes an object that implements IDisposable; anything else, including null, is left
 * untouched.
 */
using System;

namespace Obtanix.CanOpen
{
    internal static class Functions
    {
        public static void Dispose(object obj)
        {
            var disposable = obj as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
                return;
            }
        }
    }
}
