using ExtractCore.Patient;

namespace Extract.Utility
{
    /// <summary>
    /// Interface allowing redaction of condition text depending on the insurer or
    /// owner.
    /// </summary>
    public interface IRedactionInterface
    {
        /// <summary>
        /// Redact the code so the owner can't see it.
        /// </summary>
        /// <param name="highlighted">The condition to redact.</param>
        /// <returns>The condition that should be presented to the owner.</returns>
        string OwnerDrawRedacted(string highlighted);

        /// <summary>
        /// Redact the code so the insurer can't see it.
        /// </summary>
        /// <param name="highlighted">The condition to redact.</param>
        /// <returns>The condition that should be presented to the insurer.</returns>
        string InsurerRedacted(string highlighted);

        /// <summary>
        /// Does the item have enough tags set to force removal of the entire
        /// relating item.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>True if tags force removal, false otherwise.</returns>
        bool EntireItemRedacted(Item item);

        /// <summary>
        /// Force the set of tags on the item to be redacted when exporting
        /// to an insurer.
        /// </summary>
        /// <param name="normal">The code to return if not forcing redaction.</param>
        /// <param name="item">The Specification item.</param>
        /// <returns>The code that should be presented to the insurer.</returns>
        string ForceInsurerRedaction(string normal, Item item);

        /// <summary>
        /// Test if the report is to have all relevant codes removed.
        /// </summary>
        /// <param name="item">The Specification item.</param>
        /// <returns>True if codes should be removed, false otherwise.</returns>
        bool IsCodeRemoved(Item item);
    }
}
