// Stand-in for Revit: the user-interface side of the API that starts a command.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Numbered here Cancelled 0, Succeeded 1, Failed 2; in Revit they are 1, 0 and -1, so
    /// default(Result) differs.
    /// </summary>
    public enum Result { Cancelled, Succeeded, Failed }

    public interface IExternalApplication { }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document, View activeView)
        {
            Document = document;
            ActiveView = activeView;
        }

        public Document Document { get; }
        public View ActiveView { get; set; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        ICollection<ElementId> ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(ids);
        public void SetElementIds(ICollection<ElementId> elementIds) => ids = new List<ElementId>(elementIds);
    }
}
