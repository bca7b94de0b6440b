/*
 * Holds child elements of one parent element and keeps ownership rules: an element whose parent
 * has a different ID can't be added, and every added element gets this list's parent and inner
 * list as its own. The copy constructor deep-copies the elements through Clone for a new parent.
 * Lookups work by ID, or by name and attribute values, and return default when nothing matches.
 * Enumeration runs over a snapshot, so callers may change the list while they loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Unity.Android.Gradle.Manifest
{
  /// <summary>
  /// List of manifest elements with validation of element ownership.
  /// </summary>
  /// <typeparam name="T">Type of element contained in the list.</typeparam>
  public class ElementsList<T> : IEnumerable<T> where T : BaseElement
  {
    /// <summary>
    /// The inner list is also handed to each element through SetParentList, so elements and this
    /// wrapper refer to the same list.
    /// </summary>
    List<T> m_List;
    BaseElement m_Parent;

    internal BaseElement Parent => m_Parent;

    /// <summary>
    /// Starts empty; elements gain this parent only when added.
    /// </summary>
    internal ElementsList(BaseElement parent)
    {
      m_Parent = parent;
      m_List = new List<T>();
    }

    internal ElementsList(ElementsList<T> elementList, BaseElement parent)
    {
      m_Parent = parent;
      m_List = new List<T>();
      foreach(var el in elementList.m_List)
      {
        // Each source element is cloned rather than moved, then given the new parent and the new
        // inner list, so the source list keeps its own elements.
        var element = (T)el.Clone();
        element.Parent = parent;
        element.SetParentList(m_List);
        m_List.Add(element);
      }
    }

    /// <summary>
    /// Get element at specific index.
    /// </summary>
    /// <param name="index">Index of the element in the list.</param>
    public T this[int index]
    {
      get { return m_List[index]; }
      // The setter goes through SetElement, so a value from another parent throws just as it does
      // in AddElement.
      internal set { m_List[index] = SetElement(value); }
    }

    /// <summary>
    /// Number of elements in the list.
    /// </summary>
    public int Count 
    {
      get { return m_List.Count; }
    }

    /// <summary>
    /// Returns the live inner list, not a copy.
    /// </summary>
    internal IList ToList()
    {
      return m_List;
    }

    /// <summary>
    /// Add an element to the list.
    /// </summary>
    /// <param name="element">The element that's being added to the list.</param>
    public void AddElement(T element)
    {
      m_List.Add(SetElement(element));
    }

    /// <summary>
    /// Elements with no parent, or a parent with the same ID as this list's, are accepted; any
    /// other parent raises ArgumentException before anything changes.
    /// </summary>
    private T SetElement(T element)
    {
      if(element.Parent != null && Parent.GetID() != element.Parent.GetID())
        throw new ArgumentException(string.Format("Element of type \"{0}\" with ID \"{1}\" already belongs to a parent element with ID \"{2}\").", 
          element.GetType().Name, element.GetID(), element.Parent.GetID()));
      // Adopting the element means setting both its parent and the list it lives in, so the
      // element and this list stay in agreement.
      element.Parent = m_Parent;
      element.SetParentList(ToList());
      return element;
    }

    /// <summary>
    /// Add a whole collection of elements to the list.
    /// </summary>
    /// <param name="elements">Collection of elements that are being added to the list.</param>
    public void AddElementsRange(IEnumerable<T> elements)
    {
      foreach(var element in elements)
      {
        AddElement(element);
      }
    }

    /// <summary>
    /// Search within the list for the element with the specific identifier.
    /// </summary>
    /// <param name="elementID">Identifier of the searched element.</param>
    /// <returns>Found element, or default instance if something isn't found.</returns>
    public T GetElement(uint elementID)
    {
      // Linear scan; the first element with a matching ID wins.
      foreach(var el in m_List)
      {
        if(el.GetID() == elementID)
          return el;
      }
      return default(T);
    }

    /// <summary>
    /// Get element which has specified attributes.
    /// </summary>
    /// <param name="attributes">The list of attributes to search in.</param>
    /// <returns>Element with specific attributes or default if that element doesn't exist.</returns>
    public T GetElement(Dictionary<string, string> attributes)
    {
      // A null name means the name is not checked.
      return GetElement(null, attributes);
    }

    /// <summary>
    /// Get element with specific name and attributes.
    /// </summary>
    /// <param name="name">Name of the searched element.</param>
    /// <param name="attributes">The list of element attributes.</param>
    /// <returns>Element with defined name and attributes or default if that element doesn't exist.</returns>
    public T GetElement(string name, Dictionary<string, string> attributes)
    {
      // Returns the first element that passes both tests. A null or empty name matches any name; a
      // null dictionary matches only elements with no attributes, while an empty dictionary
      // matches every element because All is true on no entries. For example, {"name": "x"}
      // matches an element whose custom attribute "name" has the value "x".
      return m_List.FirstOrDefault(
        el =>
        {
          if(!string.IsNullOrEmpty(name) && el.GetName() != name)
            return false;
          // Empty dictionaries don't mean that element's attribute count is zero
          if(attributes == null)
            return el.GetAllAttributes().Count == 0;
          return attributes.All(attr =>
          {
            // A missing attribute counts as no match, so every key in the dictionary must be
            // present with the same value.
            BaseAttribute elementAttribute = el.GetCustomAttribute(attr.Key);
            return elementAttribute != null && elementAttribute.Value == attr.Value;
          });
        });
    }

    /// <summary>
    /// Remove an element with a specific identifier from the list
    /// </summary>
    /// <param name="elementID">Identifier of the element that's being removed.</param>
    /// <returns>The element that has been removed, or default if the ID didn't match anything.</returns>
    public T RemoveElement(uint elementID)
    {
      // When no element has the ID, nothing is removed and default is returned.
      var element = GetElement(elementID);
      return element == null ? default(T) : (T)element.Remove();
    }

    /// <summary>
    /// Retrieve an enumerator of the list elements.
    /// </summary>
    /// <returns>An enumerator for elements.</returns>
    public IEnumerator<T> GetEnumerator()
    {
      // The copy means that adding or removing inside a foreach won't invalidate the enumerator.
      return new List<T>(m_List).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator ()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Remove all elements from the list, in this way you can also remove all custom elements.
    /// </summary>
    public void Clear()
    {
      // Only empties the inner list.
      m_List.Clear();
    }
  }
}
