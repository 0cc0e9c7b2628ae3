/*
 * Checks how the parameter sets are put together for each project type: how many project, view and
 * area parameters each region lists, in which order, on which categories, and how regions rename a
 * parameter, make it read-only or unlink it from a built-in parameter. GetAllParameters joins a
 * project set with its view and area sets, and the static ParameterSet methods pick a set by
 * project type, where aliases reach their region's set and types without a set give null.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.TalvaVel.Tools.Setting.Model;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;
using ParameterSet = Zenvavan.TalvaVel.Tools.Setting.Model.ParameterSet;

namespace Zenvavan.TalvaVel.Tools.Setting.Tests
{
    public class ParameterSetTests
    {
        static ListOfParameters L => ListOfParameters.Get;

        [Fact]
        public void EachProjectTypeListsItsProjectViewAndAreaParameters()
        {
            var national = new ProjectGeneralParamSet().GetAllParameters().ToList();
            var jerusalem = new ProjectJerusalemParamSet().GetAllParameters().ToList();
            var telAviv = new ProjectTel_AvivParamSet().GetAllParameters().ToList();

            // 18, 27 and 21 parameters in all, written as the sums of their three groups.
            Assert.Equal(7 + 5 + 6, national.Count);
            Assert.Equal(12 + 6 + 9, jerusalem.Count);
            Assert.Equal(6 + 7 + 8, telAviv.Count);
            // The static set for National holds the same Guids in the same order as the national
            // project set.
            Assert.Equal(national.Select(p => p.Guid), ParameterSet.AllParametersSet(ProjectType.National).Select(p => p.Guid));

            // Project information first, then the views, then the areas, each on its category.
            Assert.Equal(L.ProjectName.Guid, national.First().Guid);
            // Category lists are joined with commas so each check compares every category on the
            // parameter at once.
            Assert.Equal("OST_ProjectInformation", string.Join(",", national.First().bics));
            Assert.Equal("OST_Views", string.Join(",", national.Single(p => p.Guid == L.CacheIsUnderground.Guid).bics));
            Assert.Equal(L.RoomCodeRenewed.Guid, national.Last().Guid);
            Assert.Equal("OST_Areas", string.Join(",", national.Last().bics));
            // The nine Jerusalem area parameters are numbered 1 to 9 in list order, with no gaps.
            Assert.Equal(Enumerable.Range(1, 9), ParameterSet.GetAreaSet(ProjectType.Jerusalem).Select(p => p.Order));

            // Only the Tel Aviv floors carry coordinates and the absolute height.
            Assert.Contains(telAviv, p => p.Guid == L.CacheAltitude0Level.Guid && p is ParameterCached);
            // No National or Jerusalem parameter carries the X coordinate.
            Assert.DoesNotContain(national.Concat(jerusalem), p => p.Guid == L.CacheX.Guid);
        }

        [Fact]
        public void AGuidInSeveralSetsIsListedOnceWithTheCategoriesOfAll()
        {
            var set = new ProjectGeneralParamSet();
            var apartment = Parameter.Copy(L.ApartmentNumber);
            apartment.bics = new[] { BuiltInCategory.OST_Views };
            // The view list is replaced by a copy with the extra parameter appended, so the area
            // set keeps its own ApartmentNumber under the same Guid.
            set.SetViewParams.Parameters = new List<Parameter>(set.SetViewParams.Parameters) { apartment };

            var all = set.GetAllParameters().ToList();

            var merged = all.Single(p => p.Guid == L.ApartmentNumber.Guid);
            // The view copy, met first because views come before areas, is the one kept; the area
            // entry only adds its category to that object's bics.
            Assert.Same(apartment, merged);
            Assert.Equal("OST_Views,OST_Areas", string.Join(",", merged.bics));
            // The duplicate Guid adds no entry, so the count stays at the national 18.
            Assert.Equal(18, all.Count);
        }

        [Fact]
        public void RegionsAdjustTheirLevelParameters()
        {
            // Residence reaches the Jerusalem area set.
            var jerusalemAreas = ParameterSet.GetAreaSet(ProjectType.Residence);
            var height1 = jerusalemAreas.Single(p => p.Guid == L.OldFloorElevation.Guid);
            Assert.Equal("Height 1", height1.NameUI);
            Assert.False(height1.IsReadOnly);
            Assert.Equal(BuiltInParameter.INVALID, height1.LinkedBuiltInParameter);
            // The region holds its own copy, so its changes leave the entry in
            // ListOfParameters.Get as it was.
            Assert.NotSame(L.OldFloorElevation, height1);
            // The Jerusalem name of the demolition category stays out of the national areas.
            Assert.Equal("Demolition Source Code", jerusalemAreas.Single(p => p.Guid == L.RoomCategoryBefore.Guid).NameUI);
            // In the national areas the same parameter keeps its display name equal to its name.
            var before = ParameterSet.GetAreaSet(ProjectType.National).Single(p => p.Guid == L.RoomCategoryBefore.Guid);
            Assert.Equal(before.Name, before.NameUI);

            // CC reaches the Tel Aviv view set.
            var telAvivViews = ParameterSet.GetViewSet(ProjectType.CC);
            var floorHeight = telAvivViews.Single(p => p.Guid == L.CacheFloorElevation.Guid);
            Assert.Equal("Floor Height", floorHeight.NameUI);
            Assert.True(floorHeight.IsReadOnly);
            Assert.Equal(BuiltInParameter.INVALID, floorHeight.LinkedBuiltInParameter);
            // Both coordinates are read-only in the Tel Aviv views.
            Assert.All(telAvivViews.Where(p => p.Guid == L.CacheX.Guid || p.Guid == L.CacheY.Guid), p => Assert.True(p.IsReadOnly));

            // The national floors keep the floor elevation linked to the level.
            Assert.Equal(BuiltInParameter.LEVEL_ELEV,
                ParameterSet.GetViewSet(ProjectType.National).Single(p => p.Guid == L.CacheFloorElevation.Guid).LinkedBuiltInParameter);
        }

        [Fact]
        public void ProjectTypeAliasesReachTheirRegion()
        {
            Assert.Equal(Guids(ParameterSet.GetAreaSet(ProjectType.National)), Guids(new AreaGeneralParamSet("").Parameters));
            Assert.Equal(Guids(ParameterSet.GetAreaSet(ProjectType.Jerusalem)), Guids(new AreaJerusalemParamSet("").Parameters));
            Assert.Equal(Guids(ParameterSet.GetViewSet(ProjectType.TelAviv)), Guids(new ViewPlanTel_AvivParamSet("").Parameters));
            // The Tel Aviv and general project sets report Mipui and RVM, and NONE is the enum's
            // zero value.
            Assert.Equal(ProjectType.Mipui, new ProjectTel_AvivParamSet().ProjectType);
            Assert.Equal(ProjectType.RVM, new ProjectGeneralParamSet().ProjectType);
            Assert.Equal(ProjectType.NONE, default(ProjectType));

            // Project types with no set of their own give null rather than an empty set.
            Assert.Null(ParameterSet.AllParametersSet(ProjectType.Common));
            Assert.Null(ParameterSet.GetProjectSet(ProjectType.Undefined));
        }

        /// <summary>
        /// Lists the Guids in order, so Assert.Equal on two such lists checks order as well as
        /// content.
        /// </summary>
        static List<System.Guid> Guids(IEnumerable<Parameter> parameters) => parameters.Select(p => p.Guid).ToList();
    }
}
