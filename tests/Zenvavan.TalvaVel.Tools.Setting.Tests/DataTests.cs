/*
 * Tests the operations that store and read the project's DataArea and each view's DataView in the
 * document, and the ones that derive coordinates, absolute heights and Tel Aviv floor values from
 * the model. Every operation runs through one Operator, whose RunOperation returns the operator so
 * calls can be chained and has an overload that hands back a result through an out argument.
 * Writes of stored data are wrapped in InTransaction from TestModel, while reads run without one.
 * Level elevations and base-point positions are given in feet, the model's internal unit, and the
 * results are checked in millimetres or metres.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Autodesk.Revit.DB;
using Xunit;
using Zenvavan.Operation;
using Zenvavan.Service;
using Zenvavan.TalvaVel.Tools.Cmd;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.TalvaVel.Tools.Setting.Cmd;
using static Zenvavan.TalvaVel.Tools.Setting.Tests.TestModel;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;

namespace Zenvavan.TalvaVel.Tools.Setting.Tests
{
    public class DataTests
    {
        readonly IOperator pool = new Operator();

        [Fact]
        public void ProjectDataIsStoredInTheDocument()
        {
            var doc = NewDocument();
            // With nothing stored yet, GetDataArea still gives an object rather than null,
            // carrying ProjectType.Undefined and -1 as the floor-plan template id.
            pool.RunOperation(new GetDataArea(doc, DataArea.Guid), out DataArea empty);
            Assert.Equal(ProjectType.Undefined, empty.ProjectType);
            Assert.Equal(-1, empty.TemplateIdFloorPlan);

            var data = new DataArea { ProjectType = ProjectType.Jerusalem, EmptySymbol = "-", TemplateIdFloorPlan = 7 };
            data.UserAreaIds.Add(3);
            // Fills the dictionary, list and nested-list members as well, so the round trip below
            // covers more than the simple fields.
            data.TemplateIdsFloorPlan[5] = 8;
            data.TypicalFloors.Add(new TypicalFloor { ParentId = 3, TypicalIds = new List<int> { 4, 6 } });
            InTransaction(doc, () => pool.RunOperation(new SetDataArea(doc, data)));

            pool.RunOperation(new GetDataArea(doc, DataArea.Guid), out DataArea read);
            Assert.Equal(ProjectType.Jerusalem, read.ProjectType);
            Assert.Equal("-", read.EmptySymbol);
            Assert.Equal(7, read.TemplateIdFloorPlan);
            Assert.Equal(new[] { 3 }, read.UserAreaIds);
            Assert.Equal(8, read.TemplateIdsFloorPlan[5]);
            Assert.Equal(new[] { 4, 6 }, read.TypicalFloors[0].TypicalIds);

            // After DeleteData the raw GetData call returns null, unlike GetDataArea above, which
            // returns a default object when nothing is stored.
            InTransaction(doc, () => doc.DeleteData(DataArea.Guid));
            Assert.Null(doc.GetData<DataArea>(DataArea.Guid));
        }

        [Fact]
        public void ViewDataIsStoredInItsOwnView()
        {
            var doc = NewDocument();
            var scheme = doc.Add(new AreaScheme("Gross"));
            var first = AreaPlan(doc, scheme, "Level 1", 0);
            var second = AreaPlan(doc, scheme, "Level 2", 10);
            var data = new DataView();
            data.Parameters[ListOfParameters.Get.CacheNameFloor.Guid] = "Ground";

            InTransaction(doc, () => pool.RunOperation(new SetDataView(first, data)));

            pool.RunOperation(new GetDataView(first), out DataView read);
            // The second plan was never written, so its empty Parameters shows that view data
            // stays on the view it was set on.
            pool.RunOperation(new GetDataView(second), out DataView other);
            Assert.Equal("Ground", read.Parameters[ListOfParameters.Get.CacheNameFloor.Guid]);
            Assert.Empty(other.Parameters);
        }

        [Fact]
        public void AbsoluteHeightAddsTheBasePointElevationToTheLevel()
        {
            var doc = NewDocument();
            // 100 ft of base-point elevation is 30480 mm, the value checked just below.
            doc.Add(new BasePoint(0, 0, 100));
            var plan = AreaPlan(doc, doc.Add(new AreaScheme("Gross")), "Level 1", 10);

            pool.RunOperation(new GetCoordinatesXY(doc), out double[] xyz);
            Assert.Equal(30480, xyz[2], 6);

            // 30.48 m of the base point and 3.048 m of the level, with a dot in any culture.
            foreach (var culture in new[] { "en-US", "ru-RU" })
            {
                // The culture is restored in finally, so a failing assertion cannot leave ru-RU,
                // which writes decimals with a comma, on the thread for later tests.
                var current = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                try
                {
                    pool.RunOperation(new GetAbsoluteHeight(doc, plan, xyz[2]), out string height);
                    // 30480 mm plus 3048 mm (the 10 ft level) is 33528 mm, that is 33.528 m, shown
                    // as "33.53".
                    Assert.Equal("33.53", height);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = current;
                }
            }
        }

        [Fact]
        public void TelAvivFloorsTakeTheirElevationAndCoordinatesFromTheModel()
        {
            var doc = NewDocument();
            // The base point lies 1000 m east and 2000 m north, given in feet by dividing by
            // 0.3048 m per foot.
            doc.Add(new BasePoint(1000 / 0.3048, 2000 / 0.3048, 0));
            var plan = AreaPlan(doc, doc.Add(new AreaScheme("Gross")), "Level 1", 10);
            var y = Parameter.Copy(ListOfParameters.Get.CacheY);
            var elevation = Parameter.Copy(ListOfParameters.Get.CacheFloorElevation);

            // For a National project the operation leaves the parameter untouched, so its value
            // stays null.
            pool.RunOperation(new UpdateFloorsTelAvivParameters(doc, new DataArea { ProjectType = ProjectType.National }, y, plan));
            Assert.Null(y.Value);

            var telAviv = new DataArea { ProjectType = ProjectType.TelAviv };
            pool.RunOperation(new UpdateFloorsTelAvivParameters(doc, telAviv, y, plan))
                .RunOperation(new UpdateFloorsTelAvivParameters(doc, telAviv, elevation, plan));
            // 2000 m of northing gives "2000.00", and the 10 ft level gives 3.048 m, shown as
            // "3.05".
            Assert.Equal("2000.00", y.Value);
            Assert.Equal("3.05", elevation.Value);
        }

        [Fact]
        public void FloorsDialogAddsItsAreaPlanToTheUsersPlansOnce()
        {
            var doc = NewDocument();
            var plan = AreaPlan(doc, doc.Add(new AreaScheme("Gross")), "Level 1", 0);

            pool.RunOperation(new AddUserAreaPlan(doc, plan));
            // Without a stored DataArea the operation stores nothing, not even a new one.
            Assert.Null(doc.GetData<DataArea>(DataArea.Guid));

            InTransaction(doc, () => pool.RunOperation(new SetDataArea(doc, new DataArea { ProjectType = ProjectType.National })));
            // The same plan is added twice, and the third call passes a floor plan rather than an
            // area plan; only one id may come out.
            pool.RunOperation(new AddUserAreaPlan(doc, plan))
                .RunOperation(new AddUserAreaPlan(doc, plan))
                .RunOperation(new AddUserAreaPlan(doc, doc.Add(new ViewPlan("Floor", ViewType.FloorPlan, plan.GenLevel))));

            pool.RunOperation(new GetDataArea(doc, DataArea.Guid), out DataArea data);
            Assert.Equal(new[] { plan.Id.IntegerValue }, data.UserAreaIds);
        }
    }
}
