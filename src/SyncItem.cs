/*
 * Holds the items listed by a LiveJournal syncitems call, each with name, action, time text and a
 * downloaded flag, in a typed list. Only items whose names start with a prefix read from resources
 * are kept. The list reports the newest time and how many items are not yet downloaded, and
 * earliestDateTime returns the oldest time while also marking that item downloaded.
 */
using System;
using System.Collections;

namespace lj2blogger
{
  public struct SyncItem 
  {
    public string item, action, time;
    /// <summary>
    /// Private and changed only through SetDownloaded; a copy taken from the collection must be
    /// stored back for a change to stay.
    /// </summary>
    private bool downloaded;

    public SyncItem(string item, string action, string time) 
    {
      this.item = item;
      this.action = action;
      this.time = time;
      downloaded = false;
    }

    public void SetDownloaded(bool downld) 
    {
      downloaded = downld;
    }

    public bool GetDownloaded() 
    {
      return downloaded;
    }
  }

  /// <summary>
  /// Strongly-typed collection of SyncItem objects.
  /// </summary>
  [Serializable()]
      public class SyncItemCollection : System.Collections.CollectionBase
  {
    private static readonly string _logentryprefix = 
      ConstReader.GetString("_logentryprefix");

    /// <summary>
    /// Gets or Sets the SyncItem at a specified index
    /// </summary>
    public SyncItem this[int index]
    {
      get { return (SyncItem)List[index]; }
      set { List[index] = value; }
    }

    public int Add(SyncItem value)
    {
      return(List.Add(value));
    }

    public int IndexOf(SyncItem value)
    {
      return(List.IndexOf(value));
    }

    public void Insert(int index, SyncItem value)
    {
      List.Insert(index, value);
    }

    public void Remove(SyncItem value)
    {
      List.Remove(value);
    }

    public bool Contains(SyncItem value)
    {
      return(List.Contains(value));
    }

    protected override void OnValidate(Object value)
    {
      base.OnValidate(value);
      // CollectionBase calls this before inserts and sets, so anything but a boxed SyncItem is
      // rejected.
      if (! (value is SyncItem))
        throw new ArgumentException("Collection only supports SyncItem objects.");
    }

    public DateTime mostRecentDateTime(bool ConsiderDownloaded) 
    {
      DateTime latestDate = DateTime.MinValue; 

      foreach (SyncItem s in List)
      {
        // When ConsiderDownloaded is false, downloaded items are skipped; if none remain the
        // result is DateTime.MinValue.
        if (ConsiderDownloaded || !s.GetDownloaded())
        {
          // Times are parsed with DateTime.Parse under the current culture.
          DateTime sDate = DateTime.Parse(s.time);
          if (latestDate < sDate) 
          {
            latestDate = sDate;
          }
        }
      }

      return latestDate;
    }

    public DateTime earliestDateTime(bool ConsiderDownloaded)
    {
      // If no item qualifies, index 0 stays chosen and DateTime.MaxValue is returned, yet the item
      // at index 0 is still moved and marked; an empty list throws.
      int earliestIndex = 0;
      DateTime earliestDate = DateTime.MaxValue;

      for (int i = 0; i < List.Count; i++) 
      {
        if (ConsiderDownloaded == true || ((SyncItem)List[i]).GetDownloaded() == false) 
        {
          DateTime sDate = DateTime.Parse(((SyncItem)List[i]).time);
          if (earliestDate > sDate) 
          {
            earliestDate = sDate;
            earliestIndex = i;
          }
        }
      }

      // The chosen item is removed, flagged and appended, so order shifts on each call: times
      // 10:00, 09:00, 11:00 become 10:00, 11:00, 09:00 with the last marked downloaded.
      SyncItem temp = (SyncItem)List[earliestIndex];
      List.RemoveAt(earliestIndex);
      temp.SetDownloaded(true);
      List.Add(temp);
      return earliestDate;
    }


    public void InsertSyncItemsLogOnly(SyncItem[] items)
    {
      foreach (SyncItem element in items)
      {
        // Items whose names lack the prefix are dropped without notice.
        if (element.item.StartsWith(_logentryprefix)) //it's a log entry
          List.Add(element);
      }
    }

    public int itemsToDownload() 
    {
      int result = 0;

      foreach (SyncItem s in List) 
      {
        if (s.GetDownloaded() == false)
          result++;

      }

      return result;
    }

  }

}
