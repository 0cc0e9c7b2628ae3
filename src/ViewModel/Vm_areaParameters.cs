/*
 * Edits, in one dialog, a set of parameters shared by several selected Revit area elements.
 * Initialize asks message recipients for the plan view and the area IDs, reads each area's
 * parameter set, and merges the sets by GUID into one editable list, where a value that differs
 * between areas is shown blank. It then fills the category pickers. Two search texts filter the
 * category lists of the renewed and before room-category parameters, and the update commands clear
 * the filter and restore the selection by Code. OkCommand opens a transaction group, copies
 * category codes into code parameters, then writes the dialog values back onto every area; the
 * areas field links Initialize to OkCommand, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Autodesk.Revit.DB;

using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using Zenvavan.TalvaVel.Tools.Localization;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.TalvaVel.Tools.Setting.Model;
using Zenvavan.Service;
using System.Windows;

using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;
using Category = Zenvavan.TalvaVel.Tools.Model.Parameter.Category;
using CategoryType = Zenvavan.TalvaVel.Tools.Model.Parameter.CategoryType;
using Level = Zenvavan.TalvaVel.Tools.Setting.Model.Level;
using ParameterSet = Zenvavan.TalvaVel.Tools.Setting.Model.ParameterSet;

namespace Zenvavan.TalvaVel.Tools.Setting.ViewModel
{
    public class Vm_areaParameters : Vm_parameters
    {
        /// <summary>
        /// Areas read by GetAreas, each with its own parameter list; OkCommand writes to every
        /// entry and CheckIsApartmentNumberParameterWrong inspects the first. It stays null until
        /// GetAreas runs.
        /// </summary>
        List<AreaParameter> areas;
        ObservableCollection<Level> levels;
        /// <summary>
        /// Filled by the recipient of the Action&lt;List&lt;ElementId&gt;&gt; sent in Initialize.
        /// </summary>
        public List<ElementId> AreaIds { get; set; }
        public ObservableCollection<Level> Levels { get => levels; set => Set(ref levels, value); }

        string searchTextNew;
        public string SearchTextNew
        {
            set
            {
                // The value is stored before filtering, so SearchCommandNew reads the new text
                // through SearchTextNew.
                Set(ref searchTextNew, value);
                // Null or empty text refills the renewed-category parameter with every entry of
                // Parameter.Categories; any other text goes through the filter.
                if (string.IsNullOrEmpty(value))
                {
                    var p = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryRenewed.Guid);
                    if (p != null)
                    {
                        p.Collection.Clear();
                        foreach (var category in Parameter.Categories)
                        {
                            p.Collection.Add(category);
                        }
                    }
                }
                else
                {
                    SearchCommandNew();
                }
            }
            get => searchTextNew;
        }
        string searchTextOld;
        public string SearchTextOld
        {
            set
            {
                Set(ref searchTextOld, value);
                // Same as SearchTextNew, but acts on the before-category parameter.
                if (string.IsNullOrEmpty(value))
                {
                    var p = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryBefore.Guid);
                    if (p != null)
                    {
                        p.Collection.Clear();
                        foreach (var category in Parameter.Categories)
                        {
                            p.Collection.Add(category);
                        }
                    }
                }
                else
                {
                    SearchCommandOld();
                }
            }
            get => searchTextOld;
        }
        void SearchCommandNew()
        {
            if (!string.IsNullOrEmpty(SearchTextNew))
            {
                var p = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryRenewed.Guid);
                if (p != null)
                {
                    // Case-insensitive substring match, done by lowering both sides; for example
                    // "off" matches the name "Office". The same collection object is then cleared
                    // and refilled in place rather than replaced.
                    var categories = Parameter.Categories.Where(e => e.Name.ToLower().Contains(SearchTextNew.ToLower()));
                    p.Collection.Clear();
                    foreach (var category in categories)
                    {
                        p.Collection.Add(category);
                    }
                }
            }
        }

        public void SearchCommandOld()
        {
            if (!string.IsNullOrEmpty(SearchTextOld))
            {
                var p = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryBefore.Guid);
                if (p != null)
                {
                    // Mirrors SearchCommandNew for the before-category parameter.
                    var categories = Parameter.Categories.Where(e => e.Name.ToLower().Contains(SearchTextOld.ToLower()));
                    p.Collection.Clear();
                    foreach (var category in categories)
                    {
                        p.Collection.Add(category);
                    }
                }
            }
        }

        /// <summary>
        /// The getter builds a new command on each read. It remembers the selection, clears the
        /// search (the setter refills the full list), then finds the selection again by Code in the
        /// refilled collection; if no entry has that Code, Selected becomes null.
        /// </summary>
        public RelayCommand UpdateCategoriesNew => new RelayCommand(() =>
        {
            var p = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryRenewed.Guid);
            if (p != null)
            {
                var selected = p.Selected;
                SearchTextNew = string.Empty;
                if (selected != null)
                {
                    p.Selected = p.Collection.FirstOrDefault(e => e.Code == selected.Code);
                }
            }
        });
        /// <summary>
        /// Same as UpdateCategoriesNew for the before-category parameter.
        /// </summary>
        public RelayCommand UpdateCategoriesOld => new RelayCommand(() =>
        {
            var p = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryBefore.Guid);
            if (p != null)
            {
                var selected = p.Selected;
                SearchTextOld = string.Empty;
                if (selected !=null)
                {
                    p.Selected = p.Collection.FirstOrDefault(e => e.Code == selected.Code);
                }
            }
        });

        public override void Initialize(CachedDocs.Documents docs)
        {
            try
            {
                Docs = docs;
                // Init comes from the base class; when IsParamsNotExist is set afterwards, the
                // parameter list stays unfilled.
                Init();
                if (IsParamsNotExist)
                {
                    return;
                }

                // MVVM Light delivers Send synchronously to registered recipients, so the
                // recipient runs this callback with the plan view id, and View is set before the
                // next statement.
                Messenger.Default.Send<Action<ElementId>>(id =>
                {
                    View = Docs.Doc.GetElement(id) as ViewPlan;
                });

                // Same pattern for the selected area IDs. AreaIds must be set here before GetAreas
                // reads it in the next statement; a null list makes GetAreas throw, and the
                // exception lands in the catch below.
                Messenger.Default.Send<Action<List<ElementId>>>(ids =>
                {
                    AreaIds = ids;
                });

                // Reads every area, then merges the results into one display list per GUID.
                var p = GetCopyFromAreaParamsParameterList(GetAreas(AreaIds));
                Parameters = new ObservableCollection<Parameter>(p);

                // The handler stays registered until Cleanup. When a text-type Parameter message
                // arrives, its selected Code becomes the value of the renewed-category parameter.
                Messenger.Default.Register<Parameter>(this, par =>
                {
                    var renewed = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryRenewed.Guid);
                    if (renewed != null && par.CategoryType == CategoryType.text)
                    {
                        renewed.Value = par.Selected.Code;
                    }
                });

                if (Parameters != null || Parameters.Count() > 0)
                {
                    // Fills the category and text pickers from the categories for the project
                    // type.
                    SelectTxtCategories(Category.GetCategories(data.ProjectType), Parameters);

                    Errors = new Vm_errors();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown through the window recipient, which also closes the dialog.
                Messenger.Default.Send<Action<Window>>(w =>
                {
                    MessageBox.Show(ex.GetBaseException().ToString() + ex.Message + ex.StackTrace);
                    w.Close();
                });
            }
        }
        /// <summary>
        /// Merges parameters across all selected areas by GUID. Each group yields one display copy.
        /// If all areas agree, the copy shows the shared value; if they differ, it shows null and is
        /// flagged IsDifferentValues.
        /// </summary>
        IEnumerable<Parameter> GetCopyFromAreaParamsParameterList(IEnumerable<AreaParameter> areas)
        {
            var res = new List<Parameter>();
            // Flattens all area parameters and groups them by GUID; for example, three areas that
            // each hold the same GUID give one group of three.
            var lastParams = areas.SelectMany(e => e.Parameters)
                .GroupBy(e => e.Guid);

            foreach (var item in lastParams)
            {
                var p = Parameter.Copy(item.FirstOrDefault());

                // Counts distinct values by grouping. Values "A", "A", "B" give two groups, so the
                // copy is blanked; null values form a group of their own.
                if (item.GroupBy(e => e.Value).Count() > 1)
                {
                    foreach (var a in item)
                    {
                        // Each area keeps its own value in SavedValue, so OkCommand can restore it
                        // if the field is left blank.
                        a.SavedValue = a.Value;
                    }
                    p.Value = null;
                    p.IsDifferentValues = true;
                }
                else
                {
                    p.Value = item.FirstOrDefault()?.Value;
                }

                res.Add(p);
            }
            return res;
        }
        IEnumerable<AreaParameter> GetAreas(IEnumerable<ElementId> areaIds)
        {
            // Replaces the areas field on each call; OkCommand writes back to exactly this list.
            areas = new List<AreaParameter>();
            foreach (var item in areaIds)
            {
                var el = Docs.Doc.GetElement(item) as SpatialElement;
                // Fetched inside the loop, once per area, so each AreaParameter holds the list
                // returned for it.
                var ps = ParameterSet.GetAreaSet(data.ProjectType);
                ps.ForEach(e =>
                {
                    // Passes the Revit parameter found through the linked built-in parameter.
                    // GetLinkedParameterValue ignores it for the elevation and area cases and for
                    // an INVALID link.
                    GetLinkedParameterValue(e, el.get_Parameter(e.LinkedBuiltInParameter), el);
                });
                areas.Add(new AreaParameter() { AreaName = el.Name, Element = el, Parameters = ps });
            }
            return areas;
        }
        void GetLinkedParameterValue(Parameter p, Autodesk.Revit.DB.Parameter par, SpatialElement area)
        {
            var type = p.ParameterType;
            // A parameter with no linked built-in parameter gets its value from
            // p.GetStringValue(area) in the last branch.
            if (p.LinkedBuiltInParameter != BuiltInParameter.INVALID)
            {
                if (p.Guid == ListOfParameters.Get.OldFloorElevation.Guid)
                {
                    // The elevation comes from the area's level, not from the passed parameter.
                    // The FootToMm result is scaled by 0.001; if it returns 3048, val is 3.048 and
                    // the text is "3.05".
                    par = area.Level.get_Parameter(BuiltInParameter.LEVEL_ELEV);
                    var val = Util.FootToMm(par.AsDouble()) * 0.001;
                    var str = val.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);

                    // Formatted invariantly, so the decimal mark is '.', and the group separators
                    // are stripped. Example: 12.3456 m gives "12.35"; 1234.567 m gives "1234.57".
                    p.Value = str.Replace(",", string.Empty);
                }
                else if (p.Guid == ListOfParameters.Get.RoomArea.Guid)
                {
                    par = area.get_Parameter(BuiltInParameter.ROOM_AREA);
                    // Revit stores area in square feet, and 0.092903 converts it to square metres.
                    // For example, 20000 gives 1858.06, formatted as "1,858.06" and stored as
                    // "1858.06".
                    var val = par.AsDouble() * 0.092903;
                    var str = val.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);

                    p.Value = str.Replace(",", string.Empty);
                }
                else if (type == ParameterType.Length || type == ParameterType.Area || type == ParameterType.Volume)
                {
                    try
                    {
                        // When the display text holds a space, only the part before the first
                        // space is kept, so "12.50 m²" gives "12.50"; text without a space is kept
                        // whole.
                        var parSplit = par.AsValueString().Split(' ');
                        if (parSplit != null && parSplit.Length > 1)
                        {
                            p.Value = parSplit.First();
                        }
                        else
                        {
                            p.Value = par.AsValueString();
                        }
                    }
                    catch
                    {
                        // If the display text cannot be read, the raw string value is used
                        // instead.
                        p.Value = par.AsString();
                    }
                }
                else
                {
                    // Every other parameter type is stored as its raw string value.
                    p.Value = par.AsString();
                }
            }
            else
            {
                p.Value = p.GetStringValue(area);
            }
        }
        public void SelectTxtCategories(IEnumerable<Category> categories, IEnumerable<Parameter> parameters)
        {
            try
            {
                // With no categories, every parameter keeps its current list and selection.
                if (categories.Count() <= 0) return;
                foreach (var param in parameters)
                {
                    foreach (var cat in categories)
                    {
                        // The same category objects serve every parameter; their Guid is set to
                        // the current parameter's Guid just before SetCategories runs for it.
                        cat.Guid = param.Guid;
                    }
                    if (param.CategoryType == CategoryType.category || param.CategoryType == CategoryType.text)
                    {
                        // Kept so the selection can be restored by Code after SetCategories
                        // replaces the list.
                        var oldSelected = param.Selected;

                        param.SetCategories(categories);
                        if (oldSelected != null)
                        {
                            var item = param.Collection.FirstOrDefault(e => e.Code == oldSelected.Code);
                            param.Selected = item;
                        }
                        else
                        {
                            // With no previous selection, a text parameter takes the first
                            // category, and a category parameter takes the entry whose Code is
                            // empty, or null if there is none.
                            param.Selected = param.CategoryType != CategoryType.category ? categories.FirstOrDefault() : param.Collection.FirstOrDefault(e => e.Code == string.Empty);
                        }
                    }
                }
            }
            catch (ArgumentException) { }
            catch (Exception ex)
            {
                // An ArgumentException is swallowed silently; any other error is shown. Either
                // way, parameters processed before the error keep their changes.
                MessageBox.Show(ex.GetBaseException().ToString() + ex.Message + ex.StackTrace);
            }
        }

        public override RelayCommand OkCommand => new RelayCommand(() =>
        {
            try
            {
                // The group and the inner transaction share one name, and Assimilate later merges
                // them into a single undo step.
                using (var group = new TransactionGroup(Docs.Doc, MyAppResource._trLoadParameters))
                {
                    group.Start();
                    using (var ts = new Transaction(Docs.Doc, MyAppResource._trLoadParameters))
                    {
                        ts.Start();
                        if (!isParamsNotExist && Parameters?.Count() > 0)
                        {
                            // Runs inside the open transaction because it may delete and re-add a
                            // shared parameter definition.
                            CheckIsApartmentNumberParameterWrong();
                            // Copies category codes into the code parameters before the write
                            // loop, so the codes are written along with the rest.
                            SetCodeValue();
                            foreach (var area in areas)
                            {
                                var i = 0;
                                // Walks the area's parameter list by index, matching each entry to
                                // its dialog copy by GUID.
                                while (area.Parameters.Count() > i)
                                {
                                    //Получаем Параметр
                                    var newParam = Parameters.FirstOrDefault(e => e.Guid == area.Parameters.ElementAt(i).Guid);
                                    //Изменяем его парметры
                                    var p = area.Parameters.ElementAt(i);
                                    p.Value = newParam.Value;
                                    // A field left blank in the dialog (empty or whitespace) on an
                                    // area whose values differed falls back to that area's own
                                    // SavedValue.
                                    if (string.IsNullOrWhiteSpace(newParam.Value) && p.SavedValue != null)
                                    {
                                        p.Value = p.SavedValue;
                                    }
                                    if (newParam.Selected != null)
                                    {
                                        p.Selected = newParam.Selected;
                                    }
                                    // Set writes the value onto the Revit element and reports
                                    // failure through its result.
                                    if (!p.Set(area.Element))
                                    {
                                        MessageBox.Show(string.Format(MyAppResource.parameterValueNotPossible, p.Name), MyAppResource.attention);
                                        // Returning here skips Commit and Assimilate. Disposing a
                                        // started Revit transaction and group rolls them back, so
                                        // no area keeps any write, and the window stays open
                                        // because the close message below is never sent.
                                        return;
                                    }
                                    i++;
                                }
                            }
                        }
                        ts.Commit();
                    }
                    // Notifies recipients registered under the IExternalApplication type token
                    // that this document changed, before the group is assimilated.
                    Messenger.Default.Send<Document>(Docs.Doc, typeof(Autodesk.Revit.UI.IExternalApplication));
                    group.Assimilate();
                }
            }
            catch (Exception ex)
            {
                Messenger.Default.Send<Action<Window>>(w =>
                {
                    MessageBox.Show(ex.GetBaseException().ToString() + ex.Message + ex.StackTrace);
                    w.Close();
                });
            }
            // Reached after success and after a caught exception, so in both cases the window is
            // asked to close; the early return above skips it.
            Messenger.Default.Send<Action<Window>>(w =>
            {
                w.Close();
            });
        });
        private void CheckIsApartmentNumberParameterWrong()
        {
            // Only the first area's element is checked.
            if (areas != null && areas.Count > 0)
            {
                var area = areas.FirstOrDefault();
                if (area != null)
                {
                    // Looks on the element for a shared parameter whose GUID matches
                    // ApartmentNumber.
                    var parameter = area.Element.Parameters.Cast<Autodesk.Revit.DB.Parameter>().FirstOrDefault(e =>
                    {
                        if (e.IsShared)
                        {
                            return e.GUID == ListOfParameters.Get.ApartmentNumber.Guid;
                        }
                        return false;
                    });

                    // If the element lacks it but the document still holds the shared parameter
                    // definition, the definition is deleted and bound again to the Areas category
                    // for the project type.
                    if (parameter == null)
                    {
                        var sharedParameter = BaseParamSet.GetSharedParameters(Docs.Doc).FirstOrDefault(e => e.GuidValue == ListOfParameters.Get.ApartmentNumber.Guid);
                        if (sharedParameter != null)
                        {
                            Docs.Doc.Delete(sharedParameter.Id);
                            BaseParamSet.SetOneParameterIntoProject(Docs.Doc, ListOfParameters.Get.ApartmentNumber,
                                new BuiltInCategory[] { BuiltInCategory.OST_Areas }, this.data.ProjectType);
                        }
                    }
                }
            }
        }
        private void SetCodeValue()
        {
            // Each code parameter takes the selected category's Code; with no selection the code
            // keeps its current value.
            var categoryRenewed = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryRenewed.Guid);
            if (categoryRenewed != null)
            {
                var codeRenewed = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCodeRenewed.Guid);
                if (codeRenewed != null)
                {
                    // With no category selected the code keeps the value it has.
                    codeRenewed.Value = categoryRenewed.Selected?.Code ?? codeRenewed.Value;
                }
            }

            var categoryBefore = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCategoryBefore.Guid);
            if (categoryBefore != null)
            {
                var codeBefore = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.RoomCodeBefore.Guid);
                if (codeBefore != null)
                {
                    codeBefore.Value = categoryBefore.Selected?.Code ?? codeBefore.Value;
                }
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Removes every Messenger registration of this instance, including the Parameter
            // handler from Initialize, so a closed dialog stops reacting to messages.
            Messenger.Default.Unregister(this);
        }
    }
}
