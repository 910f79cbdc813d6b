/*
 * Tests Journal against getevents replies built by hand, with no server. It covers saving to and
 * reading from an XML file, the date range, sorting, turning bare URLs into links, replacing an
 * entry whose item id comes again, refusing malformed replies, and marking sync items whose
 * entries are already held. Event builds each event as a Hashtable, and Reply wraps the events in
 * the one-member struct that InsertEntries expects.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using CookComputing.XmlRpc;
using NUnit.Framework;
using lj2blogger;

namespace lj2blogger.nunit.journal {

  [TestFixture]
  public class JournalTest {

    /// <summary>
    /// The text is an object, so a test can pass UTF-8 bytes or a value of a wrong type.
    /// </summary>
    private static Hashtable Event(int itemid, string eventtime, object text, string subject) {
      Hashtable h = new Hashtable();
      h["itemid"] = itemid;
      h["eventtime"] = eventtime;
      h["event"] = text;
      h["subject"] = subject;
      return h;
    }

    /// <summary>
    /// A getevents reply as the XML-RPC proxy gives it: one member holding the array of events.
    /// </summary>
    private static XmlRpcStruct Reply(params Hashtable[] events) {
      XmlRpcStruct reply = new XmlRpcStruct();
      reply.Add("events", events);
      return reply;
    }

    private static Journal ThreeEntries() {
      Journal journal = new Journal();
      // The body goes in as UTF-8 bytes and comes back from the file as the string "Grüße", so the
      // bytes are decoded along the way; security "private" is what sets privateentry.
      Hashtable secret = Event(2, "2010-03-01 08:00:00", Encoding.UTF8.GetBytes("Grüße"), "Zwei");
      secret["security"] = "private";
      // Events go in as items 3, 2, 1, out of date order. GetEntries keeps that order, which is
      // why index 1 below is item 2 and why Sort has work to do.
      journal.InsertEntries(Reply(Event(3, "2010-05-01 10:00:00", "three", "Three"), secret,
        Event(1, "2009-12-31 23:59:00", "one", "One")));
      return journal;
    }

    [Test]
    public void TestSerializeRoundTrip() {
      Journal journal = ThreeEntries();
      string file = Path.GetTempFileName();
      journal.SerializeToFile(file);

      Journal loaded = new Journal();
      loaded.DeserializeFromFile(file);
      File.Delete(file);

      Assert.AreEqual(3, loaded.GetEntries().Count);
      for (int i = 0; i < 3; i++) {
        Entry saved = journal.GetEntries()[i], read = loaded.GetEntries()[i];
        Assert.AreEqual(saved.entryID, read.entryID);
        Assert.AreEqual(saved.title, read.title);
        Assert.AreEqual(saved.body, read.body);
        Assert.AreEqual(saved.published, read.published);
        Assert.AreEqual(saved.privateentry, read.privateentry);
      }
      Assert.AreEqual("Grüße", loaded.GetEntries()[1].body);
      Assert.IsTrue(loaded.GetEntries()[1].privateentry);
    }

    [Test]
    public void TestSortAndDateRange() {
      Journal journal = ThreeEntries();

      // The earliest and latest times are found on the unsorted list, before Sort runs.
      Assert.AreEqual(new DateTime(2009, 12, 31, 23, 59, 0), journal.GetEarliestEventDateTime());
      Assert.AreEqual(new DateTime(2010, 5, 1, 10, 0, 0), journal.GetMostRecentEventDateTime());

      journal.Sort();
      EntryCollection entries = journal.GetEntries();
      Assert.AreEqual(new int[] { 1, 2, 3 }, new int[] { entries[0].entryID, entries[1].entryID, entries[2].entryID });
    }

    [Test]
    public void TestUpdateWithHTMLURLs() {
      Journal journal = new Journal();
      journal.InsertEntries(Reply(Event(1, "2010-01-01 00:00:00",
        "see http://a.example/x?y=1 now\n<a href=\"http://b.example/\">b</a>\nhttps://c.example/", "links")));

      journal.UpdateWithHTMLURLs();

      // Only the bare http URL becomes an anchor, with itself as the text and ending at the space.
      // The URL already inside an href and the https one are left as they were.
      Assert.AreEqual("see <a href=\"http://a.example/x?y=1\">http://a.example/x?y=1</a> now\n" +
        "<a href=\"http://b.example/\">b</a>\nhttps://c.example/", journal.GetEntries()[0].body);
    }

    [Test]
    public void TestInsertEntriesReplacesRepeatedItemid() {
      Journal journal = ThreeEntries();

      // A repeated itemid replaces the held entry: the count stays 3, and privateentry turns false
      // because the new event has no security member.
      journal.InsertEntries(Reply(Event(2, "2010-03-02 09:00:00", "edited", "Two again")));

      Assert.AreEqual(3, journal.GetEntries().Count);
      Entry two = journal.GetEntries().fetchID(2);
      Assert.AreEqual("Two again", two.title);
      Assert.AreEqual("edited", two.body);
      Assert.IsFalse(two.privateentry);
    }

    [Test]
    public void TestInsertEntriesRejectsMalformedReply() {
      Journal journal = new Journal();
      XmlRpcStruct twoMembers = Reply();
      twoMembers.Add("skip", 0);

      // Rejected in turn: a struct with no members, one with a member besides events, and an event
      // whose text is an int rather than a string or bytes.
      Assert.Catch(() => journal.InsertEntries(new XmlRpcStruct()));
      Assert.Catch(() => journal.InsertEntries(twoMembers));
      Assert.Catch(() => journal.InsertEntries(Reply(Event(1, "2010-01-01 00:00:00", 5, "a number"))));
    }

    [Test]
    public void TestMarkDownloadedSyncItems() {
      Journal journal = ThreeEntries();
      SyncItemCollection items = new SyncItemCollection();
      items.Add(new SyncItem("L-1", "create", "2011-01-01 00:00:01"));
      items.Add(new SyncItem("L-4", "create", "2011-01-01 00:00:02"));
      items.Add(new SyncItem("L-3", "update", "2011-01-01 00:00:03"));

      // Only items naming an entry in the journal get marked: L-1 and L-3 do and L-4 does not,
      // whatever their action.
      journal.MarkDownloadedSyncItems(ref items);

      Assert.AreEqual(new bool[] { true, false, true },
        new bool[] { items[0].GetDownloaded(), items[1].GetDownloaded(), items[2].GetDownloaded() });
    }
  }
}
