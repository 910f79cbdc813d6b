/*
 * Reads constants from the embedded resource lj2blogger.res.Constants through one ResourceManager
 * made in the static constructor; GetInt and GetString cast the stored object, so a value of
 * another type throws InvalidCastException.
 */
using System.Resources;
using System.Reflection;

namespace lj2blogger {
  class ConstReader {

    private const string _constsresource = "lj2blogger.res.Constants";
    private static ResourceManager rm;

    private ConstReader() {}

    static ConstReader() {
      rm = new ResourceManager(_constsresource, Assembly.GetExecutingAssembly());
    }

    internal static object GetObject(string name) {
      return rm.GetObject(name);
    }

    internal static int GetInt(string name) {
      return (int)GetObject(name);
    }

    internal static string GetString(string name) {
      return (string)GetObject(name);
    }

  }
}
