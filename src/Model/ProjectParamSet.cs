/*
 * Builds the project-level parameter sets for three project types. Each set pairs its own lazily
 * loaded project list with a plan-view set and an area set of the same type. GetAllParameters
 * joins the three lists into one, with a single entry per GUID. Each derived constructor first
 * runs the base constructor, which sets the category to the project base point, and then assigns
 * the view set, the area set and the project type.
 */
using Autodesk.Revit.DB;

using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;

using System.Collections.Generic;
using System.Linq;

using static Zenvavan.TalvaVel.Tools.Localization.MyAppResource;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;

namespace Zenvavan.TalvaVel.Tools.Setting.Model {

    /// <summary>
    /// Базовый класс наборов параметров проекта
    /// </summary>
    /// <seealso cref="Zenvavan.TalvaVel.Tools.Setting.Model.BaseParamSet" />
    public abstract class ProjectBaseParamSet : BaseParamSet {

        public ProjectBaseParamSet() {
            SetViewParams = new ViewPlanGeneralParamSet(prGeneral);
            bic = BuiltInCategory.OST_ProjectBasePoint;
        }

        /// <summary>
        /// The derived classes chain here, so only the category is set, and the view and area sets
        /// are assigned by them.
        /// </summary>
        public ProjectBaseParamSet(string group) {
            bic = BuiltInCategory.OST_ProjectBasePoint;
        }

        /// <summary>
        /// Должен содержать значение типа проекста
        /// </summary>
        public ProjectType ProjectType { get; protected internal set; }

        public ViewPlanBaseParamSet SetViewParams { get; protected internal set; }

        public AreaBaseParamSet SetAreaParams { get; protected internal set; }

        /// <summary>
        /// Получить все параметры проекта
        /// </summary>
        /// <returns>Список всех параметров</returns>
        public override IEnumerable<Parameter> GetAllParameters() {
            // Project parameters come first, then view, then area. Since the first entry of each
            // GUID group is returned, a duplicate GUID resolves to the project entry when there is
            // one, and otherwise to the view entry.
            List<Parameter> lstProjParams = Parameters;
            List<Parameter> lstViewParams = SetViewParams.Parameters;
            List<Parameter> lstAreaParams = SetAreaParams.Parameters;

            List<Parameter> listParmAll = new List<Parameter>(lstProjParams);
            listParmAll.AddRange(lstViewParams);
            listParmAll.AddRange(lstAreaParams);

            // GroupBy is deferred, so result is grouped again when returned, but over the same
            // Parameter objects, so the categories written in the loop stay.
            var result = listParmAll.GroupBy(x => x.Guid);

            foreach (var itemGroup in result) {
                // Categories of all entries sharing a GUID are merged without repeats, in
                // first-seen order; for example [Views] and [Areas, Views] give [Views, Areas].
                // The one list is then assigned to every entry in the group, so they share it.
                var allcat = itemGroup.SelectMany(e => e.bics).GroupBy(e => (int)e).Select(x => x.First()).ToList();
                foreach (var item in itemGroup) {
                    item.bics = allcat;
                }
            }
            return result.Select(x => x.First());
        }
    }

    /// <summary>
    /// Набор параметров импорта стандартый
    /// </summary>
    /// <seealso cref="Zenvavan.TalvaVel.Tools.Setting.Model.ProjectBaseParamSet" />
    public class ProjectGeneralParamSet : ProjectBaseParamSet {

        public ProjectGeneralParamSet() : base(prGeneral) {
            SetViewParams = new ViewPlanGeneralParamSet(prGeneral);
            SetAreaParams = new AreaGeneralParamSet(prGeneral);
            ProjectType = ProjectType.Общие;
        }

        public override List<Parameter> Parameters {
            // Loaded from ParameterSet on first read and cached; assigning the property replaces
            // the cache, and assigning null makes the next read load it again.
            get => parameters ?? (parameters = ParameterSet.GetProjectSet(ProjectType.Общие));
            set => parameters = value;
        }
    }

    /// <summary>
    /// Набор параметров импорта Иерусалим
    /// </summary>
    /// <seealso cref="Zenvavan.TalvaVel.Tools.Setting.Model.ProjectBaseParamSet" />
    public class ProjectJerusalemParamSet : ProjectBaseParamSet {

        public ProjectJerusalemParamSet() : base(prJerusalem) {
            SetViewParams = new ViewPlanJerusalemParamSet(prJerusalem);
            SetAreaParams = new AreaJerusalemParamSet(prJerusalem);
            ProjectType = ProjectType.Иерусалим;
        }


        public override List<Parameter> Parameters {
            get => parameters ?? (parameters = ParameterSet.GetProjectSet(ProjectType.Иерусалим));
            set => parameters = value;
        }
    }

    /// <summary>
    /// Набор параметров импорта Тель-Авив
    /// </summary>
    /// <seealso cref="Zenvavan.TalvaVel.Tools.Setting.Model.ProjectBaseParamSet" />
    public class ProjectTel_AvivParamSet : ProjectBaseParamSet {
        public ProjectTel_AvivParamSet() : base(prTel_Aviv) {
            SetViewParams = new ViewPlanTel_AvivParamSet(prTel_Aviv);
            SetAreaParams = new AreaTel_AvivParamSet(prTel_Aviv);
            ProjectType = ProjectType.Тель_Авив;
        }

        public override List<Parameter> Parameters {
            get => parameters ?? (parameters = ParameterSet.GetProjectSet(ProjectType.Тель_Авив));
            set => parameters = value;
        }
    }

}
