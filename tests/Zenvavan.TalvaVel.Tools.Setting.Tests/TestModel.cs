using System;
using System.IO;
using Autodesk.Revit.DB;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;

// The Revit stand-in, the messenger, the settings and the shared parameter instances are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenvavan.TalvaVel.Tools.Setting.Tests
{
    /// <summary>
    /// Builds documents on the Revit stand-in and binds shared parameters as Revit keeps them.
    /// </summary>
    internal static class TestModel
    {
        public static Document NewDocument() => new Document(new Application());

        public static void Bind(Document doc, BuiltInCategory category, params Parameter[] parameters)
        {
            var path = Path.GetTempFileName();
            doc.Application.SharedParametersFilename = path;
            var group = doc.Application.OpenSharedParameterFile().Groups.Create("Tests");
            InTransaction(doc, () =>
            {
                foreach (var p in parameters)
                {
                    var definition = group.Definitions.Create(
                        new ExternalDefinitionCreationOptions(p.Name, p.ParameterType) { GUID = p.Guid });
                    var categories = doc.Application.Create.NewCategorySet();
                    categories.Insert(doc.Settings.Categories[category]);
                    doc.ParameterBindings.Insert(definition,
                        doc.Application.Create.NewInstanceBinding(categories), BuiltInParameterGroup.PG_DATA);
                }
            });
            File.Delete(path);
        }

        public static void InTransaction(Document doc, Action action)
        {
            using (var t = new Transaction(doc, "Test"))
            {
                t.Start();
                action();
                Assert.Equal(TransactionStatus.Committed, t.Commit());
            }
        }

        /// <summary>
        /// A level at the elevation in feet with an area plan of the scheme on it.
        /// </summary>
        public static ViewPlan AreaPlan(Document doc, AreaScheme scheme, string levelName, double elevation)
        {
            var level = doc.Add(new Level(levelName, elevation));
            ViewPlan plan = null;
            InTransaction(doc, () => plan = ViewPlan.CreateAreaPlan(doc, scheme.Id, level.Id));
            return plan;
        }
    }
}
