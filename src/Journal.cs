/*
 * Holds one journal's downloaded entries and turns LiveJournal getevents replies into Entry
 * objects. InsertEntries reads the single array in a reply, decodes body and subject from strings
 * or UTF-8 bytes, and replaces any entry with the same ID. MarkDownloadedSyncItems then flags
 * matching sync items as downloaded. The collection can be saved to and loaded from XML, sorted by
 * publish time, and have bare http links in bodies turned into anchors.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using CookComputing.XmlRpc;
using System.Globalization;

namespace lj2blogger {
  
  /// <summary>
  /// Represents a collection of Entry objects.  Inserting entries involves parsing the output from LiveJournal
  /// </summary>
  public class Journal {

    EntryCollection entries;

    public Journal() {
      entries = new EntryCollection();
    }

    public void InsertEntries(XmlRpcStruct ljentries) {

      // The reply must have exactly one member; its value is taken as the array of event structs
      // whatever its key is.
      if (ljentries.Count == 1) {

        IDictionaryEnumerator e = ljentries.GetEnumerator();
        e.MoveNext();
        Array a = (Array)e.Value;

        foreach (Hashtable h in a) {

          Entry entry = new Entry();
          entry.entryID = (int)h["itemid"];

          Type eventType = h["event"].GetType();

          // The event may arrive as a string or as a byte array, so both are accepted and bytes
          // are decoded as UTF-8.
          if (eventType.Equals(typeof(string))) {
            entry.body = (string)h["event"];
          } else if (eventType.Equals(typeof(Byte[]))) {
            UTF8Encoding enc = new UTF8Encoding();
            entry.body = enc.GetString((Byte[])h["event"]);
          } else {
            throw new Exception("Found an unexpected type while Inserting Journal Entries - expected a string or a byte stream");
          }
          
          // The subject is optional; without it the title stays null.
          if (h.ContainsKey("subject"))
          {
            Type subjectType = h["subject"].GetType();
            if (subjectType.Equals(typeof(string)))
            {
              entry.title = (string)h["subject"];
            }
            else if (subjectType.Equals(typeof(Byte[])))
            {
              UTF8Encoding enc = new UTF8Encoding();
              entry.title = enc.GetString((Byte[])h["subject"]);
            }
            else
            {
              throw new Exception("Found an unexpected type while Inserting Journal Entries - expected a string or a byte stream");
            }
          }

          IFormatProvider culture = new CultureInfo("en-US", true);
          // Appending Z makes the event time fit the universal sortable pattern u, e.g. 2005-03-01
          // 14:20:00 becomes 2005-03-01 14:20:00Z before parsing.
          DateTime utcTime = DateTime.ParseExact(((string)h["eventtime"]) + 'Z', "u", culture);
          // we don't have these fields, so we just put this date in so things are consistent
          entry.created = entry.published = entry.updated = utcTime;
          
          // Any security field, whatever its value, marks the entry private.
          if (h.ContainsKey("security"))
            entry.privateentry = true;
          else
            entry.privateentry = false;

          // An entry with the same ID is removed first, so downloading an item again replaces it
          // instead of adding a duplicate.
          if (entries.ContainsID(entry.entryID)) 
          {
            Entry temp = entries.fetchID(entry.entryID);
            entries.Remove(temp);
          }

          entries.Add(entry);

        }

      } else {
        throw new Exception("XmlRpcStruct is not composed correctly.  Expecting a count of 1 in base item");
      }

    }

    public void MarkDownloadedSyncItems(ref SyncItemCollection syncItemCol) {
      foreach (Entry e in entries)
      {
        for (int i = 0; i < syncItemCol.Count; i++) {
          // The first two characters of each item name are dropped and the rest parsed as an int,
          // so a remainder that is not a number throws FormatException.
          if (Convert.ToInt32(syncItemCol[i].item.Remove(0, 2)) == e.entryID) 
          {
            SyncItem oldItem = syncItemCol[i];
            oldItem.SetDownloaded(true);
            // SyncItem is a struct, so the indexer returns a copy; storing it back is what makes
            // the downloaded flag persist.
            syncItemCol[i] = oldItem;
          }

        }
      }
    }

    public void ClearEntries() {
      entries.Clear();
    }

    public EntryCollection GetEntries() {
      return entries;
    }

    public void SerializeToFile(string Filename) {
      
      XmlSerializer xs = new XmlSerializer(typeof(EntryCollection));
      using (StreamWriter writer = new StreamWriter(Filename)) {
        xs.Serialize(writer, entries);
      }

    }
    
    public void DeserializeFromFile(string Filename) {
      
      XmlSerializer xs = new XmlSerializer(typeof(EntryCollection));
      using (FileStream fs = new FileStream(Filename, FileMode.Open)) {
        XmlReaderSettings settings = new XmlReaderSettings();
        // DTDs are refused and no resolver is set when reading the file.
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        using (XmlReader reader = XmlReader.Create(fs, settings)) {
          // The loaded collection replaces the current one entirely rather than merging with it.
          entries = (EntryCollection) xs.Deserialize(reader);
        }
      }

    }

    public DateTime GetEarliestEventDateTime() {
      
      DateTime earliest = new DateTime(1900,1,1);

      IEnumerator e = entries.GetEnumerator();
      // With no entries MoveNext returns false and reading Current throws, so this method needs at
      // least one entry.
      e.MoveNext();

      Entry entry = (Entry)e.Current;

      earliest = entry.published;

      foreach (Entry en in entries) {
        if (en.published < earliest)
          earliest = en.published;
      }

      return earliest;
    }

    public DateTime GetMostRecentEventDateTime() {
      
      // Returns DateTime.MinValue when there are no entries.
      DateTime latest = DateTime.MinValue;
      
      foreach (Entry en in entries) {
        if (en.published > latest)
          latest = en.published;
      }
      return latest;
    }

    public void Sort() {
      entries.Sort();
    }

    public void UpdateWithHTMLURLs() {

      foreach (Entry e in entries) {
        
        string currentBody = e.body;
        string pattern = @"(?<!<.*)(?!.*>)(http:\/\/([\w.]+\/?)\S*)";
        Regex r = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        currentBody = r.Replace(currentBody, "<a href=\"$1\">$1</a>");
        e.body = currentBody;
      }
    }
  }

}
