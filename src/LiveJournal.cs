using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections;
using System.IO;
using CookComputing.XmlRpc;

namespace lj2blogger
{
  //named result of SyncItems call
  public struct SyncItemsResponse
  {
    /// <summary>
    /// Field names match the members of the syncitems reply, since XML-RPC.NET maps struct members
    /// to fields by name.
    /// </summary>
    public SyncItem[] syncitems;
    public int count, total;
    public SyncItemsResponse(SyncItem[] syncitems, int count, int total)
    {
      this.syncitems = syncitems;
      this.count = count;
      this.total = total;
    }
  }

  public class LiveJournal
  {
    /// <summary>
    /// One shared proxy serves every call, so the transport settings made in SetupTransaction apply
    /// to all requests.
    /// </summary>
    private static ILiveJournal LiveJournalInterface = (ILiveJournal)XmlRpcProxyGen.Create(typeof(ILiveJournal));
    private static readonly string _clientname = ConstReader.GetString("_clientname");

    public LiveJournal()
    {
    }

    /// <summary>
    /// Fetches a fresh challenge before each request, so every call costs one extra round trip and
    /// each challenge is used once.
    /// </summary>
    private static void SetupTransaction(string password, ref string challenge, ref string auth_response)
    {
      XmlRpcClientProtocol cli = (XmlRpcClientProtocol)LiveJournalInterface;
      cli.KeepAlive = false;
      cli.XmlEncoding = Encoding.UTF8;
      challenge = GetChallenge();
      // The response is md5(challenge + md5(password)) in lowercase hex, so the password itself is
      // never put in a request.
      auth_response = MD5Wrapper.MD5_string(challenge + MD5Wrapper.MD5_string(password));
    }
    public static string GetChallenge()
    {
      XmlRpcStruct reply = LiveJournalInterface.getchallenge();
      // Throws on the cast if the reply's "challenge" member is not a string; a missing member
      // yields null.
      return (string)reply["challenge"];
    }

    /// <summary>
    /// get the last number of entries of a journal
    /// </summary>
    /// <param name="username"></param>
    /// <param name="password"></param>
    /// <param name="lastn"></param>
    /// <param name="beforedate">a DateTime showing which entries to fetch BEFORE.  For example, if lastn = 100, and beforedate is the current date, then the last 100 entries are returned.  If lastn = 100, and beforedate is eight days before the current date, then the 100 entries right before yesterday are returned (this way you can get the next lastn of entries).</param>
    /// <returns></returns>
    public static XmlRpcStruct getevents(string username, string password, int lastn, DateTime beforedate)
    {
      string challenge = "";
      string auth_response = "";

      SetupTransaction(password, ref challenge, ref auth_response);

      XmlRpcStruct request = new XmlRpcStruct();
      request.Add("username", username);
      request.Add("auth_method", "challenge");
      request.Add("auth_challenge", challenge);
      request.Add("auth_response", auth_response);
      request.Add("ver", 1);
      request.Add("clientversion", _clientname);

      request.Add("selecttype", "lastn");
      request.Add("howmany", lastn);
      // Sent as local time in "yyyy-MM-dd HH:mm:ss" with no offset, e.g. 2010-03-05 14:07:00.
      request.Add("beforedate", beforedate.ToString("yyyy-MM-dd HH:mm:ss"));
      return LiveJournalInterface.getevents(request);
    }
    
    public static XmlRpcStruct getevents(string username, string password, int lastn)
    { 
      string challenge = "";
      string auth_response = "";

      SetupTransaction(password, ref challenge, ref auth_response);

      XmlRpcStruct request = new XmlRpcStruct();
      request.Add("username", username);
      request.Add("auth_method", "challenge");
      request.Add("auth_challenge", challenge);
      request.Add("auth_response", auth_response);
      request.Add("ver", 1);
      request.Add("clientversion", _clientname);

      request.Add("selecttype", "lastn");
      request.Add("howmany", lastn);
      return LiveJournalInterface.getevents(request);
    }

    public static XmlRpcStruct geteventsSync(string username, string password)
    {

      string challenge = "";
      string auth_response = "";

      SetupTransaction(password, ref challenge, ref auth_response);

      XmlRpcStruct request = new XmlRpcStruct();
      request.Add("username", username);
      request.Add("auth_method", "challenge");
      request.Add("auth_challenge", challenge);
      request.Add("auth_response", auth_response);
      request.Add("ver", 1);
      request.Add("clientversion", _clientname);

      request.Add("selecttype", "syncitems");

      return LiveJournalInterface.getevents(request);

    }

    public static XmlRpcStruct geteventsSync(string username, string password, DateTime afterdate) {
      string challenge = "";
      string auth_response = "";

      SetupTransaction(password, ref challenge, ref auth_response);

      XmlRpcStruct request = new XmlRpcStruct();
      request.Add("username", username);
      request.Add("auth_method", "challenge");
      request.Add("auth_challenge", challenge);
      request.Add("auth_response", auth_response);
      request.Add("ver", 1);
      request.Add("clientversion", _clientname);

      request.Add("selecttype", "syncitems");
      // Only items changed after this time are selected; the format matches the one used for
      // beforedate.
      request.Add("lastsync", afterdate.ToString("yyyy-MM-dd HH:mm:ss"));

      return LiveJournalInterface.getevents(request);
    }

