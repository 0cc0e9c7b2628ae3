/*
 * Reads the values of a configured parameter list from area elements, either for every area shown
 * in a view or for one given area. Each matching parameter is copied from the set's Parameters
 * list before its value is read into it, so the list itself is left unchanged and each area gets
 * its own copies. Subclasses supply that list by overriding Parameters.
 */
using Autodesk.Revit.DB;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.Service;
using System.Collections.Generic;
using System.Linq;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
    public abstract class AreaBaseParamSet : BaseParamSet
    {
		/// <summary>
		/// Only the category is set here; group is not stored.
		/// </summary>
		public AreaBaseParamSet(string group)
		{
			bic = BuiltInCategory.OST_Areas;
		}

        internal List<AreaParameter> GetAreaParameters(Element el)
		{
			// Any element that is not a view gets an empty list.
			if (el is View v)
			{
				var doc = el.Document;

				List<AreaParameter> list = new List<AreaParameter>();
				// Passing the view id limits the collector to elements visible in that view.
				var allAreaPlans = new FilteredElementCollector(doc, v.Id)
					.OfClass(typeof(SpatialElement))
					.OfCategory(BuiltInCategory.OST_Areas)
					.ToElements();

				var listpar = Parameters;
                foreach (Element ar in allAreaPlans)
				{
                    var listParForArea = new List<Tools.Model.Parameter.Parameter>();
                    foreach (var par in listpar)
					{
                        var prm = Service.Utility.GetParameter2(ar, par.Guid);
                        // A parameter the area lacks is skipped, so areas can hold different
                        // counts.
                        if (prm != null)
						{
                            var pr = Tools.Model.Parameter.Parameter.Copy(par);
                            pr.GetStringValue(prm);
                            listParForArea.Add(pr);
                        }
					}
                    // Sorted by CategoryType first, then by Name within each CategoryType.
                    var areaParameter = new AreaParameter()
					{
						AreaName = ar.Name,
						Element = ar,
                        Parameters = listParForArea
                        .OrderBy(e=>e.CategoryType)
                        .ThenBy(e => e.Name).ToList()
					};
                    list.Add(areaParameter);
				}
                return list;
			}
			return new List<AreaParameter>();
		}

        /// <summary>
        /// Same per-parameter copy and read as above for a single element, without sorting.
        /// </summary>
        internal List<Tools.Model.Parameter.Parameter> GetParameters(Element ar)
		{
            var prs = Parameters;
			var listParForArea = new List<Tools.Model.Parameter.Parameter>();
			foreach (var par in prs)
            {
                var prm = Service.Utility.GetParameter2(ar, par.Guid);
				if (prm != null)
				{
					var pr = Tools.Model.Parameter.Parameter.Copy(par);
					pr.GetStringValue(prm);
					listParForArea.Add(pr);
				}
			}
			return listParForArea;
		}
	}
}
