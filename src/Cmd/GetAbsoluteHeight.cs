using Autodesk.Revit.DB;

using Zenvavan.Operation;
using Status = Zenvavan.Operation.Utility.Status;

using static Zenvavan.Service.Util;

namespace Zenvavan.TalvaVel.Tools.Setting.Cmd {

    public class GetAbsoluteHeight : IOperation<string> {

        private readonly Document doc;
        private readonly ViewPlan plan;
        private readonly double baseElevationMm;

        public GetAbsoluteHeight(Document doc, ViewPlan plan, double baseElevationMm) {
            this.doc = doc;
            this.plan = plan;
            this.baseElevationMm = baseElevationMm;
        }

        public Status Set(out string param) {
            param = string.Empty;
            Level lev = plan.GenLevel;
            double elev = lev.get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();

            // baseElevationMm is divided by 1000 and added to the level elevation after FootToMm,
            // also divided by 1000. For example, 12345 with an elevation converting to 3000 gives
            // 15.345.
            double ar = baseElevationMm / 1000.0 + FootToMm(elev) / 1000.0;
            // "N2" rounds to two decimals with a "." and inserts invariant group separators, which
            // are removed. 15.345 becomes "15.35" and 1234.5 becomes "1234.50".
            string sR = ar.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
            param = sR.Replace(",", string.Empty);
            return Status.Run();
        }

    }
}
