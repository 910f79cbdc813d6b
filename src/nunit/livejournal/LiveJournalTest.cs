/*
 * StartServer must finish before any test. It waits until the local Python XML-RPC server accepts
 * connections and only then points the default web proxy at it, so calls addressed to
 * livejournal.com reach that server. Each test posts into its own empty account and reads back
 * through LiveJournal, Journal or LiveJournalConnector. The tests cover posting, entry counts with
 * comments mixed in, last-n and before-date fetches, sync fetches, a paged whole-journal fetch and
 * a refused password.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using NUnit.Framework;
using lj2blogger;
using lj2blogger.api.livejournal;

namespace lj2blogger.nunit.livejournal {

  /// <summary>
  /// Runs the LiveJournal jobs against the stand-in server stubs/livejournal.py, started here on a
  /// free port and reached as the HTTP proxy. Each test has an account of its own.
  /// </summary>
  [TestFixture]
  public class LiveJournalTest {

    /// <summary>
    /// Proxy for addcomment, used only to put comments into an account, so that counting has to
    /// skip items that are not entries.
    /// </summary>
    [XmlRpcUrl("http://www.livejournal.com/interface/xmlrpc")]
    public interface ICommenter : IXmlRpcProxy {
      [XmlRpcMethod("LJ.XMLRPC.addcomment")]
      XmlRpcStruct addcomment(XmlRpcStruct request);
    }

    private const string Password = "secret";
    private Process server;

    [OneTimeSetUp]
    public void StartServer() {
      // Port 0 lets the system choose a free port; the listener is stopped at once so the server
      // can bind it.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();

      string root = TestContext.CurrentContext.TestDirectory;
      // Walks up from the test output folder until it finds the folder holding
      // stubs/livejournal.py, which becomes the server's working directory.
      while (!File.Exists(Path.Combine(root, "stubs/livejournal.py")))
        root = Path.GetDirectoryName(root);
      // A page size of two makes a few entries span several pages; each account is given as
      // name:password.
      string args = "stubs/livejournal.py --page-size 2 --port " + port;
      foreach (string name in new string[] { "post", "count", "lastn", "sync", "fetch" })
        args += " --user " + name + ":" + Password;
      ProcessStartInfo start = new ProcessStartInfo("python3", args);
      start.UseShellExecute = false;
      start.WorkingDirectory = root;
      server = Process.Start(start);

      // Polls every 100 ms. After 101 refused connections, about ten seconds, the last
      // SocketException is rethrown.
      for (int tries = 0; ; tries++) {
        try {
          new TcpClient("127.0.0.1", port).Close();
          break;
        } catch (SocketException) {
          if (tries == 100)
            throw;
          Thread.Sleep(100);
        }
      }
      // Requests that use the default proxy now go to the local server, with the livejournal.com
      // URL as the request target.
      WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
    }

    [OneTimeTearDown]
    public void StopServer() {
      server.Kill();
    }

    /// <summary>
    /// Each day N becomes an entry titled "day N" at noon on January N, 2010, so tests can check
    /// order by title.
    /// </summary>
    private static void Post(string user, params int[] days) {
      foreach (int day in days)
        LiveJournal.postevent(user, Password, "text of day " + day, "day " + day, new DateTime(2010, 1, day, 12, 0, 0));
    }

    /// <summary>
    /// Builds the challenge login members for a raw call: a fresh challenge from the server and a
    /// response hashed from it together with the hashed password.
    /// </summary>
    private static XmlRpcStruct Signed(string user) {
      string challenge = LiveJournal.GetChallenge();
      XmlRpcStruct request = new XmlRpcStruct();
      request.Add("username", user);
      request.Add("auth_method", "challenge");
      request.Add("auth_challenge", challenge);
      request.Add("auth_response", MD5Wrapper.MD5_string(challenge + MD5Wrapper.MD5_string(Password)));
      return request;
    }

    private static User NewUser(string name) {
      User user = new User();
      user.username = name;
      user.password = Password;
      return user;
    }

    private static string[] Titles(Journal journal) {
      EntryCollection entries = journal.GetEntries();
      string[] titles = new string[entries.Count];
      for (int i = 0; i < titles.Length; i++)
        titles[i] = entries[i].title;
      return titles;
    }

    [Test]
    public void TestPostevent() {
      // A 300-character subject comes back cut to its first 255 characters.
      string subject = new string('s', 300);
      XmlRpcStruct reply = LiveJournal.postevent("post", Password, "first text", subject, new DateTime(2011, 5, 6, 7, 8, 0));

      Journal journal = new Journal();
      journal.InsertEntries(LiveJournal.getevents("post", Password, 10));

      Assert.AreEqual(1, journal.GetEntries().Count);
      Entry entry = journal.GetEntries()[0];
      Assert.AreEqual(reply["itemid"], entry.entryID);
      Assert.AreEqual(subject.Substring(0, 255), entry.title);
      Assert.AreEqual("first text", entry.body);
      Assert.AreEqual(new DateTime(2011, 5, 6, 7, 8, 0), entry.published);
    }

    /// <summary>
    /// The timeout ends the test after 20 seconds if paging through the listing never stops.
    /// </summary>
    [Test, Timeout(20000)]
    public void TestCountEntries() {
      Post("count", 1);
      ICommenter commenter = (ICommenter)XmlRpcProxyGen.Create(typeof(ICommenter));
      for (int i = 0; i < 2; i++) {
        XmlRpcStruct comment = Signed("count");
        comment.Add("body", "a comment");
        commenter.addcomment(comment);
      }
      // Day 1 is posted twice, once before the comments and once after, so the account ends with
      // three entries.
      Post("count", 1, 2);

      Assert.AreEqual(3, LiveJournal.getTotalEntries("count", Password));
      // Three entries and two comments come in pages of two; the second page holds only comments.
      Assert.AreEqual(3, new LiveJournalConnector(NewUser("count")).journalEntryCount());
    }

    [Test]
    public void TestGeteventsLastnAndBeforeDate() {
      Post("lastn", 1, 2, 3);
      // LiveJournal.postevent sends no security, so the private entry goes through the interface.
      ILiveJournal lj = (ILiveJournal)XmlRpcProxyGen.Create(typeof(ILiveJournal));
      // The date goes in as separate year, mon, day, hour and min members; the non-ASCII text and
      // subject check the encoding both ways.
      XmlRpcStruct request = Signed("lastn");
      request.Add("event", "Grüße aus Köln");
      request.Add("subject", "Café");
      request.Add("security", "private");
      request.Add("year", 2010);
      request.Add("mon", 1);
      request.Add("day", 4);
      request.Add("hour", 9);
      request.Add("min", 30);
      lj.postevent(request);

      Journal last = new Journal();
      // The two latest by event time are day 3 at noon and the private entry on January 4; Sort
      // then puts day 3 first.
      last.InsertEntries(LiveJournal.getevents("lastn", Password, 2));
      last.Sort();
      Assert.AreEqual(new string[] { "day 3", "Café" }, Titles(last));
      Entry newest = last.GetEntries()[1];
      Assert.AreEqual("Grüße aus Köln", newest.body);
      Assert.IsTrue(newest.privateentry);
      Assert.IsFalse(last.GetEntries()[0].privateentry);
      Assert.AreEqual(new DateTime(2010, 1, 4, 9, 30, 0), newest.published);

      Journal before = new Journal();
      // Before midnight starting January 3, the two latest are days 1 and 2; day 3 at noon falls
      // after the cutoff.
      before.InsertEntries(LiveJournal.getevents("lastn", Password, 2, new DateTime(2010, 1, 3)));
      before.Sort();
      Assert.AreEqual(new string[] { "day 1", "day 2" }, Titles(before));
    }

    [Test]
    public void TestGeteventsSync() {
      // Posted in the order 3, 1, 2, so the order of changes differs from date order.
      Post("sync", 3, 1, 2);

      // Without a date: the first page of changes, oldest first.
      Journal firstPage = new Journal();
      // With a page size of two, the first page holds the first two posts.
      firstPage.InsertEntries(LiveJournal.geteventsSync("sync", Password));
      Assert.AreEqual(new string[] { "day 3", "day 1" }, Titles(firstPage));

      SyncItemCollection items = LiveJournal.syncitems("sync", Password);
      Journal after = new Journal();
      // Changes after the time of the second sync item leave only the third post, day 2.
      after.InsertEntries(LiveJournal.geteventsSync("sync", Password, DateTime.Parse(items[1].time)));
      Assert.AreEqual(new string[] { "day 2" }, Titles(after));
    }

    [Test]
    public void TestFetchWholeJournal() {
      // Five entries in pages of two take several passes.
      Post("fetch", 5, 1, 4, 2, 3);
      LiveJournalConnector connector = new LiveJournalConnector(NewUser("fetch"));
      ProgressBar progressBar = new ProgressBar();
      // Maximum comes from journalEntryCount before fetch runs; fetch then moves the bar to 5 and
      // the text to "5 of 5".
      progressBar.Maximum = connector.journalEntryCount();
      TextBox statusText = new TextBox();

      Journal journal = connector.fetch(progressBar, statusText);

      // Date order, although the entries were posted as 5, 1, 4, 2, 3.
      Assert.AreEqual(new string[] { "day 1", "day 2", "day 3", "day 4", "day 5" }, Titles(journal));
      Assert.AreEqual("5 of 5", statusText.Text);
      Assert.AreEqual(5, progressBar.Value);
    }

    [Test]
    public void TestWrongPasswordRefused() {
      // The account exists but the password does not match, so the server's fault surfaces as an
      // exception.
      Assert.Catch(() => LiveJournal.getevents("post", "wrong", 1));
    }
  }
}
