/*
 * Wraps either a Revit plan view or a level as a bindable row holding its name, element and
 * elevation text. Most properties set through MvvmLight's Set, which raises change notification
 * only when the value differs. The elevation text is computed once in the constructor and not
 * refreshed from the element.
 */
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;
using GalaSoft.MvvmLight;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using System.Linq;
using System;
using Zenvavan.Service;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
    public class Level : ViewModelBase
    {
        /// <summary>
        /// Takes the elevation from the level the plan is generated from, while NameLevel takes the
        /// view's own name.
        /// </summary>
        public Level(ViewPlan viewPlan, IEnumerable<Autodesk.Revit.DB.Level> levels = null)
        {
            NameLevel = viewPlan.Name;
            Element = viewPlan;
            IsViewPlan = true;
            IsLevel = false;            
            var v1 = Util.FootToMm(viewPlan.GenLevel.Elevation / 1000);
            // Values within a millionth of zero show as 0.00, so a tiny negative rounding error
            // never shows as -0.00; the text is invariant, with a dot and no group separators.
            var result = (v1 > -0.000001 && v1 < 0.000001) ? "0.00" : v1.ToString("N2", CultureInfo.InvariantCulture).Replace(",", string.Empty);
            // Trims one trailing zero: 1234.5 gives "1,234.50", then "1234.50", then "1234.5";
            // 0.00 becomes "0.0"; 12.34 stays as is.
            Elevation = result.Last() == '0' ? result.Substring(0, result.Length - 1) : result;
        }

        /// <summary>
        /// Same steps as the view constructor, reading the level's own elevation.
        /// </summary>
        public Level(Autodesk.Revit.DB.Level level, IEnumerable<Autodesk.Revit.DB.Level> levels = null)
        {
            NameLevel = level.Name;
            Element = level;
            IsViewPlan = false;
            IsLevel = true;            
            var v1 = Util.FootToMm(level.Elevation / 1000);
            var result = (v1 > -0.000001 && v1 < 0.000001) ? "0.00" : v1.ToString("N2", CultureInfo.InvariantCulture).Replace(",", string.Empty);
            Elevation = result.Last() == '0' ? result.Substring(0, result.Length - 1) : result;
        }
        #region Properties
        /// <summary>
        /// Starts true, so a new row reports IsEdited until something clears it.
        /// </summary>
        bool isEdited = true;
        /// <summary>
        /// A plain auto-property, so unlike its neighbours it raises no change notification.
        /// </summary>
        public bool IsViewPlan { get; set; }

        bool isLevel;
        public bool IsLevel
        {
            get { return isLevel; }
            set => Set(ref isLevel, value);
        }

        string elevation;
        public string Elevation
        {
            get { return elevation; }
            set => Set(ref elevation, value);
        }

        string nameLevel;
        public string NameLevel
        {
            get { return nameLevel; }
            set => Set(ref nameLevel, value);
        }

        /// <summary>
        /// Neither constructor sets this, so it stays null until assigned.
        /// </summary>
        string nameAreaPlan;
        public string NameAreaPlan
        {
            get { return nameAreaPlan; }
            set => Set(ref nameAreaPlan, value);
        }

        bool isSelect;
        public bool IsSelect
        {
            get { return isSelect; }
            set => Set(ref isSelect, value);
        }
        public bool IsEdited
        {
            get { return isEdited; }
            set => Set(ref isEdited, value);
        }
        Element el;
        public Element Element
        {
            get { return el; }
            set => Set(ref el, value);
        }
        #endregion
    }
}
