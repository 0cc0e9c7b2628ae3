/*
 * Reads area plans and the project base point from the document, and in Tel Aviv projects fills
 * the cached floor values that are not entered by hand. UpdateFloorsTelAvivParameters compares the
 * given parameter with the ListOfParameters entries by GUID, so it works on copies as well. It
 * calls GetCoordinatesXY directly, without an Operator. It only sets Value on the parameter and
 * writes nothing to the document.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Zenvavan.Operation;
using Zenvavan.Service;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;
using Status = Zenvavan.Operation.Utility.Status;

namespace Zenvavan.TalvaVel.Tools.Cmd
{
    /// <summary>
    /// The area plans of the document, templates left out.
    /// </summary>
    public class GetAreaPlans : IOperation<IEnumerable<ViewPlan>>
    {
        private readonly Document doc;

        public GetAreaPlans(Document doc)
        {
            this.doc = doc;
        }

        public Status Set(out IEnumerable<ViewPlan> param)
        {
            // ToList runs the collector once, so the result can be enumerated again without a new
            // query.
            param = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .Where(e => !e.IsTemplate && e.ViewType == ViewType.AreaPlan)
                .ToList();
            return Status.Run();
        }
    }

    /// <summary>
    /// The project base point in millimetres: east-west, north-south and elevation; null where
    /// the document has no base point.
    /// </summary>
    public class GetCoordinatesXY : IOperation<double[]>
    {
        private readonly Document doc;

        public GetCoordinatesXY(Document doc)
        {
            this.doc = doc;
        }

        public Status Set(out double[] param)
        {
            param = null;
            // Only the first base point found is read.
            var basePoint = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_ProjectBasePoint)
                .FirstElement();
            if (basePoint != null)
            {
                // The order fixes the indices: 0 east-west, 1 north-south, 2 elevation; e.g.
                // 32.8084 ft east-west becomes about 10000 mm at index 0.
                param = new[]
                {
                    BuiltInParameter.BASEPOINT_EASTWEST_PARAM,
                    BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM,
                    BuiltInParameter.BASEPOINT_ELEVATION_PARAM
                }.Select(e => Util.FootToMm(basePoint.get_Parameter(e).AsDouble())).ToArray();
            }
            return Status.Run();
        }
    }

    /// <summary>
    /// In a Tel Aviv project the floor's elevation and its X and Y are not entered: the floor
    /// elevation is the level's and X and Y are the project base point's, in metres.
    /// </summary>
    public class UpdateFloorsTelAvivParameters : IOperation
    {
        private readonly Document doc;
        private readonly DataArea data;
        private readonly Parameter parameter;
        private readonly View view;

        public UpdateFloorsTelAvivParameters(Document doc, DataArea data, Parameter parameter, View view)
        {
            this.doc = doc;
            this.data = data;
            this.parameter = parameter;
            this.view = view;
        }

        public Status Set()
        {
            // Null data also gives a type other than TelAviv, so it ends here too.
            if (data?.ProjectType != ProjectType.TelAviv) return Status.Run();

            var list = ListOfParameters.Get;
            // Only a ViewPlan has a GenLevel; for any other view the elevation keeps its Value.
            if (parameter.Guid == list.CacheFloorElevation.Guid && view is ViewPlan plan)
            {
                parameter.Value = Metres(Util.FootToMm(plan.GenLevel.Elevation));
            }
            else if (parameter.Guid == list.CacheX.Guid || parameter.Guid == list.CacheY.Guid)
            {
                new GetCoordinatesXY(doc).Set(out double[] xy);
                // Without a base point, Value is left as it was.
                if (xy != null) parameter.Value = Metres(xy[parameter.Guid == list.CacheX.Guid ? 0 : 1]);
            }
            return Status.Run();
        }

        private static string Metres(double mm)
        {
            // Invariant culture keeps a dot as the decimal sign; e.g. 3048 mm gives "3.05" and
            // 12345.6 mm gives "12.35".
            return (mm / 1000).ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
