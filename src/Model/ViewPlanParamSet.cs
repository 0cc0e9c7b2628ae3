using Autodesk.Revit.DB;

using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.Service;

using System.Collections.Generic;
using System.Linq;

using static Zenvavan.TalvaVel.Tools.Localization.MyAppResource;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;

namespace Zenvavan.TalvaVel.Tools.Setting.Model {

    /// <summary>
    /// Класс содержащий базовый набор параметров для планов
    /// </summary>
    /// <seealso cref="Zenvavan.TalvaVel.Tools.Setting.Model.BaseParamSet" />
    public abstract class ViewPlanBaseParamSet : BaseParamSet {

        public ViewPlanBaseParamSet(string group) {
            bic = BuiltInCategory.OST_Views;
        }

        /// <summary>
        /// Получить значения параметров
        /// </summary>
        /// <param name="el">Элемент Revit, по которому необходимо получить значения параметров</param>
        /// <returns>Лист Parameter</returns>
        public List<Parameter> GetParameters(Element el) {
            List<Parameter> lstResult = new List<Parameter>();
            // Only plan views are read. Any other element gets an empty list.
            if (el is ViewPlan plan) {
                // Each call reads into its own copies, so a list returned for one plan keeps its
                // values and the cached set is left as it is.
                lstResult = Parameters.Select(e => Parameter.Copy(e)).ToList();
                foreach (Parameter par in lstResult) {

                    Autodesk.Revit.DB.Parameter p = Utility.GetParameter2(el, par.Guid);
                    if (p != null) {
                        par.GetStringValue(p);
                    } else {
                        // A parameter missing by GUID is read from the built-in album sheet number
                        // only if it is a ParameterCached. Any other parameter is left without a
                        // value.
                        if (par is ParameterCached) {
                            par.GetStringValue(plan.get_Parameter(BuiltInParameter.PLAN_ALBUM_SHEET_NUMBER));
                        }
                    }

                }
            }
            return lstResult;
        }


    }

    public class ViewPlanGeneralParamSet : ViewPlanBaseParamSet {


        public ViewPlanGeneralParamSet(string group) : base(group) {
        }

        public override List<Parameter> Parameters {
            // The set is built on first access and cached for the life of this instance. Assigning
            // Parameters replaces it.
            get => parameters ?? (parameters = ParameterSet.GetViewSet(ProjectType.Общие));
            set => parameters = value;
        }

    }

    public class ViewPlanJerusalemParamSet : ViewPlanBaseParamSet {

        public ViewPlanJerusalemParamSet(string group) : base(group)
        {
        }

        public override List<Parameter> Parameters {
            // This is the same lazy caching as the general set, loaded for the Jerusalem project
            // type.
            get => parameters ?? (parameters = ParameterSet.GetViewSet(ProjectType.Иерусалим));
            set => parameters = value;
        }
    }


    public class ViewPlanTel_AvivParamSet : ViewPlanBaseParamSet {

        public ViewPlanTel_AvivParamSet(string group) : base(group) {
        }

        public override List<Parameter> Parameters {
            // This is the same lazy caching as the general set, loaded for the Tel Aviv project
            // type.
            get => parameters ?? (parameters = ParameterSet.GetViewSet(ProjectType.Тель_Авив));
            set => parameters = value;
        }
    }
}
