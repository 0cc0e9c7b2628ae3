/*
 * Tests that the parameter sets read current values from a document: the view-plan set from the
 * DataView stored on a plan, the area set from each area on a plan's level, and the project set
 * from the project information. Each test builds a document with the TestModel helpers; area and
 * project values need the set's shared parameters bound to the category first (Bind), and every
 * value is written inside InTransaction before it is read back.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using Zenvavan.Operation;
using Zenvavan.TalvaVel.Tools.Cmd;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.TalvaVel.Tools.Setting.Model;
using static Zenvavan.TalvaVel.Tools.Setting.Tests.TestModel;

namespace Zenvavan.TalvaVel.Tools.Setting.Tests
{
    public class DocumentValuesTests
    {
        static ListOfParameters L => ListOfParameters.Get;

        [Fact]
        public void ViewSetReadsTheValuesStoredInAPlan()
        {
            var doc = NewDocument();
            var scheme = doc.Add(new AreaScheme("Gross"));
            var plan = AreaPlan(doc, scheme, "Level 1", 10);
            var data = new DataView();
            data.Parameters[L.CacheNameFloor.Guid] = "Ground";
            InTransaction(doc, () => new Operator().RunOperation(new SetDataView(plan, data)));

            var set = new ViewPlanGeneralParamSet("");
            var values = set.GetParameters(plan);

            // Five values are read, and one that was never stored reads as an empty string, not
            // null.
            Assert.Equal(5, values.Count);
            Assert.Equal("Ground", values.Single(p => p.Guid == L.CacheNameFloor.Guid).Value);
            Assert.Equal(string.Empty, values.Single(p => p.Guid == L.CacheNumberBuilding.Guid).Value);
            // A level is not a view plan, so the set returns no values for it.
            Assert.Empty(set.GetParameters(plan.GenLevel));

            // A list read for another plan leaves the first one's values as they were.
            var other = set.GetParameters(AreaPlan(doc, scheme, "Level 2", 20));
            // The second plan reads empty while the first list still holds "Ground", so each call
            // builds new value objects rather than refilling shared ones.
            Assert.Equal(string.Empty, other.Single(p => p.Guid == L.CacheNameFloor.Guid).Value);
            Assert.Equal("Ground", values.Single(p => p.Guid == L.CacheNameFloor.Guid).Value);
        }

        [Fact]
        public void AreaSetListsTheAreasOfAPlanEachWithItsOwnValues()
        {
            var doc = NewDocument();
            var scheme = doc.Add(new AreaScheme("Gross"));
            var plan = AreaPlan(doc, scheme, "Level 1", 0);
            var upper = AreaPlan(doc, scheme, "Level 2", 10);
            var set = new AreaGeneralParamSet("");
            // Without this binding the areas would carry none of the set's shared parameters, and
            // get_Parameter below would give null.
            Bind(doc, BuiltInCategory.OST_Areas, set.Parameters.ToArray());
            var a = doc.Add(new Area("A", plan.GenLevel, scheme, 100));
            var b = doc.Add(new Area("B", plan.GenLevel, scheme, 200));
            doc.Add(new Area("Upper", upper.GenLevel, scheme, 300));
            InTransaction(doc, () =>
            {
                a.get_Parameter(L.ApartmentNumber.Guid).Set("1");
                b.get_Parameter(L.ApartmentNumber.Guid).Set("2");
            });

            // Only the two areas on the plan's level come back, in the order they were added; the
            // one on Level 2 is left out.
            var areas = set.GetAreaParameters(plan);

            Assert.Equal(new[] { "A", "B" }, areas.Select(e => e.AreaName));
            Assert.Equal(new[] { "1", "2" },
                areas.Select(e => e.Parameters.Single(p => p.Guid == L.ApartmentNumber.Guid).Value));
            // Plain parameters by name, then the category ones.
            Assert.Equal(CategoryType.category, areas[0].Parameters.Last().CategoryType);
            // The first four names must equal their own sorted copy, sorted with the current
            // culture's string comparison.
            Assert.Equal(areas[0].Parameters.Take(4).Select(p => p.Name).OrderBy(n => n), areas[0].Parameters.Take(4).Select(p => p.Name));
            // The set's own Parameters stay without values, so each area gets copies of its own.
            Assert.DoesNotContain(set.Parameters, p => p.Value == "1");
            // An area is not a plan, so asking for its areas gives an empty list.
            Assert.Empty(set.GetAreaParameters(a));
        }

        [Fact]
        public void ProjectSetReadsTheProjectInformation()
        {
            var doc = NewDocument();
            var set = new ProjectGeneralParamSet();
            Bind(doc, BuiltInCategory.OST_ProjectInformation, set.Parameters.ToArray());
            InTransaction(doc, () =>
            {
                doc.ProjectInformation.get_Parameter(L.ProjectName.Guid).Set("Tower");
                doc.ProjectInformation.get_Parameter(L.PageNumber.Guid).Set(12);
            });

            var values = set.GetParameters(doc);

            Assert.Equal("Tower", values.Single(p => p.Guid == L.ProjectName.Guid).Value);
            // PageNumber was set as the integer 12 and reads back as the text "12".
            Assert.Equal("12", values.Single(p => p.Guid == L.PageNumber.Guid).Value);
        }
    }
}
