/*
 * Checks that a setting written by one Config is read by a new one once the first is finalized,
 * and that an unknown name reads as an empty string.
 */
using System;
using System.Runtime.CompilerServices;
using NUnit.Framework;
using lj2blogger;

namespace lj2blogger.nunit.config {

  [TestFixture]
  public class ConfigTest {

    /// <summary>
    /// NoInlining keeps the Config confined to this call, so it is unreachable when GC.Collect
    /// runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void SetAndDrop(string name, string val) {
      new Config().SetValue(name, val);
    }

    [Test]
    public void TestValueKeptInRegistry() {
      string val = Guid.NewGuid().ToString();

      // Values reach the registry when the Config is finalized.
      SetAndDrop("testsetting", val);
      GC.Collect();
      GC.WaitForPendingFinalizers();

      Config config = new Config();
      Assert.AreEqual(val, config.GetValue("testsetting"));
      Assert.AreEqual("", config.GetValue("no such setting"));
    }
  }
}
