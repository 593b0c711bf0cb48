namespace Obtanix.Localize
{
    using System.Collections.Generic;

    /// <summary>
    /// For objects that carry localization keys: assign them, report them into a shared collection,
    /// or clear them.
    /// </summary>
    public interface ILocalizable
    {
        /// <summary>
        /// Assigns the indices, which are sent to the localizer.
        /// </summary>
        void AssignLocalizationIndices();

        /// <summary>
        /// Adds the localization indices.
        /// </summary>
        /// <param name="indices">The indices.</param>
        void AddLocalizationIndicesTo(ICollection<string> indices);

        /// <summary>
        /// Clears the localization indices.
        /// </summary>
        void ClearLocalizationIndices();
    }
}
