using System;
using Autodesk.Revit.DB;
using Zenvavan.Service;

namespace Zenvavan.TalvaVel.Tools.Model.Parameter
{
    /// <summary>
    /// A parameter whose value lives in the view's stored DataView, not in a Revit parameter; it
    /// is never bound to the project.
    /// </summary>
    public class ParameterCached : Parameter
    {
        public ParameterCached(Guid guid, string name, ParameterType parameterType,
            BuiltInParameter linkedBuiltInParameter = BuiltInParameter.INVALID, bool isReadOnly = false)
            : base(guid, name, parameterType, linkedBuiltInParameter, CategoryType.none, isReadOnly)
        {
        }

        protected override Parameter NewInstance()
        {
            return new ParameterCached(Guid, Name, ParameterType, LinkedBuiltInParameter, IsReadOnly);
        }

        /// <summary>
        /// Reads the value stored in the view that owns the given Revit parameter.
        /// </summary>
        public override string GetStringValue(Autodesk.Revit.DB.Parameter parameter)
        {
            return GetStringValue(parameter?.Element);
        }

        public override string GetStringValue(Element element)
        {
            string stored = null;
            element?.GetData<DataView>(DataView.Guid)?.Parameters?.TryGetValue(Guid, out stored);
            return Value = stored ?? string.Empty;
        }

        public override bool Set(Element element)
        {
            if (element == null) return false;
            var data = element.GetData<DataView>(DataView.Guid) ?? new DataView();
            data.Parameters[Guid] = Value ?? string.Empty;
            element.SetData(DataView.Guid, data);
            return true;
        }
    }
}
