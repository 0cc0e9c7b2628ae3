/*
 * These xUnit tests check how shared and cached parameter definitions from ListOfParameters
 * behave, using documents and transactions built by TestModel. They cover several behaviors:
 * cached values stored in a view's DataView, copying a definition, writing and reading text,
 * number and category values, messages sent through the MvvmLight default messenger, and the
 * elevation text a floor level shows. Writes run inside InTransaction, which also asserts that the
 * commit succeeds. Reads happen after the commit, through fresh copies, so each read has to go
 * back to the element's data.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using GalaSoft.MvvmLight.Messaging;
using Xunit;
using Zenvavan.Operation;
using Zenvavan.TalvaVel.Tools.Cmd;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using static Zenvavan.TalvaVel.Tools.Setting.Tests.TestModel;
using Category = Zenvavan.TalvaVel.Tools.Model.Parameter.Category;
using Level = Zenvavan.TalvaVel.Tools.Setting.Model.Level;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;

namespace Zenvavan.TalvaVel.Tools.Setting.Tests
{
    public class ParameterTests
    {
        /// <summary>
        /// Tests set values only on objects returned by Parameter.Copy, so the shared entries of
        /// the list keep their own values.
        /// </summary>
        static ListOfParameters L => ListOfParameters.Get;

        [Fact]
        public void CachedValueLivesInTheViewsData()
        {
            var doc = NewDocument();
            var plan = AreaPlan(doc, doc.Add(new AreaScheme("Gross")), "Level 1", 0);
            var stored = new DataView();
            stored.Parameters[L.CacheNumberBuilding.Guid] = "7";
            InTransaction(doc, () => new Operator().RunOperation(new SetDataView(plan, stored)));
            var name = Parameter.Copy(L.CacheNameFloor);
            name.Value = "Ground";

            InTransaction(doc, () => Assert.True(name.Set(plan)));

            new Operator().RunOperation(new GetDataView(plan), out DataView data);
            Assert.Equal("Ground", data.Parameters[L.CacheNameFloor.Guid]);
            Assert.Equal("7", data.Parameters[L.CacheNumberBuilding.Guid]);
            // The view has no Revit parameter under this Guid, because the value exists only in
            // the DataView.
            Assert.Null(plan.get_Parameter(L.CacheNameFloor.Guid));
            // Any parameter of the view leads to the view's data.
            Assert.Equal("Ground", Parameter.Copy(L.CacheNameFloor).GetStringValue(plan.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL)));
            // A cache key that was never written reads back as an empty string.
            Assert.Equal(string.Empty, Parameter.Copy(L.CacheX).GetStringValue(plan));
        }

        [Fact]
        public void CopyKeepsTheRuntimeTypeAndTakesTheValueOnlyWhenAsked()
        {
            var cached = Parameter.Copy(L.CacheX);
            cached.Value = "1.5";
            cached.NameUI = "X of floor";

            // Without the second argument, the copy keeps the Guid and NameUI, but Value stays
            // null.
            var plain = Parameter.Copy(cached);
            var full = Parameter.Copy(cached, true);
            var shared = Parameter.Copy(L.ProjectName);

            Assert.IsType<ParameterCached>(plain);
            Assert.IsType<ParameterCached>(full);
            Assert.IsType<Parameter>(shared);
            Assert.Equal(cached.Guid, plain.Guid);
            Assert.Equal("X of floor", plain.NameUI);
            Assert.Null(plain.Value);
            Assert.Equal("1.5", full.Value);
        }

        [Fact]
        public void ReadsAndWritesEachStorageType()
        {
            var doc = NewDocument();
            Bind(doc, BuiltInCategory.OST_ProjectInformation, L.ProjectName, L.PageNumber, L.SiteArea);
            var info = doc.ProjectInformation;
            var name = Parameter.Copy(L.ProjectName);
            var page = Parameter.Copy(L.PageNumber);
            var site = Parameter.Copy(L.SiteArea);
            name.Value = "Tower";
            // The padded text reads back as "12", so what gets stored is not the raw string.
            page.Value = " 12 ";
            site.Value = "250.5";

            InTransaction(doc, () => Assert.True(name.Set(info) && page.Set(info) && site.Set(info)));

            Assert.Equal("Tower", Parameter.Copy(L.ProjectName).GetStringValue(info));
            Assert.Equal("12", Parameter.Copy(L.PageNumber).GetStringValue(info));
            Assert.Equal("250.5", Parameter.Copy(L.SiteArea).GetStringValue(info));

            InTransaction(doc, () =>
            {
                page.Value = "twelve";
                Assert.False(page.Set(info));
                site.Value = string.Empty;
                Assert.True(site.Set(info));
                // A Level has none of the bound parameters, so Set returns false.
                Assert.False(name.Set(doc.Add(new Autodesk.Revit.DB.Level("Level 1", 0))));
            });
            Assert.Equal("12", Parameter.Copy(L.PageNumber).GetStringValue(info));
            Assert.Equal("250.5", Parameter.Copy(L.SiteArea).GetStringValue(info));
            // A null Revit parameter reads as an empty string.
            Assert.Equal(string.Empty, Parameter.Copy(L.ProjectName).GetStringValue((Autodesk.Revit.DB.Parameter)null));
        }

        [Fact]
        public void APickedCategoryIsWrittenByNameAndFoundAgainOnReading()
        {
            var doc = NewDocument();
            Bind(doc, BuiltInCategory.OST_Areas, L.RoomCategoryBefore);
            var area = doc.Add(new Area("A", doc.Add(new Autodesk.Revit.DB.Level("Level 1", 0)), null, 10));
            var none = new Category { Name = string.Empty, Code = string.Empty };
            var office = new Category { Name = "Office", Code = "OF" };
            var before = Parameter.Copy(L.RoomCategoryBefore);
            before.SetCategories(new List<Category> { none, office });
            before.Value = "Shop";

            InTransaction(doc, () =>
            {
                before.Selected = none;
                before.Set(area);
                Assert.Equal("Shop", area.get_Parameter(L.RoomCategoryBefore.Guid).AsString());
                before.Selected = office;
                before.Set(area);
            });

            var read = Parameter.Copy(L.RoomCategoryBefore);
            Assert.Equal("Office", read.GetStringValue(area));
            Assert.Same(office, read.Selected);
            Assert.Equal(new[] { none, office }, Parameter.Categories);
        }

        [Fact]
        public void ParameterSendsAPickAndAChangeOfTheShownHeight()
        {
            var recipient = new object();
            var picked = new List<Parameter>();
            var shown = new List<bool>();
            // Parameter messages are registered without a token, while the bool messages below use
            // the AbsoluteHeight token.
            Messenger.Default.Register<Parameter>(recipient, picked.Add);
            Messenger.Default.Register<bool>(recipient, Parameter.TypeMessenger.AbsoluteHeight, shown.Add);
            try
            {
                var category = Parameter.Copy(L.RoomCategoryRenewed);
                var office = new Category { Name = "Office", Code = "OF" };
                category.Selected = office;
                // Picking the same category again sends no second message, so only one pick is
                // recorded.
                category.Selected = office;
                var height = Parameter.Copy(L.CacheAltitude0Level);
                height.IsShowValue = true;
                // A repeated true sends nothing, so only the changes true and then false arrive.
                height.IsShowValue = true;
                height.IsShowValue = false;

                Assert.Equal(new[] { category }, picked);
                Assert.Equal(new[] { true, false }, shown);
            }
            finally
            {
                // Messenger.Default is process-wide, so a registration left behind would collect
                // messages sent by later tests.
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public void FloorElevationShowsInMetresWithOneTrailingZeroDropped()
        {
            var doc = NewDocument();
            var scheme = doc.Add(new AreaScheme("Gross"));

            // 10 feet is 3.048 metres, which rounds to "3.05"; that text has no trailing zero to
            // drop.
            Assert.Equal("3.05", new Level(AreaPlan(doc, scheme, "Level 1", 10)).Elevation);
            // Zero gives "0.00", and dropping one trailing zero leaves "0.0".
            Assert.Equal("0.0", new Level(AreaPlan(doc, scheme, "Level 0", 0)).Elevation);
            // -2500/304.8 feet is -2.5 metres, so "-2.50" becomes "-2.5". This case passes a Revit
            // Level rather than an area plan.
            Assert.Equal("-2.5", new Level(doc.Add(new Autodesk.Revit.DB.Level("Basement", -2500 / 304.8))).Elevation);
        }
    }
}
