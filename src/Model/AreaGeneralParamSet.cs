/*
 * Supplies the general project type's area parameter list, loaded from ParameterSet on first read
 * and cached in the base field; setting null makes the next read load it again.
 */
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using System.Collections.Generic;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
	public class AreaGeneralParamSet : AreaBaseParamSet
	{
		public AreaGeneralParamSet(string group) : base(group) { }

        public override List<Tools.Model.Parameter.Parameter> Parameters
		{
			get
			{
                if(parameters == null)
                    return parameters = ParameterSet.GetAreaSet(ProjectType.General);
                else return parameters;
            }
            set
			{
				parameters = value;
			}
		}
	}
}
