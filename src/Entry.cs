/*
 * Defines a journal entry as public fields plus a typed list of entries. Entries compare by
 * published time, which is what EntryCollection.Sort relies on when it sorts the inner list. The
 * collection adds lookups by entryID on top of CollectionBase.
 */
using System;
using System.Collections;

namespace lj2blogger
{
  public class Entry : IComparable
  {
    public int entryID;
    public string title;
    public string body;
    public DateTime created;
    public DateTime published;
    public DateTime updated;
    public bool privateentry;
    public bool selectedForAction;

    public Entry(int eID, string titleIn, string bodyIn, DateTime createdIn, DateTime publishedIn, DateTime updatedIn) 
    {
      entryID = eID;
      title = titleIn;
      body = bodyIn;
      created = createdIn;
      published = publishedIn;
      updated = updatedIn;
      // Only this constructor marks the entry as selected; the parameterless one leaves
      // selectedForAction false.
      selectedForAction = true;
    }
    
    /// <summary>
    /// XmlSerializer needs this parameterless constructor to rebuild entries in
    /// Journal.DeserializeFromFile.
    /// </summary>
    public Entry() {}

    public int CompareTo(object obj) 
    {
      if (obj is Entry) 
      {
        Entry temp = (Entry) obj;
        return this.published.CompareTo(temp.published);
      }
      throw new ArgumentException("object is not an Entry");
    }
  }

  /// <summary>
  /// Strongly-typed collection of Entry objects.
  /// </summary>
  public class EntryCollection : System.Collections.CollectionBase
  {
    /// <summary>
    /// Gets or Sets the Entry at a specified index
    /// </summary>

    public Entry this[int index]
    {
      get { return (Entry)List[index]; }
      set { List[index] = value; }
    }

    public int Add(Entry value)
    {
      return(List.Add(value));
    }

    public int IndexOf(int index)
    {
      return(List.IndexOf(index));
    }

    public void Insert(int index, Entry value)
    {
      List.Insert(index, value);
    }

    public void Remove(Entry value)
    {
      List.Remove(value);
    }

    public bool Contains(Entry value)
    {
      // If value is not of type Entry, this will return false.
      return(List.Contains(value));
    }

    protected override void OnInsert(int index, Object value)
    {
    }

    protected override void OnRemove(int index, Object value)
    {
    }

    protected override void OnSet(int index, Object oldValue, Object newValue)
    {
    }

    protected override void OnValidate(Object value)
    {
      // The check is for the exact type, so subclasses of Entry are rejected as well as unrelated
      // types.
      if (value.GetType() != typeof(Entry))
        throw new ArgumentException("value must be of type Entry.", "value");
    }

    public void Sort()
    {
      // Sorting InnerList uses Entry.CompareTo, leaving entries in ascending published order, and
      // skips the OnSet hooks.
      this.InnerList.Sort();
    }

    public bool ContainsID(int entryID)
    {
      foreach (Entry e in this.List)
      {
        if (e.entryID == entryID)
          return true;
      }
      return false;
    }

    public Entry fetchID(int entryID) 
    {
      // Linear scan that returns the first entry with the ID.
      foreach (Entry e in this.List) 
      {
        if (e.entryID == entryID)
        {
          return e;
        }
      }

      // With no match a new blank Entry comes back instead of null, so callers check ContainsID
      // first, as Journal.InsertEntries does.
      return new Entry();

    }

  }

}
