// Stand-in for Revit: the application session and its creation methods.
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        readonly Dictionary<string, DefinitionFile> files = new Dictionary<string, DefinitionFile>();

        public string SharedParametersFilename { get; set; }

        public Creation.Application Create { get; } = new Creation.Application();

        /// <summary>The shared-parameter file at SharedParametersFilename, or null where there is none.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            var path = SharedParametersFilename;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            var key = Path.GetFullPath(path);
            if (!files.TryGetValue(key, out var file)) files[key] = file = new DefinitionFile(path);
            return file;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
    }
}
