/*
 * NUnit tests for User, checking that each property returns what was assigned and that both
 * constructors, given a string or a Uri, yield the same name, password and address.
 */
using System;
using NUnit.Framework;
using lj2blogger;

namespace lj2blogger.nunit.config {
  
  [TestFixture]
  public class UserTest {
    
    [Test]
    public void TestSetUser() {

      // The parameterless constructor is used so each setter is tested on its own.
      User u = new User();
      string name = "testuser1";

      u.username = name;

      Assert.AreEqual(name, u.username);
    }

    [Test]
    public void TestSetpassword() {

      User u = new User();
      string password = "password1";

      u.password = password;

      Assert.AreEqual(password, u.password);
    }

    [Test]
    public void TestSetUri() {

      User u = new User();
      Uri testUri = new Uri("http://uritest.example");

      u.journalurl = testUri;

      Assert.AreEqual(testUri, u.journalurl);
    }

    [Test]
    public void TestContructors() {

      string username = "username";
      string password = "password";
      string uristring = "http://testuri.example";
      Uri uri = new Uri(uristring);

      User u = new User(username, password, uristring);
      User u2 = new User(username, password, uri);

      // Uri compares by value, so a fresh Uri made from the same string equals the one the string
      // constructor built.
      Assert.AreEqual(new Uri(uristring), u.journalurl);
      Assert.AreEqual(username, u.username);
      Assert.AreEqual(password, u.password);

      Assert.AreEqual(new Uri(uristring), u2.journalurl);
      Assert.AreEqual(username, u2.username);
      Assert.AreEqual(password, u2.password);
    }
  
  }
}
