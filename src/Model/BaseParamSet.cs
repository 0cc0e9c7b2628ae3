using Autodesk.Revit.DB;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
    public abstract class BaseParamSet
    {
        internal BuiltInCategory bic;
        internal List<Tools.Model.Parameter.Parameter> parameters;

        static string GetTxt(params string[] groupNames)
        {
            var pr = string.Empty;
            for (int i = 0; i < groupNames.Count(); i++)
                pr += $"GROUP	{i + 1}	{groupNames.ElementAt(i)}\n";

            var txt =
                 $"# This is a Revit shared parameter file.\n" +
                 $"# Do not edit manually.\n" +
                 $"*META	VERSION	MINVERSION\n" +
                 $"META	2	1\n" +
                 $"*GROUP	ID	NAME\n" +
                 $"{pr}" +
                 $"*PARAM	GUID	NAME	DATATYPE	DATACATEGORY	GROUP	VISIBLE	DESCRIPTION	USERMODIFIABLE";

            return txt;
        }
		public virtual List<Tools.Model.Parameter.Parameter> Parameters
		{
			get
			{
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}
		internal List<Tools.Model.Parameter.Parameter> GetParameters(Document doc)
		{
            var prs = Parameters;
            foreach (var par in prs)
            {
                var prm = Service.Utility.GetParameter2(doc.ProjectInformation, par.Guid);
                if (prm != null)
                    par.GetStringValue(prm);
            }
            return prs;
        }
        
        public virtual IEnumerable<Tools.Model.Parameter.Parameter> GetAllParameters()
		{
            return Parameters;
        }

        public static IEnumerable<SharedParameterElement> GetSharedParameters(Document doc)
		{
			List<SharedParameterElement> lstSharedPar = new List<SharedParameterElement>();
			var iter = doc.ParameterBindings.ForwardIterator();
            iter.Reset();
            while (iter.MoveNext())
            {
				var definition = (InternalDefinition)iter.Key;
				var el = doc.GetElement(definition.Id);

                if (el is SharedParameterElement e)
                    lstSharedPar.Add(e);
            }
			return lstSharedPar;
		}

		static bool IsFileLocked(FileInfo file)
		{
			try
			{
				using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
				{
					stream.Close();
				}
			}
			catch (IOException)
			{
				//the file is unavailable because it is:
				//still being written to
				//or being processed by another thread
				//or does not exist (has already been processed)
				return true;
			}

			//file is not locked
			return false;
		}

        static string GetPathFileCommonParameters(ProjectType projectType)
		{
			var txt = GetTxt("projectType");

			var pr = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var path = Path.Combine(pr, "TalvaVel");

            // Создать папку (если ее нет)
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Файл
            var prs = projectType.ToString().Split('.');
            string projectName = prs.Last();

            var fileCommonName = $"TalvaVel_{projectName}.txt";
            // Проверяем есть ли такой файл
            var fileCommon = Path.Combine(path, fileCommonName);
            if (File.Exists(fileCommon))
			{
                if (IsFileLocked(new FileInfo(fileCommon)))
				{
                    fileCommon = Path.Combine(path, $"TalvaVel_{projectName}_temp.txt");
				}

                File.Delete(fileCommon);

                // Создаем новый файл
                var c = new UTF8Encoding().GetBytes(txt);

                using (FileStream b = File.Open(fileCommon, FileMode.OpenOrCreate))
                {
                    b.Flush();
                    b.Seek(0, SeekOrigin.End);
                    b.Write(c, 0, c.Length);
                }
            }
            else
            {
                // Создаем новый файл
                var c = new UTF8Encoding().GetBytes(txt);

                using (FileStream fs = File.Open(fileCommon, FileMode.OpenOrCreate))
                {
                    fs.Seek(0, SeekOrigin.End);
                    fs.Write(c, 0, c.Length);
                }
            }
            return fileCommon;
        }

		public static void SetParameterIntoProject(Document doc, ProjectType projectType)
		{
            var pathPar = GetPathFileCommonParameters(projectType);

            var prs = ParameterSet.AllParametersSet(projectType);

            var listAddedSharedPars = GetSharedParameters(doc)
				.Select(e => e.GuidValue)
				.ToList();

            var prsType = projectType.ToString().Split('.');
            var nameType = prsType.Last();

            var pp = new RevitProjectParameter(doc, pathPar, nameType)
            {
                ShowError = false
			};

            foreach (var par in prs)
			{
				if (par is ParameterCached) continue;
				if (listAddedSharedPars.Contains(par.Guid)) continue;

				try
				{
                    const BuiltInParameterGroup bipg = BuiltInParameterGroup.PG_DATA;
                    pp.SetProjectParameter(par.Name, par.Guid, par.ParameterType, bipg, par.bics.ToArray());
                    listAddedSharedPars.Add(par.Guid);
                }
                catch{ }
			}
		}

        public static void SetOneParameterIntoProject(Document doc, Tools.Model.Parameter.Parameter par,
            ICollection<BuiltInCategory> bics, ProjectType projectType)
        {
            var pathPar = GetPathFileCommonParameters(projectType);
            var listAddedSharedPars = GetSharedParameters(doc)
                .Select(e => e.GuidValue)
                .ToList();

            var prsType = projectType.ToString().Split('.');
            var nameType = prsType.Last();

            var pp = new RevitProjectParameter(doc, pathPar, nameType)
            {
                ShowError = false
            };

            if (par is ParameterCached) return;
            if (listAddedSharedPars.Contains(par.Guid)) return;

            try
            {
                const BuiltInParameterGroup bipg = BuiltInParameterGroup.PG_DATA;
                pp.SetProjectParameter(par.Name, par.Guid, par.ParameterType, bipg, bics.ToArray());
                listAddedSharedPars.Add(par.Guid);
            }
            catch { }
		}
    }
}
