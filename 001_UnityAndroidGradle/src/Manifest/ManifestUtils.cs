/*
 * Small helpers shared by the manifest element classes: a checked cast between element types,
 * null-tolerant cloning, and copies of a string list and of an attribute dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Android.Gradle.Manifest
{
  internal static class ManifestUtils
  {
    internal static T CastElement<T>(BaseElement element)
      where T : BaseElement
    {
      // Throws ArgumentException instead of returning null when the element is of another type.
      var result = element as T;
      if(result == null)
        throw new ArgumentException(string.Format("Element cannot be cast to {0}.", typeof(T)));
      return result;
    }

    internal static T CloneElement<T>(T element)
      where T : BaseElement
    {
      // A null element passes through as null instead of throwing.
      return (element == null) ? null : (T)(element.Clone());
    }

    internal static List<string> CloneCustomElementsList(List<string> list)
    {
      var newList = new List<string>();
      // Makes a new list, so adding to or removing from the copy leaves the original list
      // unchanged.
      foreach(var item in list)
        newList.Add(item);
      return newList;
    }

    internal static Dictionary<string, T> CloneDictionary<T>(BaseElement parent, Dictionary<string, T> dict)
      where T : BaseAttribute
    {
      // Keys are kept, and each value is rebuilt as an AttributeString bound to the given parent.
      return dict.ToDictionary(entry => entry.Key, entry => (new AttributeString(parent, (entry.Value as AttributeString)) as T));
    }
  }
}
