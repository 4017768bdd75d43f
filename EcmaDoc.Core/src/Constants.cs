/*
 * Shared lookup tables that CodeItem.SaveMembers reads when serializing members: which item kinds
 * are written, in what order, and under which plural element name.
 */
using System;
using System.Collections.Generic;

namespace EcmaDoc.Core {
  /// <summary>
  /// Contains the contants used throughout the EcmaDoc codebase.
  /// </summary>
  public static class Constants {
    /// <summary>
    /// Maps a member's lowercase node name to the element that groups it, e.g. "class" members go
    /// under "classes". SaveMembers throws if a node name is missing here.
    /// </summary>
    public static IDictionary<string, string> NamePluralizationDictionary =
      new Dictionary<string, string> {
        { "namespace", "namespaces" },
        { "class", "classes" },
        { "function", "functions" },
        { "property", "properties" },
        { "document", "documents" },
        { "method", "methods" },
        { "object", "objects" },
        { "project", "projects" },
        { "event", "events" },
        { "enumeration", "enumerations" },
        { "value", "values" },
        { "variable", "variables" },
      };

    /// <summary>
    /// Members whose ItemType is not in this list are not written by SaveMembers, and groups appear
    /// in this order.
    /// </summary>
    public static List<ItemType> ExportOrder = new List<ItemType>() {
      ItemType.Project,
      ItemType.Namespace,
      ItemType.Class,
      ItemType.Function,
      ItemType.Object,
      ItemType.Enumeration,
      ItemType.Event,
    };
  }
}
