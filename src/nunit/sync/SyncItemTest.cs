/*
 * Checks SyncItemCollection. InsertSyncItemsLogOnly keeps only items starting with L-, in their
 * order, and the earliest and most recent lookups honour the downloaded flag.
 */
using System;
using NUnit.Framework;
using lj2blogger;

namespace lj2blogger.nunit.sync {

  [TestFixture]
  public class SyncItemTest {

    [Test]
    public void TestInsertSyncItemsLogOnly() {
      SyncItemCollection items = new SyncItemCollection();

      items.InsertSyncItemsLogOnly(new SyncItem[] {
        new SyncItem("L-1", "create", "2010-01-01 00:00:00"),
        new SyncItem("C-7", "create", "2010-01-02 00:00:00"),
        new SyncItem("L-2", "update", "2010-01-03 00:00:00") });

      Assert.AreEqual(2, items.Count);
      Assert.AreEqual("L-1", items[0].item);
      Assert.AreEqual("L-2", items[1].item);
    }

    [Test]
    public void TestEarliestAndMostRecentDateTime() {
      SyncItemCollection items = new SyncItemCollection();
      items.Add(new SyncItem("L-2", "create", "2010-01-02 00:00:00"));
      items.Add(new SyncItem("L-1", "create", "2010-01-01 00:00:00"));
      items.Add(new SyncItem("L-3", "create", "2010-01-03 00:00:00"));

      // Each call returns the earliest item not yet downloaded, then moves it last and marks it.
      Assert.AreEqual(new DateTime(2010, 1, 1), items.earliestDateTime(false));
      Assert.AreEqual("L-1", items[2].item);
      Assert.IsTrue(items[2].GetDownloaded());
      Assert.AreEqual(2, items.itemsToDownload());
      Assert.AreEqual(new DateTime(2010, 1, 2), items.earliestDateTime(false));
      // With true, downloaded items count as well, so the already marked January 1 is still the
      // earliest.
      Assert.AreEqual(new DateTime(2010, 1, 1), items.earliestDateTime(true));

      // This call marks L-3, the last pending item, so none remain to download.
      items.earliestDateTime(false);
      Assert.AreEqual(0, items.itemsToDownload());
      // With nothing pending, the false lookup returns DateTime.MinValue, while true still finds
      // January 3.
      Assert.AreEqual(DateTime.MinValue, items.mostRecentDateTime(false));
      Assert.AreEqual(new DateTime(2010, 1, 3), items.mostRecentDateTime(true));
    }
  }
}
