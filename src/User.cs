/*
 * Holds a user name, password and journal Uri; the string constructor parses the address, throwing
 * UriFormatException when it is not a valid absolute URI.
 */
using System;

namespace lj2blogger 
{
  public class User 
  {
    private string user, pass;
    private Uri url;

    /// <summary>
    /// Leaves all three fields null until the properties are set.
    /// </summary>
    public User() {}

    public User(string username, string password, string journalurl)
    {
      user = username;
      pass = password;
      url = new Uri(journalurl);
    }

    public User(string username, string password, Uri journalurl)
    {
      user = username;
      pass = password;
      url = journalurl;
    }

    public string username
    {
      get { return this.user; }
      set { this.user = value; }
    }

    public string password
    {
      get { return this.pass; }
      set { this.pass = value; }
    }

    public Uri journalurl 
    {
      get { return this.url; }
      set { this.url = value; }
    }

  }
}
