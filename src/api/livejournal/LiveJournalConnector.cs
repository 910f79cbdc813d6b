using System;
using System.Windows.Forms;
using lj2blogger.api.interfacedef;

namespace lj2blogger.api.livejournal
{
    /// <summary>
    /// A connector between the application and LiveJournal's downloading methods
    /// implements interface JournalConnector
    /// </summary>
    class LiveJournalConnector : JournalConnector
    {
        private SyncItemCollection syncItems;
        private User user;
        private static readonly TimeSpan oneSecond = new TimeSpan(0, 0, 1);
        private static TimeSpan firstTimeOffset;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="user"></param>
        public LiveJournalConnector(User user)
        {
            this.user = user;
            this.syncItems = null;

            // Get a random time for the first time offset sample to trick LJ into giving us different sets of data on 1st attempts
            Random myRand = new Random();
            // Next(1, 10) excludes 10, so the offset is 1 to 9 minutes.
            int offsetMinutes = myRand.Next(1, 10);
            // The offset is static, so a new connector also changes it for any other instance
            // already created.
            firstTimeOffset = new TimeSpan(0, offsetMinutes, 0);
        }

        /// <summary>
        /// fetch from LiveJournal
        /// </summary>
        /// <returns></returns>
        public Journal fetch(ProgressBar progressBar, TextBox statusText)
        {
            Journal output = new Journal();

            if (syncItems == null)
            {
                getSyncItems();
            }
   
            // Counted before earliestDateTime, which marks the item it returns as downloaded.
            int startingTotal = syncItems.itemsToDownload();
            int itemsToDownload = syncItems.itemsToDownload();

            // The first request starts one second before the earliest undownloaded item, pushed
            // back by the random offset; later passes use only the one second.
            DateTime lastReturnedTime = syncItems.earliestDateTime(false) - oneSecond - firstTimeOffset;
            // Starts at 1 so the loop runs at least once when items remain.
            int itemsJustDownloaded = 1;
            int totalItemsDownloaded = 0;

            try
            {
                while (itemsToDownload > 0 && itemsJustDownloaded > 0)
                {
                    CookComputing.XmlRpc.XmlRpcStruct returnStruct = LiveJournal.geteventsSync(user.username, user.password, lastReturnedTime);

                    // Insert the entry
                    output.InsertEntries(returnStruct);

                    // Mark off the SyncItems that we've downloaded to date.
                    output.MarkDownloadedSyncItems(ref syncItems);

                    itemsToDownload = syncItems.itemsToDownload();
                    // We need to set the time of the last SyncItem for the next download loop
                    lastReturnedTime = syncItems.earliestDateTime(false) - oneSecond;

                    // Counts come from the shrinking remaining total, so a pass that marks nothing
                    // gives zero here and ends the loop instead of repeating the same request
                    // forever.
                    itemsJustDownloaded = startingTotal - itemsToDownload - totalItemsDownloaded;
                    totalItemsDownloaded = startingTotal - itemsToDownload;

                    // Update Progress
                    progressBar.Step = itemsJustDownloaded;
                    progressBar.PerformStep();

                    statusText.Text = totalItemsDownloaded.ToString() + " of " + startingTotal.ToString();
                    // Refresh repaints right away, since the loop runs on the UI thread and would
                    // otherwise keep the text from updating until fetch returns.
                    statusText.Refresh();
                }
            }
            catch (Exception)
            {
                string message = "Failure to get all entries from Livejournal.\n";
                // Entries fetched before the failure are still kept, sorted and returned; the
                // message names the earliest date still outstanding.
                message = message + "I only fetched items earlier than date " + syncItems.earliestDateTime(false).ToString();
                message = message + "\nYou may want to review the entries and publish at your discretion";
                MessageBox.Show(message);
            }

            output.Sort();
            return output;
        }

        
        /// <summary>
        /// LiveJournal can't accept items published this way, so return false
        /// </summary>
        public bool publish(Journal journal)
        {
            return false;
        }

        private void getSyncItems()
        {
            syncItems = LiveJournal.syncitems(user.username, user.password);
        }

        public int journalEntryCount()
        {
            // Always fetches the list again, so the count reflects the server and replaces any
            // list a later fetch would use.
            getSyncItems();
            return syncItems.Count;
        }
    }
}
