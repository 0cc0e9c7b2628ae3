using System;
using Autodesk.Revit.DB;

namespace Zenvavan.Service
{
    public static class Utility
    {
        /// <summary>
        /// The element's shared parameter of that GUID, or null.
        /// </summary>
        public static Parameter GetParameter2(Element element, Guid guid)
        {
            return element?.get_Parameter(guid);
        }
    }
}
