/*
 * Supplies the TelAviv project type's area parameter list, fetched from ParameterSet once and
 * reused until the setter replaces it or sets null.
 */
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using System.Collections.Generic;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
	public class AreaTel_AvivParamSet : AreaBaseParamSet
	{
		public AreaTel_AvivParamSet(string group) : base(group) { }

        public override List<Tools.Model.Parameter.Parameter> Parameters
		{
			get
			{
				if (parameters == null)
					return parameters = ParameterSet.GetAreaSet(ProjectType.TelAviv);
				else return parameters;
			}
			set
			{
				parameters = value;
			}
		}
	}
}
