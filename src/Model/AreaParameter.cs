/*
 * Holds one area element, its name and the parameter copies read from it; Parameters starts as an
 * empty list rather than null.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
    public class AreaParameter
    {
        public string AreaName { get; set; }
        public Element Element { get; set; }
        public List<Tools.Model.Parameter.Parameter> Parameters { get; set; } = new List<Tools.Model.Parameter.Parameter>();
	}
}
