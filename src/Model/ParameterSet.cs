/*
 * Builds the lists of Revit parameters that a project of type Building, Residence or CC needs at
 * area, view and project-information level, and merges them into one set. Each getter builds a new
 * list on every call, tags every entry with a single target category and a 1-based Order, and
 * stores the list in a static field for its level and type. AllParametersSet calls all three
 * getters. It then groups the combined entries by Guid so that a parameter listed at several
 * levels is bound to all of their categories. The Common type, and any type the getters do not
 * handle, yields null.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
    public class ParameterSet
    {
        /// <summary>
        /// Each field holds the list most recently returned by the matching getter branch (G for
        /// Building, J for Residence, T for CC), and is overwritten on every call.
        /// </summary>
        static List<Parameter> listAreaG;
        static List<Parameter> listAreaJ;
        static List<Parameter> listAreaT;
        static List<Parameter> listViewG;
        static List<Parameter> listViewJ;
        static List<Parameter> listViewT;
        static List<Parameter> listProjectG;
        static List<Parameter> listProjectJ;
        static List<Parameter> listProjectT;
        /// <summary>
        /// 获取需要的面积的参数集
        /// </summary>
        /// <param name="projectType"></param>
        /// <returns></returns>
        public static List<Parameter> GetAreaSet(ProjectType projectType)
        {
            // Entry order in each initializer decides the Order values, so reordering the
            // initializer changes the display order.
            if (projectType == ProjectType.Building)
            {
                var paras = new List<Parameter>
                {
                    Parameter.Copy(ListOfParameters.Get.RoomCategoryRenewed,true),
                    ListOfParameters.Get.RoomCategoryBefore,
                    ListOfParameters.Get.RoomArea,
                    ListOfParameters.Get.ApartmentNumber,
                    ListOfParameters.Get.RoomCodeBefore,
                    ListOfParameters.Get.RoomCodeRenewed
                };
                // The lambda captures i and increments it after each use, so Order equals the
                // 1-based list position: the first entry gets 1 and RoomCodeRenewed gets 6.
                int i = 1;
                paras.ForEach(e =>
                {
                    // A new single-element array replaces whatever categories the object already
                    // had; AllParametersSet widens it afterwards for Guids that occur in several
                    // sets.
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_Areas };
                    e.Order = i++;
                });
                return listAreaG = paras;
            }
            else if (projectType == ProjectType.Residence)
            {
                // This Residence list has nine entries, ordered IdNumber first and RoomCodeRenewed
                // ninth.
                var pars = new List<Parameter>() {
                    ListOfParameters.Get.IdNumber,
                    ListOfParameters.Get.RoomArea,
                    Parameter.Copy(ListOfParameters.Get.RoomCategoryRenewed,true),
                    ListOfParameters.Get.ApartmentNumber,
                    Parameter.Copy(ListOfParameters.Get.OldFloorElevation,true),//标高1
                    ListOfParameters.Get.OptionalHeightLevel,//标高2
                    Parameter.Copy(ListOfParameters.Get.RoomCategoryBefore,true),
                    ListOfParameters.Get.RoomCodeBefore,
                    ListOfParameters.Get.RoomCodeRenewed
                };
                int i = 1;
                pars.ForEach(e =>
                {
                    // These matches compare Guids, so they find copied entries only as long as
                    // Parameter.Copy keeps the source Guid. Each height entry is renamed, made
                    // writable and unlinked by setting LinkedBuiltInParameter to INVALID.
                    if (e.Guid == ListOfParameters.Get.OldFloorElevation.Guid)
                    {
                        e.NameUI = "Height 1";
                        e.IsReadOnly = false;
                        e.LinkedBuiltInParameter = BuiltInParameter.INVALID;
                    }
                    else if (e.Guid == ListOfParameters.Get.OptionalHeightLevel.Guid)
                    {
                        e.NameUI = "Height 2";
                        e.IsReadOnly = false;
                        e.LinkedBuiltInParameter = BuiltInParameter.INVALID;
                    }
                    else if (e.Guid == ListOfParameters.Get.RoomCategoryBefore.Guid)
                    {
                        // RoomCategoryBefore is copied here, so this display name does not reach
                        // the shared instance that the other sets list.
                        e.NameUI = "Demolition Source Code";
                    }
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_Areas };
                    e.Order = i++;
                });
                return listAreaJ = pars;
            }
            else if (projectType == ProjectType.CC)
            {
                // This CC list has eight entries. Here OldFloorElevation and RoomCategoryBefore
                // are the objects that ListOfParameters.Get returns, not copies.
                var parametersT = new List<Parameter>() {
                    Parameter.Copy(ListOfParameters.Get.IdNumber,true),
                    Parameter.Copy(ListOfParameters.Get.RoomCategoryRenewed,true),
                    ListOfParameters.Get.ApartmentNumber,
                    ListOfParameters.Get.OldFloorElevation,
                    ListOfParameters.Get.State,
                    ListOfParameters.Get.RoomCategoryBefore,
                    ListOfParameters.Get.RoomCodeBefore,
                    ListOfParameters.Get.RoomCodeRenewed
                };
                int i = 1;
                parametersT.ForEach(e =>
                {
                    // The rename, unlink and write access are applied to the object that
                    // ListOfParameters.Get.OldFloorElevation returned, because this list does not
                    // copy it.
                    if (e.Guid == ListOfParameters.Get.OldFloorElevation.Guid)
                    {
                        e.NameUI = "Floor Height";
                        e.LinkedBuiltInParameter = BuiltInParameter.INVALID;
                        e.IsReadOnly = false;

                    }
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_Areas };
                    e.Order = i++;
                });
                return listAreaT = parametersT;
            }
            else
                return null;
        }

        /// <summary>
        /// 获取要用的视图级别参数集
        /// </summary>
        /// <param name="projectType"></param>
        /// <returns></returns>
        public static List<Parameter> GetViewSet(ProjectType projectType)
        {
            // Same pattern as GetAreaSet, but every entry is tagged with OST_Views.
            if (projectType == ProjectType.Building)
            {
                var palevelG = new List<Parameter>() {
                    Parameter.Copy(ListOfParameters.Get.CacheNumberBuilding,true),
                    Parameter.Copy(ListOfParameters.Get.CacheNameFloor,true),
                    ListOfParameters.Get.CacheListTypicalLevels,
                    Parameter.Copy(ListOfParameters.Get.CacheFloorElevation,true),
                    Parameter.Copy(ListOfParameters.Get.CacheIsUnderground,true)
                };
                int i = 1;
                palevelG.ForEach(e =>
                {
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_Views };
                    e.Order = i++;
                });
                return listViewG = palevelG;
            }
            else if (projectType == ProjectType.Residence)
            {
                var palevelJ = new List<Parameter>() {
                    ListOfParameters.Get.CacheNameBuilding,
                    Parameter.Copy(ListOfParameters.Get.CacheNameFloor,true),
                    Parameter.Copy(ListOfParameters.Get.CacheNumberLevel,true),
                    ListOfParameters.Get.CacheListTypicalLevels,
                    Parameter.Copy(ListOfParameters.Get.CacheFloorElevation,true),
                    Parameter.Copy(ListOfParameters.Get.CacheIsUnderground,true)
                };
                int i = 1;
                palevelJ.ForEach(e => {
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_Views };
                    e.Order = i++;
                });
                return listViewJ = palevelJ;
            }
            else if (projectType == ProjectType.CC)
            {
                // This CC view list has seven entries, and CacheAltitude0Level goes through the
                // one-argument Parameter.Copy overload.
                var palevelT = new List<Parameter>() {
                    ListOfParameters.Get.CacheNumberBuilding,
                    Parameter.Copy(ListOfParameters.Get.CacheNameFloor,true),
                    ListOfParameters.Get.CacheListTypicalLevels,
                    Parameter.Copy(ListOfParameters.Get.CacheFloorElevation,true),
                    Parameter.Copy(ListOfParameters.Get.CacheX,true),
                    Parameter.Copy(ListOfParameters.Get.CacheY,true),
                    Parameter.Copy(ListOfParameters.Get.CacheAltitude0Level)
                };
                int i = 1;
                palevelT.ForEach(e => {
                    // In the CC view set the floor elevation is made read-only, while the CC area
                    // set makes its floor elevation entry writable.
                    if (e.Guid == ListOfParameters.Get.CacheFloorElevation.Guid)
                    {
                        e.NameUI = "Floor Height";
                        e.LinkedBuiltInParameter = BuiltInParameter.INVALID;
                        e.IsReadOnly = true;
                    }
                    else if (e.Guid == ListOfParameters.Get.CacheAltitude0Level.Guid)
                    {
                        e.IsReadOnly = true;
                    }
                    else if (e.Guid == ListOfParameters.Get.CacheX.Guid || e.Guid == ListOfParameters.Get.CacheY.Guid)
                    {
                        e.IsReadOnly = true;
                    }
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_Views };
                    e.Order = i++;
                });
                return listViewT = palevelT;
            }
            else
                return null;
        }

        /// <summary>
        /// 获取需要的项目级别参数集
        /// </summary>
        /// <param name="projectType"></param>
        /// <returns></returns>
        public static List<Parameter> GetProjectSet(ProjectType projectType)
        {
            // The six shared entries come first in every type, so they always take Order 1 to 6.
            // Building ends with 7 entries, Residence with 12 and CC with 6. A new list is built
            // on each call, so the Add and AddRange calls never pile up across calls.
            var parametersG = new List<Parameter>()
            {
                ListOfParameters.Get.ProjectName,
                ListOfParameters.Get.ProjectNumber,
                ListOfParameters.Get.DateStart,
                ListOfParameters.Get.DateEnd,
                ListOfParameters.Get.Version,
                ListOfParameters.Get.EmployeeName
            };
            if (projectType == ProjectType.Building)
            {
                parametersG.Add(Parameter.Copy(ListOfParameters.Get.PageNumber, true));
                int i = 1;
                parametersG.ForEach(e => {
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_ProjectInformation };
                    e.Order = i++;
                });
                return listProjectG = parametersG;
            }
            else if (projectType == ProjectType.Residence)
            {
                parametersG.AddRange(new List<Parameter>
                {
                    Parameter.Copy(ListOfParameters.Get.FileNumber,true),
                    Parameter.Copy(ListOfParameters.Get.SiteArea,true),
                    Parameter.Copy(ListOfParameters.Get.OldAltitude0Level,true),
                    Parameter.Copy(ListOfParameters.Get.HeightBuilding,true),
                    Parameter.Copy(ListOfParameters.Get.OldX,true),
                    Parameter.Copy(ListOfParameters.Get.OldY,true),
                });
                int i = 1;
                parametersG.ForEach(e => {
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_ProjectInformation };
                    e.Order = i++;
                });
                return listProjectJ = parametersG;
            }
            else if (projectType == ProjectType.CC)
            {
                int i = 1;
                parametersG.ForEach(e => {
                    e.bics = new BuiltInCategory[] { BuiltInCategory.OST_ProjectInformation };
                    e.Order = i++;
                });
                return listProjectT = parametersG;
            }
            else
                return null;
        }

        /// <summary>
        /// 合并项目、视图和面积参数集，按 Guid 去重并合并各自的类别
        /// </summary>
        /// <param name="projectType"></param>
        /// <returns></returns>
        public static IEnumerable<Parameter> AllParametersSet(ProjectType projectType)
        {
            // Common returns null before any getter runs. Any other type that the getters do not
            // handle makes GetProjectSet return null, and the List constructor then throws
            // ArgumentNullException.
            if (projectType == ProjectType.Common)
                return null;

            // The area and view getters run first and reset bics on their entries to a single
            // category. Any merge from an earlier call is therefore replaced before it is rebuilt
            // below.
            var areaSet = GetAreaSet(projectType);
            var viewSet = GetViewSet(projectType);
            // The project list is copied here because GetProjectSet also stored it in
            // listProject*. Appending views and areas to that same instance would grow the cached
            // list.
            var pSet = new List<Parameter>(GetProjectSet(projectType));
            pSet.AddRange(viewSet);
            pSet.AddRange(areaSet);

            // GroupBy is deferred and keeps the order in which each Guid first appears, so project
            // entries come first, then view entries, then area entries. The query runs again each
            // time it is enumerated, including by the returned sequence.
            var groupBy = pSet.GroupBy(x => x.Guid);
            foreach (var item in groupBy)
            {
                // Flattens the categories of every entry with this Guid and keeps the first of
                // each distinct enum value. For example, a Guid present in the project and area
                // sets gives [OST_ProjectInformation, OST_Areas].
                var b = from e in item
                        from c in e.bics
                        group c by (int)c into cg
                        select cg.First();
                var l = b.ToList();
                foreach (var lp in item)
                {
                    // Every entry with this Guid gets the same merged list instance, so copies and
                    // originals agree on their categories.
                    lp.bics = l;
                }

            }
            // One entry per Guid is returned lazily. Order values restart at 1 in each set, so the
            // result can hold equal Order numbers that come from different sets.
            return (from x in groupBy
                    select x.First());
        }

    }
}
