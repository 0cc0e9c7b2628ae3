// Stand-in for Revit: the elements of an in-memory document and their collector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class ElementSet : List<Element> { }

    public class Element
    {
        readonly Dictionary<BuiltInParameter, Parameter> builtIn = new Dictionary<BuiltInParameter, Parameter>();
        readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        readonly BuiltInCategory category;
        string name;

        /// <summary>
        /// Revit elements have no public constructor and come only from the model or creation
        /// methods; here elements, levels, views, areas and the rest are made directly with new.
        /// </summary>
        public Element(string name, BuiltInCategory category = BuiltInCategory.INVALID)
        {
            this.name = name;
            this.category = category;
        }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public Category Category => category == BuiltInCategory.INVALID ? null : Document?.Settings.Categories[category];
        internal BuiltInCategory BuiltInCategory => category;

        public virtual string Name
        {
            get => name;
            set
            {
                var old = name;
                Change(() => name = old);
                name = value;
            }
        }

        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => TypeId;

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return builtIn.TryGetValue(parameterId, out var p) ? p : null;
        }

        public Parameter get_Parameter(Guid guid)
        {
            return Document?.ParameterBindings.GetParameter(this, guid);
        }

        public IList<Parameter> Parameters
        {
            get
            {
                var shared = Document?.ParameterBindings.GetParameters(this) ?? Enumerable.Empty<Parameter>();
                return builtIn.Values.Concat(shared).ToList();
            }
        }

        /// <summary>Adds a built-in parameter, as the host does for each kind of element.</summary>
        protected internal Parameter AddBuiltIn(BuiltInParameter id, ParameterType type, object value = null)
        {
            var p = new Parameter(this, new InternalDefinition(id.ToString(), type), value);
            builtIn[id] = p;
            return p;
        }

        public Entity GetEntity(Schema schema)
        {
            return entities.TryGetValue(schema.GUID, out var e) ? e : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            var guid = entity.Schema.GUID;
            entities.TryGetValue(guid, out var old);
            Change(() => { if (old == null) entities.Remove(guid); else entities[guid] = old; });
            entities[guid] = entity;
        }

        public bool DeleteEntity(Schema schema)
        {
            if (!entities.TryGetValue(schema.GUID, out var old)) return false;
            Change(() => entities[schema.GUID] = old);
            return entities.Remove(schema.GUID);
        }

        internal virtual bool IsVisibleIn(View view) => false;

        /// <summary>Records the undo of a change; an element not yet in a document changes freely.</summary>
        internal void Change(Action undo) => Document?.Modify(undo);
    }

    public class Category
    {
        internal Category(BuiltInCategory bic)
        {
            BuiltInCategory = bic;
            Id = new ElementId((int)bic);
            // Revit gives the localized display name, which has spaces; here the name is the enum
            // name without its OST_ prefix, so OST_ProjectBasePoint gives ProjectBasePoint.
            Name = bic.ToString().Replace("OST_", string.Empty);
        }

        internal BuiltInCategory BuiltInCategory { get; }
        public ElementId Id { get; }
        public string Name { get; }
    }

    public class Categories
    {
        readonly Dictionary<BuiltInCategory, Category> items = new Dictionary<BuiltInCategory, Category>();

        public Category this[BuiltInCategory bic]
        {
            get
            {
                if (!items.TryGetValue(bic, out var c)) items[bic] = c = new Category(bic);
                return c;
            }
        }
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class ProjectInfo : Element
    {
        public ProjectInfo() : base("Project Information", BuiltInCategory.OST_ProjectInformation) { }
    }

    public class BasePoint : Element
    {
        public BasePoint(double eastWest, double northSouth, double elevation)
            : base("Project Base Point", BuiltInCategory.OST_ProjectBasePoint)
        {
            AddBuiltIn(BuiltInParameter.BASEPOINT_EASTWEST_PARAM, ParameterType.Length, eastWest);
            AddBuiltIn(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM, ParameterType.Length, northSouth);
            AddBuiltIn(BuiltInParameter.BASEPOINT_ELEVATION_PARAM, ParameterType.Length, elevation);
        }
    }

    public class Level : Element
    {
        public Level(string name, double elevation) : base(name, BuiltInCategory.OST_Levels)
        {
            AddBuiltIn(BuiltInParameter.LEVEL_ELEV, ParameterType.Length, elevation);
        }

        public double Elevation => get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
        /// <summary>
        /// Revit reports this relative to the project origin, whatever the level's elevation base;
        /// here it simply repeats Elevation.
        /// </summary>
        public double ProjectElevation => Elevation;
    }

    public class AreaScheme : Element
    {
        public AreaScheme(string name) : base(name, BuiltInCategory.OST_AreaSchemes) { }
    }

    public class ViewFamilyType : Element
    {
        public ViewFamilyType(string name, ViewFamily family) : base(name) { ViewFamily = family; }
        public ViewFamily ViewFamily { get; }
    }

    public class View : Element
    {
        ElementId templateId = ElementId.InvalidElementId;

        public View(string name, ViewType viewType, bool isTemplate = false, Level level = null) : base(name, BuiltInCategory.OST_Views)
        {
            GenLevel = level;
            ViewType = viewType;
            IsTemplate = isTemplate;
            AddBuiltIn(BuiltInParameter.VIEW_DETAIL_LEVEL, ParameterType.Integer, 2);
            AddBuiltIn(BuiltInParameter.PLAN_ALBUM_SHEET_NUMBER, ParameterType.Text, string.Empty);
        }

        public ViewType ViewType { get; }
        public bool IsTemplate { get; }
        public Level GenLevel { get; }
        public virtual XYZ Origin => new XYZ(0, 0, 0);

        public ElementId ViewTemplateId
        {
            get => templateId;
            set
            {
                var old = templateId;
                Change(() => templateId = old);
                templateId = value;
            }
        }
    }

    public class ViewPlan : View
    {
        public ViewPlan(string name, ViewType viewType, Level level, AreaScheme areaScheme = null, bool isTemplate = false)
            : base(name, viewType, isTemplate, level)
        {
            AreaScheme = areaScheme;
        }

        public AreaScheme AreaScheme { get; }
        public override XYZ Origin => new XYZ(0, 0, GenLevel?.Elevation ?? 0);

        /// <summary>A new area plan of the scheme on the level, typed by the area plan family type named as the scheme.</summary>
        public static ViewPlan CreateAreaPlan(Document document, ElementId areaSchemeId, ElementId levelId)
        {
            var scheme = (AreaScheme)document.GetElement(areaSchemeId);
            var level = (Level)document.GetElement(levelId);
            var type = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .FirstOrDefault(t => t.ViewFamily == ViewFamily.AreaPlan && t.Name == scheme.Name);
            if (type == null) type = document.Create(new ViewFamilyType(scheme.Name, ViewFamily.AreaPlan));
            return document.Create(new ViewPlan(level.Name, ViewType.AreaPlan, level, scheme) { TypeId = type.Id });
        }
    }

    public class SpatialElement : Element
    {
        public SpatialElement(string name, BuiltInCategory category, Level level) : base(name, category) { Level = level; }
        public Level Level { get; }
    }

    public class Area : SpatialElement
    {
        public Area(string name, Level level, AreaScheme areaScheme, double area) : base(name, BuiltInCategory.OST_Areas, level)
        {
            AreaScheme = areaScheme;
            AddBuiltIn(BuiltInParameter.ROOM_AREA, ParameterType.Area, area);
        }

        public AreaScheme AreaScheme { get; }

        internal override bool IsVisibleIn(View view)
        {
            return view is ViewPlan plan && plan.AreaScheme?.Id == AreaScheme?.Id && plan.GenLevel?.Id == Level?.Id;
        }
    }

    public class SharedParameterElement : Element
    {
        internal SharedParameterElement(string name, Guid guid) : base(name, BuiltInCategory.OST_SharedParameters)
        {
            GuidValue = guid;
        }

        public Guid GuidValue { get; }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> items;

        public FilteredElementCollector(Document document)
        {
            // Revit throws when a collector with no filter applied is enumerated; here the
            // document's elements come back unfiltered.
            items = document.Elements;
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = (View)document.GetElement(viewId);
            // Only areas whose scheme and level match the plan count as visible here, since every
            // other element answers false; Revit collects every element visible in the view.
            items = document.Elements.Where(e => e.IsVisibleIn(view));
        }

        public FilteredElementCollector OfClass(Type type)
        {
            items = items.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            items = items.Where(e => e.BuiltInCategory == category);
            return this;
        }

        public Element FirstElement() => items.FirstOrDefault();

        public IList<Element> ToElements() => items.ToList();

        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
