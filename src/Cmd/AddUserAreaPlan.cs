using Autodesk.Revit.DB;

using Zenvavan.Operation;
using Zenvavan.TalvaVel.Tools.Cmd;
using Zenvavan.TalvaVel.Tools.Model;
using Status = Zenvavan.Operation.Utility.Status;

namespace Zenvavan.TalvaVel.Tools.Setting.Cmd {

    /// <summary>
    /// The floors dialog lists only the user's area plans, so an area plan of a project joins
    /// them when the dialog opens on it; the data is stored in a transaction of its own.
    /// </summary>
    public class AddUserAreaPlan : IOperation {

        private readonly Document doc;
        private readonly View view;

        public AddUserAreaPlan(Document doc, View view) {
            this.doc = doc;
            this.view = view;
        }

        public Status Set() {
            if (!(view is ViewPlan plan) || plan.ViewType != ViewType.AreaPlan) return Status.Run();

            var pool = new Operator();
            pool.RunOperation(new GetDataArea(doc, DataArea.Guid), out DataArea data);
            if (data.ProjectType == ProjectType.Undefined || data.UserAreaIds.Contains(plan.Id.IntegerValue)) return Status.Run();

            using (var t = new Transaction(doc, "Add area plan")) {
                t.Start();
                data.UserAreaIds.Add(plan.Id.IntegerValue);
                pool.RunOperation(new SetDataArea(doc, data));
                t.Commit();
            }
            return Status.Run();
        }

    }
}