    public static SyncItemCollection syncitems(string username, string password)
    {
      string challenge = "";
      string auth_response = "";
      SyncItemCollection returnCollection = new SyncItemCollection();
      
      // total starts above count so the loop always runs at least once.
      int count = 0, total = 1;
      DateTime lastsync = DateTime.MinValue;

      do
      {

        SetupTransaction(password, ref challenge, ref auth_response);

        XmlRpcStruct request = new XmlRpcStruct();
        request.Add("mode", "syncitems");
        request.Add("username", username);
        request.Add("auth_method", "challenge");
        request.Add("auth_challenge", challenge);
        request.Add("auth_response", auth_response);
        request.Add("ver", 1);
        request.Add("clientversion", _clientname);
        // Each pass resumes from the newest time in the previous reply, items of every kind
        // included; on the first pass DateTime.MinValue is sent.
        request.Add("lastsync", lastsync.ToString("yyyy-MM-dd HH:mm:ss"));

        SyncItemsResponse response = LiveJournalInterface.syncitems(request);
        // Only items whose name starts with the log-entry prefix are kept, so other item kinds
        // never reach the collection.
        returnCollection.InsertSyncItemsLogOnly(response.syncitems);
        foreach (SyncItem s in response.syncitems)
        {
          DateTime sDate = DateTime.Parse(s.time);
          if (lastsync < sDate)
            lastsync = sDate;
        }

        count = response.count;
        total = response.total;

      } while (total > count);

      return returnCollection;

    }

    /// <param name="username"></param>
    /// <param name="password"></param>
    /// <returns>a struct containing a string mapped to an array of numbers denoting the count for that day</returns>
    public static XmlRpcStruct getdaycount(string username, string password)
    {
      string challenge = "";
      string auth_response = "";

      SetupTransaction(password, ref challenge, ref auth_response);

      XmlRpcStruct request = new XmlRpcStruct();
      request.Add("username", username);
      request.Add("auth_method", "challenge");
      request.Add("auth_challenge", challenge);
      request.Add("auth_response", auth_response);
      request.Add("ver", 1);
      request.Add("clientversion", _clientname);

      return LiveJournalInterface.getdaycounts(request);
    }

    /// <summary>
    /// A convienence method that abstracts the initialization of the XmlRpcStruct
    /// to post a new entry in LiveJournal
    /// </summary>
    /// <param name="username">the user name</param>
    /// <param name="password">the password</param>
    /// <param name="eventtext">the text of the journal entry</param>
    /// <param name="subject">the title of the journal entry</param>
    /// <param name="publishDate">the date to be assigned to the post</param>
    /// <returns>the struct that this function submits to LiveJournal</returns>
    public static XmlRpcStruct postevent(string username, string password, string eventtext, string subject, DateTime publishDate) {
      string challenge = "";
      string auth_response = "";

      SetupTransaction(password, ref challenge, ref auth_response);

      XmlRpcStruct request = new XmlRpcStruct();

      request.Add("username", username);
      request.Add("auth_method", "challenge");
      request.Add("auth_challenge", challenge);
      request.Add("auth_response", auth_response);
      request.Add("ver", 1);
      request.Add("clientversion", _clientname);

      request.Add("event", eventtext);
      // "pc" marks the event text as using CRLF line endings.
      request.Add("lineendings", "pc");
      // make sure subject doesn't exceed 255 characters
      request.Add("subject", (subject.Length > 255) ? subject.Substring(0, 255) : subject);
      request.Add("year", publishDate.Year);
      request.Add("mon", publishDate.Month);
      request.Add("day", publishDate.Day);
      request.Add("hour", publishDate.Hour);
      request.Add("min", publishDate.Minute);

      return LiveJournalInterface.postevent(request);
    }

    public static int getTotalEntries(string username, string password) {
      
      int totalEntries = 0;

      try {
        XmlRpcStruct resStruct = getdaycount(username, password);
        // The daycounts reply must have exactly one member, an array of per-day structs each with
        // a "count".
        if (resStruct.Count == 1) {

          IDictionaryEnumerator daycountenum = resStruct.GetEnumerator();
          daycountenum.MoveNext();

          Array a = (Array)daycountenum.Value;
          foreach (Hashtable day in a) {
            // Sums the per-day counts, e.g. days of 3, 0 and 2 give 5.
            totalEntries += (int)day["count"];
          }
          
        } else {
          throw new Exception("LiveJournal's getdaycount returned a unexpected response (struc with count != 1)");
        }
      } catch (Exception e) {
        throw e;
      }

      return totalEntries;

    }

  }
}
