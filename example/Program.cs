/*
 * A console front end with two commands. post sends one entry stamped with the current time and
 * prints the item id the server returns. fetch downloads the whole journal through
 * LiveJournalConnector, turns bare URLs into links, writes it to the named XML file and prints
 * each entry's date and title. Any other argument count or command prints the usage and returns 2.
 */
using System;
using System.Windows.Forms;
using CookComputing.XmlRpc;
using lj2blogger;
using lj2blogger.api.livejournal;

namespace example {
  /// <summary>
  /// Does a front end's part: posts an entry, or fetches the whole journal into an XML file.
  /// </summary>
  class Program {

    static int Main(string[] args) {
      if (args.Length == 5 && args[0] == "post") {
        // The usage puts SUBJECT before TEXT, while postevent takes the text first, hence args[4]
        // ahead of args[3].
        XmlRpcStruct reply = LiveJournal.postevent(args[1], args[2], args[4], args[3], DateTime.Now);
        Console.WriteLine("posted item " + reply["itemid"]);
        return 0;
      }
      if (args.Length == 4 && args[0] == "fetch") {
        User user = new User();
        user.username = args[1];
        user.password = args[2];
        LiveJournalConnector connector = new LiveJournalConnector(user);
        ProgressBar progressBar = new ProgressBar();
        progressBar.Maximum = connector.journalEntryCount();
        TextBox statusText = new TextBox();

        Journal journal = connector.fetch(progressBar, statusText);
        journal.UpdateWithHTMLURLs();
        journal.SerializeToFile(args[3]);

        Console.WriteLine("fetched " + statusText.Text + " into " + args[3]);
        foreach (Entry e in journal.GetEntries()) {
          Console.WriteLine(e.published.ToString("yyyy-MM-dd HH:mm") + "  " + e.title);
        }
        return 0;
      }
      Console.Error.WriteLine("usage: example.exe post USER PASSWORD SUBJECT TEXT | fetch USER PASSWORD FILE");
      return 2;
    }
  }
}
