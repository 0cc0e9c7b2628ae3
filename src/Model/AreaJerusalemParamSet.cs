/*
 * Supplies the Jerusalem project type's area parameter list, fetched from ParameterSet once and
 * reused until the setter replaces it or sets null.
 */
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using System.Collections.Generic;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
	public class AreaJerusalemParamSet : AreaBaseParamSet
	{
		public AreaJerusalemParamSet(string group) : base(group) { }

        public override List<Tools.Model.Parameter.Parameter> Parameters
		{
			get
			{
				if (parameters == null)
					return parameters = ParameterSet.GetAreaSet(ProjectType.Jerusalem);
				else return parameters;
			}
			set
			{
				parameters = value;
			}
		}
	}
}
