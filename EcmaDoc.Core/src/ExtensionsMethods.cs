using EcmaDoc.Core.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EcmaDoc.Core {
  public static class ExtensionsMethods {
    /// <summary>
    /// The receiver only carries the call; T picks the enum. A numeric string must equal a defined
    /// value, and any other string is parsed by name, ignoring case.
    /// </summary>
    public static bool TryParse<T>(this Enum type, string value, out T returnValue) {
      returnValue = default(T);

      int intValue;
      if (int.TryParse(value, out intValue)) {
        if (Enum.IsDefined(typeof(T), intValue)) {
          returnValue = (T)(object)intValue;
          return true;
        }
      } else {
        try {
          // Enum.Parse also takes comma-separated names, which can give combined values.
          returnValue = (T)Enum.Parse(typeof(T), value, true);
          return true;
        } catch (ArgumentException) {
        }      
      }
      return false;
    }

    public static string Join(this IEnumerable list, string separator) {
      // The list is walked twice, once to count and once to join, so it must give the same items
      // on each pass.
      int count = list.Cast<object>().Count();
      StringBuilder builder = new StringBuilder();
      int index = 0;
      foreach (object item in list) {
        // A null item adds an empty piece and still gets separators around it.
        builder.Append(item == null ? string.Empty : item.ToString());
        if (++index < count) {
          builder.Append(separator);
        }
      }
      return builder.ToString();
    }

    public static List<T> Duplicate<T>(this IEnumerable list) {
      List<T> duplicate = new List<T>();
      // Each item is cast to T, so an item of another type throws.
      foreach (T item in list) {
        duplicate.Add(item);
      }
      return duplicate;
    }

    public static bool ContainsItem(this List<List<object>> instance, object item) {
      bool found = false;
      foreach (List<object> outerItem in instance) {
        foreach (object innerItem in outerItem) {
          // Compares references, not Equals, so an equal but different instance is not found.
          if (innerItem == item) {
            found = true;
            break;
          }
        }
        if (found) {
          break;
        }
      }
      return found;
    }

    public static bool ContainsItemAfterIndex(this List<List<object>> instance, object item, int index) {
      bool found = false;
      // The index is exclusive, so a search after 0 starts at position 1 of each inner list.
      int startIndex = index + 1;
      foreach (List<object> outerItem in instance) {
        if (outerItem.Count > startIndex) {
          for (int i = startIndex; i < outerItem.Count; i++) {
            if (outerItem[i] == item) {
              found = true;
              break;
            }
          }
        }
        if (found) {
          break;
        }
      }
      return found;
    }

    public static List<T> Flatten<T>(this List<List<object>> instance) {
      List<T> flattened = new List<T>();
      foreach (List<object> outer in instance) {
        foreach (object item in outer) {
          // Keeps the first occurrence and skips later repeats; a linear Contains makes this
          // quadratic on large inputs.
          if (item is T && !flattened.Contains((T)item)) {
            flattened.Add((T)item);
          }
        }
      }
      return flattened;
    }

    /// <summary>
    /// Extension method for List&lt;PathInfo&gt; that returns true if the supplied path
    /// is already contained within one of the items.
    /// </summary>
    /// <param name="instance">The invocation instance.</param>
    /// <param name="path">The path to look for. This must be an exact match, relative
    /// paths won't be auto-converted.</param>
    /// <returns>True if the list contains the path, false if not.</returns>
    public static bool Contains(this List<PathInfo> instance, string path) {
      bool found = false;
      foreach (PathInfo item in instance) {
        if (item.Path == path) {
          found = true;
          break;
        }
      }
      return found;
    }

    /// <summary>
    /// Extension method for List&lt;PathInfo&gt; that removes the specified path,
    /// if the list contains it.
    /// </summary>
    /// <param name="instance">The invocation instance.</param>
    /// <param name="path">The path to be removed. This must be an exact match,
    /// relative paths won't be auto-converted.</param>
    public static void Remove(this List<PathInfo> instance, string path) {
      // When no path matches, FirstOrDefault gives null and IndexOf returns -1, so nothing is
      // removed.
      int index = instance.IndexOf(instance.Where(i => i.Path == path).FirstOrDefault());
      if (index != -1) {
        instance.RemoveAt(index);
      }
    }
  }
}
