using Autodesk.Revit.DB;

namespace Zenvavan.TalvaVel.Tools
{
    public static class CachedDocs
    {
        /// <summary>
        /// The document that a dialog works on.
        /// </summary>
        public class Documents
        {
            public Document Doc { get; set; }
        }
    }
}
