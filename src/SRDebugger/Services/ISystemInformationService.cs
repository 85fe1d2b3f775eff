namespace SRDebugger.Services
{
    using System.Collections.Generic;
    using Internal;

    /// <summary>
    /// Service for populating the system information tab 
    /// </summary>
    public interface ISystemInformationService
    {
        IEnumerable<string> GetCategories();
        /// <summary>
        /// Query with a name from GetCategories. Entries added without a category are filed under
        /// Default.
        /// </summary>
        IList<InfoEntry> GetInfo(string category);

        /// <summary>
        /// Add a new information entry
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="category">Category.</param>
        void Add(InfoEntry info, string category = "Default");

        /// <summary>
        /// Creates a report of all registered system information (for sending with a bug report). Bound property information will be included.
        /// </summary>
        /// <returns>A dictionary containing the category name followed by dictionary of the property name and value</returns>
        /// <param name="includePrivate">Include private properties in the report?</param>
        Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false);
    }
}
