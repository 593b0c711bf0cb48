using System;

namespace Obtanix.Automation
{
    /// <summary>
    /// Type of the progress events thrown during software load and save operation.
    /// </summary>
    /// <param name="Message">A message describing the progress of the save or load function.</param>
    /// <param name="Count">The progress count of the save or load function.</param>
    /// <param name="TotalCount">The total count of the save or load function.</param>
    public delegate void ProgressUpdatedAction(string Message, int Count, int TotalCount);
}
