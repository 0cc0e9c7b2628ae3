// Stand-in for Revit: parameters, shared-parameter definitions and their bindings to categories.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        readonly Guid? guid;
        object value;

        internal Parameter(Element element, Definition definition, object value = null, Guid? guid = null)
        {
            Element = element;
            Definition = definition;
            this.guid = guid;
            switch (definition.ParameterType)
            {
                case ParameterType.Text: StorageType = StorageType.String; break;
                case ParameterType.Integer:
                case ParameterType.YesNo: StorageType = StorageType.Integer; break;
                default: StorageType = StorageType.Double; break;
            }
            this.value = value ?? (StorageType == StorageType.String ? string.Empty
                : StorageType == StorageType.Integer ? (object)0 : 0.0);
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        /// <summary>
        /// Settable here so a test can make a parameter refuse writes; in Revit IsReadOnly has no
        /// setter.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public bool IsShared => guid.HasValue;
        public Guid GUID => guid ?? throw new InvalidOperationException("The parameter is not a shared parameter.");

        public string AsString() => StorageType == StorageType.String ? (string)value : null;
        public int AsInteger() => StorageType == StorageType.Integer ? (int)value : 0;
        public double AsDouble() => StorageType == StorageType.Double ? (double)value : 0.0;

        /// <summary>The value in display units: millimetres, square and cubic metres.</summary>
        public string AsValueString()
        {
            // Revit formats by the document's unit settings, but this stub always converts
            // internal feet to millimetres (×304.8), square feet to square metres (×0.09290304)
            // and cubic feet to cubic metres (×0.028316846592), then rounds to two decimals with a
            // dot: a length of 10 ft gives "3048".
            if (StorageType == StorageType.Double)
                return ((double)value * DisplayFactor).ToString("0.##", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool Set(string text) => StorageType == StorageType.String && Write(text);
        public bool Set(int number) => StorageType == StorageType.Integer && Write(number);
        public bool Set(double number) => StorageType == StorageType.Double && Write(number);

        public bool SetValueString(string text)
        {
            // Revit reads the text by the document's units, but this stub parses with the
            // invariant culture and divides by the same fixed factor, so "3048" on a length stores
            // 10 ft.
            if (StorageType == StorageType.Double
                && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                return Write(d / DisplayFactor);
            if (StorageType == StorageType.Integer && int.TryParse(text, out var i))
                return Write(i);
            return false;
        }

        double DisplayFactor
        {
            get
            {
                switch (Definition.ParameterType)
                {
                    case ParameterType.Length: return 304.8;
                    case ParameterType.Area: return 0.09290304;
                    case ParameterType.Volume: return 0.028316846592;
                    default: return 1.0;
                }
            }
        }

        bool Write(object newValue)
        {
            if (IsReadOnly) return false;
            var old = value;
            Element.Change(() => value = old);
            value = newValue;
            return true;
        }
    }

    public abstract class Definition
    {
        protected Definition(string name, ParameterType type)
        {
            Name = name;
            ParameterType = type;
        }

        public string Name { get; }
        public ParameterType ParameterType { get; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ParameterType type) : base(name, type) { }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(ExternalDefinitionCreationOptions options) : base(options.Name, options.Type)
        {
            GUID = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
        }

        public Guid GUID { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public ParameterType Type { get; }
        public Guid GUID { get; set; }
        public bool UserModifiable { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>A shared-parameter file, kept in memory by the application for its path.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename) { Filename = filename; }
        public string Filename { get; }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class DefinitionGroups
    {
        readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        public DefinitionGroup this[string name] => groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (this[name] != null) throw new ArgumentException($"The group {name} already exists.");
            var group = new DefinitionGroup(name);
            groups.Add(group);
            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions
    {
        readonly List<ExternalDefinition> items = new List<ExternalDefinition>();

        public Definition this[string name] => items.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (this[options.Name] != null) throw new ArgumentException($"The definition {options.Name} already exists.");
            var definition = new ExternalDefinition(options);
            items.Add(definition);
            return definition;
        }
    }

    public class CategorySet
    {
        readonly List<Category> items = new List<Category>();

        public bool Insert(Category category)
        {
            if (category == null) throw new ArgumentNullException(nameof(category));
            if (Contains(category)) return false;
            items.Add(category);
            return true;
        }

        public bool Contains(Category category) => category != null && items.Any(c => c.Id == category.Id);
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>
    /// The shared parameters bound to categories: a bound parameter stands on every element of
    /// those categories, each with a value of its own.
    /// </summary>
    public class BindingMap
    {
        readonly Document doc;
        readonly List<Entry> entries = new List<Entry>();

        internal BindingMap(Document doc) { this.doc = doc; }

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            var external = key as ExternalDefinition
                ?? throw new ArgumentException("Only a shared parameter definition can be bound here.");
            if (entries.Any(e => e.Guid == external.GUID)) return false;
            var element = doc.Create(new SharedParameterElement(external.Name, external.GUID));
            var entry = new Entry
            {
                Guid = external.GUID,
                Binding = (ElementBinding)item,
                Definition = new InternalDefinition(external.Name, external.ParameterType) { Id = element.Id }
            };
            entries.Add(entry);
            doc.Modify(() => entries.Remove(entry));
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator()
        {
            return new DefinitionBindingMapIterator(entries.Select(e => (Definition)e.Definition).ToList());
        }

        internal void Remove(Guid guid)
        {
            var index = entries.FindIndex(e => e.Guid == guid);
            if (index < 0) return;
            var entry = entries[index];
            entries.RemoveAt(index);
            doc.Modify(() => entries.Insert(index, entry));
        }

        internal Parameter GetParameter(Element element, Guid guid)
        {
            var entry = entries.FirstOrDefault(e => e.Guid == guid);
            if (entry == null || !entry.Binding.Categories.Contains(element.Category)) return null;
            if (!entry.Values.TryGetValue(element.Id.IntegerValue, out var p))
                entry.Values[element.Id.IntegerValue] = p = new Parameter(element, entry.Definition, null, guid);
            return p;
        }

        internal IEnumerable<Parameter> GetParameters(Element element)
        {
            return entries.Select(e => GetParameter(element, e.Guid)).Where(p => p != null).ToList();
        }

        class Entry
        {
            public Guid Guid;
            public ElementBinding Binding;
            public InternalDefinition Definition;
            public readonly Dictionary<int, Parameter> Values = new Dictionary<int, Parameter>();
        }
    }

    public class DefinitionBindingMapIterator
    {
        readonly IList<Definition> keys;
        int index = -1;

        internal DefinitionBindingMapIterator(IList<Definition> keys) { this.keys = keys; }

        public void Reset() => index = -1;
        public bool MoveNext() => ++index < keys.Count;
        public Definition Key => keys[index];
    }
}
