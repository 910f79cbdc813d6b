/*
 * Keeps string settings in memory, loaded when constructed from a per-user registry key and
 * written back to that key from the finalizer. The constructor copies every value under the key
 * into a Hashtable as strings, or creates an empty key if there is none. GetValue and SetValue
 * touch only the Hashtable, so changes reach the registry only when the object is finalized.
 */
using System;
using System.Collections;
using Microsoft.Win32;


namespace lj2blogger {
  public class Config {
    
    private static string AppKeyLocation = @"Software\LJ2Blogger\Data";
    private Hashtable configTuples;

    public Config() {
      configTuples = new Hashtable();

      RegistryKey appKey = Registry.CurrentUser.OpenSubKey(AppKeyLocation);

      if (appKey != null) {
        string[] keys = appKey.GetValueNames();
        foreach (string s in keys) {
          object o = appKey.GetValue(s);
          // Hashtable.Add throws on a duplicate key, but value names read from one registry key
          // are distinct, so each name is added once.
          configTuples.Add(s, o.ToString());
        }
        appKey.Close();
      } else {
        Registry.CurrentUser.CreateSubKey(AppKeyLocation).Close();
      }
    }

    ~Config() {
      // Nothing is written when the table is empty; CreateSubKey opens the key if it already
      // exists rather than replacing it.
      if (0 < configTuples.Count) {
        IDictionaryEnumerator configEnumerator = configTuples.GetEnumerator();
        RegistryKey appKey = Registry.CurrentUser.CreateSubKey(AppKeyLocation);
        while(configEnumerator.MoveNext()) {
          UpdateRegKey(appKey, configEnumerator.Key.ToString(), configEnumerator.Value.ToString());
        }
        appKey.Close();
      }
    }

    public string GetValue(string name) 
    {
      string val = "";
      try 
      {
        // For a missing name the indexer returns null, so ToString throws NullReferenceException,
        // which is caught to return the empty string.
        val = configTuples[name].ToString();
      }
      catch (System.NullReferenceException) 
      {
      }

      return val;
    }

    public void SetValue(string name, string val) 
    {
      // Removing first lets Add act as replace, since Hashtable.Add throws on an existing key.
      if (configTuples.Contains(name)) 
      {
        configTuples.Remove(name);
      }
      configTuples.Add(name, val);
      
    }

    private void UpdateRegKey(RegistryKey rk, string name, string val) {

      rk.SetValue(name, val);
    }


  }

}
