using System.Windows.Forms;

namespace lj2blogger.api.interfacedef
{
    /// <summary>
    /// Interface definition to represent a prefabricated LiveJournal or Blogger connector that
    /// downloads journals from one source, and writes them to another
    /// </summary>
    interface JournalConnector
    {
        /// <summary>
        /// Fetch journals from source
        /// </summary>
        /// <returns>a Journal consisting of 0 or more JournalEntries</returns>
        Journal fetch(ProgressBar progressBar, TextBox statusText);

        /// <summary>
        /// Publish a passed Journal to a specific target resource
        /// </summary>
        /// <param name="journal">Journal to publish</param>
        /// <returns>bool success</returns>
        bool publish(Journal journal);
    }
}
