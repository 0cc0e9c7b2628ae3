using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvavan.TalvaVel.Tools.Model.Parameter
{
    /// <summary>
    /// A room category: its name and its code.
    /// </summary>
    public class Category
    {
        public string Name { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// The GUID of the parameter that the category was last given to.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// The saved category list, or the project type's own where none is saved: one
        /// "name | code" or "name;code" a line; lines starting with # and lines without a code
        /// separator are not categories. An entry with an empty code, for no category, comes first
        /// unless the list has one.
        /// </summary>
        public static List<Category> GetCategories(ProjectType projectType)
        {
            var text = Setting.Properties.Settings.Default.Categories;
            if (string.IsNullOrWhiteSpace(text))
            {
                switch (projectType)
                {
                    case ProjectType.Jerusalem:
                        text = Setting.Properties.Resources.Categories_Jerusalem;
                        break;
                    case ProjectType.TelAviv:
                        text = Setting.Properties.Resources.Categories_TA;
                        break;
                    default:
                        text = Setting.Properties.Resources.Categories_National;
                        break;
                }
            }

            var categories = new List<Category>();
            foreach (var line in (text ?? string.Empty).Split('\n'))
            {
                var row = line.Trim();
                if (row.Length == 0 || row.StartsWith("#")) continue;
                var parts = row.Split('|', ';');
                if (parts.Length < 2) continue;
                categories.Add(new Category { Name = parts[0].Trim(), Code = parts[1].Trim() });
            }
            if (!categories.Any(c => c.Code == string.Empty))
                categories.Insert(0, new Category { Name = string.Empty, Code = string.Empty });
            return categories;
        }
    }
}
