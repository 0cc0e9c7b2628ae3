/*
 * Tests that choosing a project type in the project-parameters view model writes a region's
 * category list and status text into the user settings, and that Category.GetCategories parses
 * that saved list, falling back to the region's own list when none is saved. The Categories and
 * CategoryStatus settings are shared, persisted state, so the fields snapshot them when xUnit
 * creates the class for a test, and Dispose, which xUnit calls after each test, writes them back
 * and saves.
 */
using System;
using System.Linq;
using Xunit;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.TalvaVel.Tools.Setting.Properties;
using Zenvavan.TalvaVel.Tools.Setting.ViewModel;

namespace Zenvavan.TalvaVel.Tools.Setting.Tests
{
    public class CategoryTests : IDisposable
    {
        readonly string categories = Settings.Default.Categories;
        readonly string status = Settings.Default.CategoryStatus;

        public void Dispose()
        {
            Settings.Default.Categories = categories;
            Settings.Default.CategoryStatus = status;
            // Saving as well as assigning puts the persisted settings back too, so a later run
            // does not start from a list one of these tests left behind.
            Settings.Default.Save();
        }

        [Fact]
        public void SetCategorySavesTheRegionsListThatTheDialogsThenRead()
        {
            var vm = new Vm_projectParameters();

            // SharedParameters_TA is expected to pick the Jerusalem list and status.
            vm.SetCategory(ProjectType.SharedParameters_TA);

            Assert.Equal("Jerusalem categories", vm.CategoryStatus);
            Assert.Equal(Resources.Categories_Jerusalem, Settings.Default.Categories);
            // The saved list wins over the project type's own.
            var list = Category.GetCategories(ProjectType.National);
            // National is asked for, yet the entries come from the saved Jerusalem list: 11 of
            // them, the first with an empty code.
            Assert.Equal(string.Empty, list[0].Code);
            Assert.Equal(11, list.Count);
            Assert.Contains(list, c => c.Name == "Нежилое" && c.Code == "НЖ");
            Assert.Contains(list, c => c.Code == "Кор (н.в.)");

            // Mipui maps to the TA list, and Undefined falls back to the national one.
            vm.SetCategory(ProjectType.Mipui);
            Assert.Equal(Resources.Categories_TA, Settings.Default.Categories);
            vm.SetCategory(ProjectType.Undefined);
            Assert.Equal("National categories", vm.CategoryStatus);
            Assert.Equal(Resources.Categories_National, Settings.Default.Categories);
        }

        [Fact]
        public void WithNoSavedListEachRegionGetsItsOwn()
        {
            // An empty saved list makes each project type use its own resource list.
            Settings.Default.Categories = string.Empty;

            Assert.Contains(Category.GetCategories(ProjectType.National), c => c.Code == "Нжп");
            Assert.DoesNotContain(Category.GetCategories(ProjectType.Jerusalem), c => c.Code == "Нжп");
            Assert.Contains(Category.GetCategories(ProjectType.TelAviv), c => c.Code == "Гал_прям");
        }

        [Fact]
        public void OnlyLinesWithANameAndACodeAreCategories()
        {
            // Traced: the "#" line and the blank line are dropped, "Office;OF;extra" keeps only
            // its first two fields, "No code here" has no separator and is dropped, "Shop | SH"
            // shows that a pipe also separates and that spaces are trimmed, and "Unknown;" is kept
            // with an empty code. Both "\r\n" and "\n" end a line.
            Settings.Default.Categories = "# Offices\r\n\r\nOffice;OF;extra\r\nNo code here\nShop | SH\nUnknown;\n";

            var list = Category.GetCategories(ProjectType.National);

            Assert.Equal(new[] { "Office", "Shop", "Unknown" }, list.Select(c => c.Name));
            Assert.Equal(new[] { "OF", "SH", string.Empty }, list.Select(c => c.Code));
        }
    }
}
