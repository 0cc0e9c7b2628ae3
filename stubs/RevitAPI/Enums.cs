// Stand-in for Revit: the enumerations of the Revit API that the settings module names.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit's built-in category and parameter values are large negative numbers; these are small
    /// counting values, so ids built from them differ.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Areas,
        OST_AreaSchemes,
        OST_Levels,
        OST_ProjectBasePoint,
        OST_ProjectInformation,
        OST_SharedParameters,
        OST_Views
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        BASEPOINT_EASTWEST_PARAM,
        BASEPOINT_ELEVATION_PARAM,
        BASEPOINT_NORTHSOUTH_PARAM,
        LEVEL_ELEV,
        PLAN_ALBUM_SHEET_NUMBER,
        ROOM_AREA,
        VIEW_DETAIL_LEVEL
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA }

    public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, YesNo }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum ViewType { Undefined, FloorPlan, AreaPlan }

    public enum ViewFamily { Invalid, FloorPlan, AreaPlan }

    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    public enum FailureSeverity { None, Warning, Error }

    public enum FailureProcessingResult { Continue, ProceedWithRollBack }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}
