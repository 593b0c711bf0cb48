namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// Marks a type whose changes are recorded as UndoRedoUnit items and replayed on it.
    /// </summary>
    public interface ISupportsUndo
    {
    }
}
