// Stands in for the engine's retained-mode UI (UnityEngine.UIElements): a tree of named elements
// with the members the editor windows use. A UXML file is read into elements by tag and name.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// VisualTreeAsset takes UXML text, not an imported asset. Unlike the engine's, CloneTree knows
    /// only the Button, Label and Toggle tags: any other tag, such as TextField, becomes a plain
    /// VisualElement. Every attribute except name, text and label is dropped, including styles and
    /// classes.
    /// </summary>
    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }
    }

    public struct StyleLength
    {
        public Length value;
    }

    public struct StyleFloat
    {
        public float value;
        public StyleFloat(float v) { value = v; }
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public class IStyle
    {
        public StyleLength minWidth { get; set; }
        public StyleFloat opacity { get; set; } = 1f;
    }

    public class VisualElement
    {
        readonly List<VisualElement> m_Children = new List<VisualElement>();
        readonly List<string> m_Classes = new List<string>();

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style { get; } = new IStyle();
        public bool visible { get; set; } = true;
        public bool enabledSelf { get; private set; } = true;
        public List<string> StyleSheets { get; } = new List<string>();
        public IEnumerable<VisualElement> Children() => m_Children;

        public void Add(VisualElement child) => Insert(m_Children.Count, child);
        public void Insert(int index, VisualElement child)
        {
            child.parent?.Remove(child);
            child.parent = this;
            m_Children.Insert(index, child);
        }
        public void Remove(VisualElement child)
        {
            if (m_Children.Remove(child))
                child.parent = null;
        }
        public void Clear()
        {
            foreach (var c in m_Children) c.parent = null;
            m_Children.Clear();
        }
        public int IndexOf(VisualElement child) => m_Children.IndexOf(child);
        public bool Contains(VisualElement child) => m_Children.Contains(child);
        public void SetEnabled(bool value) => enabledSelf = value;
        public void AddToClassList(string className) => m_Classes.Add(className);
        public void AddStyleSheetPath(string path) => StyleSheets.Add(path);

        /// <summary>First element below this one (itself included) of type T with the given name and class.</summary>
        public T Q<T>(string name = null, string className = null) where T : VisualElement
        {
            if (this is T t && (name == null || this.name == name) && (className == null || m_Classes.Contains(className)))
                return t;
            foreach (var c in m_Children)
                if (c.Q<T>(name, className) is T found)
                    return found;
            return null;
        }
        public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label(string text = "") { this.text = text; }
    }

    public class Button : TextElement
    {
        public event Action clicked;
        public void Click() => clicked?.Invoke();
    }

    public class ChangeEvent<T>
    {
        public T previousValue, newValue;
    }

    public class Toggle : VisualElement
    {
        bool m_Value;
        event Action<ChangeEvent<bool>> m_Changed;

        public Toggle(string label)
        {
            var text = new Label(label) { name = "label" };
            text.AddToClassList("unity-toggle__label");
            Add(text);
            var check = new VisualElement();
            check.AddToClassList("unity-checkmark");
            Add(check);
        }

        public string label => Q<Label>().text;
        public bool value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                var e = new ChangeEvent<bool> { previousValue = m_Value, newValue = value };
                m_Value = value;
                m_Changed?.Invoke(e);
            }
        }
        public void RegisterValueChangedCallback(Action<ChangeEvent<bool>> callback) => m_Changed += callback;
    }

    public class VisualTreeAsset : Object
    {
        readonly XElement m_Root;
        public VisualTreeAsset(string uxml) { m_Root = XElement.Parse(uxml); }

        /// <summary>Adds one element per UXML element below the root: Button, Label, Toggle or a plain element.</summary>
        public void CloneTree(VisualElement target)
        {
            foreach (var e in m_Root.Elements())
                target.Add(Create(e));
        }

        static VisualElement Create(XElement e)
        {
            var text = (string)e.Attribute("text") ?? "";
            VisualElement ve = e.Name.LocalName switch
            {
                "Button" => new Button { text = text },
                "Label" => new Label(text),
                "Toggle" => new Toggle((string)e.Attribute("label") ?? ""),
                _ => new VisualElement()
            };
            ve.name = (string)e.Attribute("name");
            foreach (var c in e.Elements())
                ve.Add(Create(c));
            return ve;
        }
    }
}
