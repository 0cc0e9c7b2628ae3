/*
 * Lets the user edit the data parameters of one area plan view in Revit and group it with other
 * floors as a typical floor, and writes everything back when the user confirms. Initialize learns
 * the view through a messenger callback, reads its stored DataView and linked Revit values into
 * Parameters, then builds Levels from the area plans of the same scheme plus levels that have no
 * such plan. Commands keep Levels, AssignedLevels, the typical-floor list parameter and
 * data.TypicalFloors in step while the window is open, and hold renames of other plans in
 * savedPlans. OkCommand creates plans for bare levels, saves the area data, the view data and the
 * held plans, and sets each parameter on the view inside one transaction group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Zenvavan.Operation;
using Zenvavan.TalvaVel.Tools.Cmd;
using Zenvavan.TalvaVel.Tools.Localization;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.TalvaVel.Tools.Setting.Cmd;
using Zenvavan.TalvaVel.Tools.Setting.Model;
using Zenvavan.Service;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Application = Autodesk.Revit.UI.IExternalApplication;
using ViewPlan = Autodesk.Revit.DB.ViewPlan;
using Level = Zenvavan.TalvaVel.Tools.Setting.Model.Level;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;
using ParameterSet = Zenvavan.TalvaVel.Tools.Setting.Model.ParameterSet;

namespace Zenvavan.TalvaVel.Tools.Setting.ViewModel
{
    /// <summary>
    /// View model for the view-parameters window; it relies on the base class members data, pool,
    /// Docs, View and Parameters, and Initialize must run before any command because the commands
    /// read View, Levels and dataCurrentView.
    /// </summary>
    public class Vm_viewParameters : Vm_parameters
    {
        #region Fields

        /// <summary>
        /// Stored data of other area plans renamed through RenameCommand, keyed by plan id;
        /// OkCommand writes each back only if its entry is still a view plan.
        /// </summary>
        private Dictionary<ElementId, DataView> savedPlans = new Dictionary<ElementId, DataView>();
        /// <summary>
        /// Last absolute height computed in GetLinkedParameterValue; the altitude parameter gets it
        /// back when IsShowValue turns on or when the view's level sits at elevation zero.
        /// </summary>
        private string absoluteHeight = string.Empty;
        /// <summary>
        /// True when the view's stored data has no altitude value or an empty one; set in
        /// GetLinkedParameterValue, so it must be filled before CheckAbsoluteHeight reads it.
        /// </summary>
        private bool isAbsoluteHeightEmpty = true;
        /// <summary>
        /// Holds a deferred LINQ query, not a list, so each enumeration queries the document again;
        /// CreateAreaFloor therefore also sees plans created earlier in the same OK run.
        /// </summary>
        private IEnumerable<ViewPlan> allPlansThisAreaScheme = new List<ViewPlan>();

        #endregion Fields

        #region Properties
        
        /// <summary>
        /// Stored data of the current view, read once in Initialize; rename and floor-name edits
        /// change this instance in memory and OkCommand writes it back.
        /// </summary>
        private DataView dataCurrentView;
        
        /// <summary>
        /// Every candidate floor shown in the popup: area plans of this scheme that pass the
        /// typical-group filter, plus project levels without such a plan, ordered by elevation.
        /// </summary>
        private ObservableCollection<Level> levels;
        public ObservableCollection<Level> Levels
        {
            get { return levels; }
            set { Set(ref levels, value); }
        }

        /// <summary>
        /// The subset of Levels selected when the popup was last confirmed or at Initialize; the
        /// typical-floor list is built from this subset.
        /// </summary>
        private ObservableCollection<Level> alevels;
        public ObservableCollection<Level> AssignedLevels
        {
            get { return alevels; }
            set { Set(ref alevels, value); }
        }

        private bool isAllLevels;
        public bool IsAllLevels
        {
            get { return isAllLevels; }
            set { Set(ref isAllLevels, value); }
        }

        private bool isAssignLevels;
        public bool IsAssignLevels
        {
            get { return isAssignLevels; }
            set { Set(ref isAssignLevels, value); }
        }

        private bool isPopup;
        public bool IsPopup
        {
            get { return isPopup; }
            set { Set(ref isPopup, value); }
        }
        
        private bool isRename;
        public bool IsRename
        {
            get { return isRename; }
            set { Set(ref isRename, value); }
        }
        
        private bool isShow;
        public bool IsShowValue
        {
            get { return isShow; }
            // Besides storing the flag, the setter mirrors it into the altitude parameter: on it
            // restores the cached absoluteHeight, off it clears the value; it does nothing until
            // Parameters exists or if the altitude parameter is not in the set.
            set
            {
                Set(ref isShow, value);
                if (Parameters == null) return;

                var param = Parameters
                    .FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheAltitude0Level.Guid);

                if (param == null) return;
                if (value)
                {
                    param.Value = absoluteHeight;
                    return;
                }
                param.Value = string.Empty;
            }
        }

        private string textRename;
        public string TextRename
        {
            get { return textRename; }
            set { Set(ref textRename, value); }
        }

        #endregion Properties

        /// <summary>
        /// Decides whether the altitude value is shown, only for Mipui projects: shown when a
        /// stored value exists or when the view's level elevation is zero within 1e-7 feet, hidden
        /// otherwise.
        /// </summary>
        private void CheckAbsoluteHeight()
        {
            if (data.ProjectType != ProjectType.Mipui) return;

            var param = Parameters
                .FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheAltitude0Level.Guid);

            if (param == null) return;
            if (!isAbsoluteHeightEmpty || Math.Abs(View.GenLevel.Elevation) < 0.0000001)
            {
                param.IsShowValue = true;
                return;
            }

            param.IsShowValue = false;
        }

        #region Implementation of IContainLifeTime

        /// <summary>
        /// Order matters here: View must be set before the parameter values are read, the values
        /// before CheckAbsoluteHeight, and Levels before the typical-floor name handling and
        /// AssignedLevels; any exception is shown in a message box and leaves the rest unset.
        /// </summary>
        public override void Initialize(CachedDocs.Documents docs)
        {
            try
            {
                // Lets another part of the program toggle IsShowValue by sending a bool with the
                // AbsoluteHeight token; Cleanup removes this registration.
                Messenger.Default.Register<bool>(this, Parameter.TypeMessenger.AbsoluteHeight,
                    m=>IsShowValue = m);

                Docs = docs;
                Init();
                // Without the required parameters nothing below runs, so View, Parameters and
                // Levels stay unset.
                if (IsParamsNotExist) return;

                // MvvmLight delivers this callback synchronously to its recipients; a recipient
                // that invokes it with an element id sets View, which becomes null if that element
                // is not a ViewPlan.
                Messenger.Default.Send<Action<ElementId>>(id =>
                {
                    View = Docs.Doc.GetElement(id) as ViewPlan;
                });
                
                // Reads the view's stored DataView through the operation pool into
                // dataCurrentView.
                pool.RunOperation(new GetDataView(View), out dataCurrentView);
                
                var param = ParameterSet.GetViewSet(data.ProjectType);
                
                // Fills each parameter of the set for this project type from the view's matching
                // built-in parameter or from the special cases in GetLinkedParameterValue.
                foreach (var p in param)
                    GetLinkedParameterValue(p, View.get_Parameter(p.LinkedBuiltInParameter), View);

                Parameters = new ObservableCollection<Parameter>(param);
                CheckAbsoluteHeight();

                // A null result stops Initialize here, leaving Levels, AssignedLevels and Errors
                // unset.
                var levelInfo = GetDependViews();
                if (levelInfo == null) return;

                Levels = new ObservableCollection<Level>(levelInfo);

                //если в проекте находится только один первый уровень
                if (Levels.Where(e=> e.IsSelect).Count() == 1)
                {
                    // With exactly one selected entry, normally the current view itself, the floor
                    // name becomes read-only and the typical list simply equals that name.
                    var typParam = Parameters.First(e => e.Guid == ListOfParameters.Get.CacheNameFloor.Guid);
                    if (typParam != null)
                    {
                        typParam.IsReadOnly = true;
                        var typLevels = Parameters.First(e => e.Guid == ListOfParameters.Get.CacheListTypicalLevels.Guid);
                        if (typLevels != null) typLevels.Value = typParam.Value;
                    }
                }
                else  //если в проекте выбраны два и более уровня
                {
                    // With two or more selected entries the floor name is again read-only; when it
                    // equals the whole list, the names of the grouped floors are removed from the
                    // split list and the first remaining one becomes the floor name, so both "1,2"
                    // with a grouped floor named "2" leave "1".
                    IsAssignLevels = true;
                    var typParam = Parameters.First(e => e.Guid == ListOfParameters.Get.CacheNameFloor.Guid);
                    if (typParam != null)
                    {
                        typParam.IsReadOnly = true;
                        var typLevels = Parameters.First(e => e.Guid == ListOfParameters.Get.CacheListTypicalLevels.Guid);
                        if (typParam.Value == typLevels.Value) //если это перевход на первый уровень
                        {
                            var editedLevels = Levels.Where(e => e.IsSelect);
                            var names = typLevels.Value.Split(',').ToList();
                            foreach (var l in editedLevels)
                            {
                                if (l.IsEdited)
                                {
                                    for (int i = 0; names.Count > i; i++)
                                    {
                                        if (names[i] == l.NameAreaPlan)
                                            names.Remove(names[i]);
                                    }
                                }
                            }
                            typParam.Value = names.First();
                            var editedTarget = Levels.FirstOrDefault(e => !e.IsEdited);
                            // The first entry with IsEdited false, which GetDependViews gives to
                            // the current view, takes the recovered name.
                            editedTarget.NameAreaPlan = names.First();
                        }
                    }
                }
                
                // A new collection holding the selected entries of Levels, in the elevation order
                // of Levels.
                AssignedLevels = new ObservableCollection<Level>();
                foreach (var item in Levels)
                {
                    if (item.IsSelect) AssignedLevels.Add(item);
                }
                Errors = new Vm_errors();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.GetBaseException().ToString() + e.Message + e.StackTrace);
            }
        }

        #region Commands

        /// <summary>
        /// Handles an edit of the floor-name field only; other parameter guids are ignored, as is
        /// an empty value.
        /// </summary>
        public RelayCommand<Guid> ManualFloorNameCommand
        {
            get
            {
                return new RelayCommand<Guid>(g =>
                {
                    try
                    {
                        if (g == ListOfParameters.Get.CacheNameFloor.Guid)
                        {
                            var param = Parameters.FirstOrDefault(e => e.Guid == g);
                            if (param != null)
                            {
                                if (!string.IsNullOrEmpty(param.Value))
                                {

                                    // The current view's entry in Levels and its stored data both
                                    // take the new name, so the list and the data written on OK
                                    // agree.
                                    var editedLevel = Levels.FirstOrDefault(e => View.Id == e.Element.Id);
                                    editedLevel.NameAreaPlan = param.Value;

                                    if (dataCurrentView.Parameters.ContainsKey(ListOfParameters.Get.CacheNameFloor.Guid))
                                    {
                                        dataCurrentView.Parameters[ListOfParameters.Get.CacheNameFloor.Guid] = param.Value;
                                    }
                                    else
                                    {
                                        dataCurrentView.Parameters.Add(ListOfParameters.Get.CacheNameFloor.Guid, param.Value);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.GetBaseException().ToString() + e.Message + e.StackTrace);
                    }
                });
            }
        }
        /// <summary>
        /// Выбор этажей для типового
        /// </summary>
        public RelayCommand SelectTypicalFloorCommand
        {
            // Rebuilds the typical group of the current view from AssignedLevels: the list
            // parameter gets the comma-joined names, data.TypicalFloors gets one entry whose
            // ParentId is this view, and the floor elevation parameter is refreshed.
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var param = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheFloorElevation.Guid);
                        var newTyp = new List<Level>();

                        var assignedLevels = AssignedLevels.Where(e => e.IsSelect);
                        // More than one selected entry means a real typical group; one or none
                        // clears the group.
                        if (assignedLevels.Count() > 1)
                        {
                            var typParam = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheListTypicalLevels.Guid);
                            var nameParam = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheNameFloor.Guid);
                            nameParam.IsReadOnly = true;
                            var numbers = string.Empty;
                            
                            //собираем номера вью планов и добавляем их в список типичных
                            var count = assignedLevels.Count();
                            // The current view contributes the floor-name value, grouped floors
                            // their own names; e.g. current named "1" with grouped "2" and "3"
                            // gives "1,2,3", and the grouped plans' ids go into newTyp.
                            for (int i = 0; i < count; i++)
                            {
                                var lev = assignedLevels.ElementAt(i);
                                if (!lev.IsEdited)
                                    numbers += nameParam.Value;
                                else
                                    numbers += lev.NameAreaPlan;
                                if (i + 1 < count) numbers += ",";
                                if (lev.Element.Id.IntegerValue != View.Id.IntegerValue) newTyp.Add(lev);
                            }

                            // At most one TypicalFloor per parent: an existing entry for this view
                            // is removed before the new one is added.
                            var newTypicalFloor = 
                                new TypicalFloor {ParentId = View.Id.IntegerValue, TypicalIds = newTyp.Select(e=> e.Element.Id.IntegerValue).ToList()};
                            var found = data.TypicalFloors.FirstOrDefault(e => e.ParentId == View.Id.IntegerValue);
                            if (found != null) data.TypicalFloors.Remove(found);
                            data.TypicalFloors.Add(newTypicalFloor);
                            
                            //заполняем параметры списком номеров вью планов
                            if (!string.IsNullOrEmpty(numbers))
                            {
                                // Commas are only added between names, so this strips a trailing
                                // comma that comes from a last name ending in one.
                                if (numbers.Count() > 1 && numbers.Last() == ',')
                                    numbers = numbers.Substring(0, numbers.Length-1);
                                typParam.Value = numbers;
                                SetTypicalElevation(param);
                            }

                        }
                        else
                        {
                            // Without a group, the view's TypicalFloor entry is dropped and the
                            // typical list falls back to the floor name alone.
                            var typParam = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheListTypicalLevels.Guid);
                            var nameParam = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheNameFloor.Guid);
                            var typFoundInData = data.TypicalFloors.FirstOrDefault(e => e.ParentId == View.Id.IntegerValue);
                            if (typFoundInData != null)
                                data.TypicalFloors.Remove(typFoundInData);
                            typParam.Value = nameParam.Value;

                            var editedLevel = levels.FirstOrDefault(e => !e.IsEdited);
                            editedLevel.NameAreaPlan = nameParam.Value;

                            SetTypicalElevation(param);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.GetBaseException().ToString() + e.Message + e.StackTrace);
                    }

                });
            }
        }
        
        /// <summary>
        /// Both OK and Cancel of the rename box only hide it; the rename itself happens in
        /// RenameCommand.
        /// </summary>
        public RelayCommand OkRenameCommand
        {
            get { return new RelayCommand(() =>
            {
                IsRename = false;
            }); }
        }
        
        public RelayCommand CancelRenameCommand
        {
            get { return new RelayCommand(() =>
            {
                IsRename = false;
            }); }
        }

        public RelayCommand<int> RenameCommand                             
        {
            get
            {
                // Takes an element id as an integer and looks it up in AssignedLevels only; an id
                // of an unassigned floor yields no entry.
                return new RelayCommand<int>(id =>
                {
                    var edited = AssignedLevels.FirstOrDefault(e => e.Element.Id.IntegerValue == id);
                    if (edited.IsViewPlan)
                    {
                        var saveName = edited.NameAreaPlan; 

                        // MvvmLight Send runs the ChangeFloor recipient before returning, so any
                        // name change it makes to the entry is visible right after; the saved name
                        // detects whether one happened.
                        Messenger.Default.Send(edited, WindowType.ChangeFloor);
                        
                        if (saveName != edited.NameAreaPlan)
                        {
                            using (Transaction t = new Transaction(Docs.Doc, "RenameFloor"))
                            {
                                t.Start();
                                var selectedLevels = Levels.Where(e => e.IsSelect);
                                DataView currentData = null;
                                // For another plan its stored data is read fresh; for the current
                                // view the in-memory dataCurrentView is used so earlier edits are
                                // not lost.
                                if (View.Id != edited.Element.Id)
                                {
                                    pool.RunOperation(new GetDataView(edited.Element as ViewPlan), out currentData);
                                }
                                else
                                {
                                    currentData = dataCurrentView;
                                }

                                if (currentData.Parameters != null)
                                {
                                    // The stored name is replaced; a plan without one gets it added.
                                    SetParam(currentData, ListOfParameters.Get.CacheNameFloor, edited.NameAreaPlan);
                                }

                                // Other plans' data is only held in savedPlans; nothing is written
                                // to them until OkCommand.
                                if (View.Id != edited.Element.Id)
                                {
                                    if (savedPlans.ContainsKey(edited.Element.Id))
                                    {
                                        savedPlans[edited.Element.Id] = currentData;
                                    }
                                    else
                                    {
                                        savedPlans.Add(edited.Element.Id, currentData);
                                    }
                                }

                                // The entry with IsEdited false is the current view, so its new
                                // name also becomes the floor-name parameter and the typical list
                                // is rebuilt the same way as in SelectTypicalFloorCommand.
                                if (!edited.IsEdited)
                                {
                                    var typical = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheListTypicalLevels.Guid);
                                    var name = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheNameFloor.Guid);
                                    name.Value = edited.NameAreaPlan;

                                    if (selectedLevels.Count() > 1)
                                    {
                                        var handled = string.Empty;
                                        var count = selectedLevels.Count();
                                        for (int i = 0; i < count; i++)
                                        {
                                            var lev = selectedLevels.ElementAt(i);
                                            if (!lev.IsEdited)
                                                handled += name.Value;
                                            else
                                                handled += lev.NameAreaPlan;
                                            if (i + 1 < count) handled += ",";
                                        }
                                        if (!string.IsNullOrEmpty(handled))
                                        {
                                            if (handled.Count() > 1 && handled.Last() == ',')
                                                handled = handled.Substring(0, handled.Length - 1);
                                            typical.Value = handled;
                                        }
                                    }
                                    else
                                    {
                                        typical.Value = edited.NameAreaPlan;
                                    }
                                }
                                t.Commit();
                            }
                        }
                        
                    }
                    else if (edited.IsLevel)
                    {
                        // An entry that is only a level has no plan or stored data yet, so just
                        // its name inside the typical list is swapped.
                        var saveName = edited.NameAreaPlan;
                        Messenger.Default.Send(edited, WindowType.ChangeFloor);

                        if (saveName != edited.NameAreaPlan)
                        {
                            var result = Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheListTypicalLevels.Guid);
                            if (result != null)
                            {
                                var newTypical = string.Empty;
                                // Every exact match of the old name is replaced; e.g. "1,2,3" with
                                // "2" renamed to "2A" becomes "1,2A,3".
                                var values = result.Value.Split(',');
                                for (int j = 0; values.Length > j; j++)
                                {
                                    if (values[j] == saveName)
                                        newTypical += edited.NameAreaPlan;
                                    else
                                        newTypical += values[j];
                                    if (j != values.Length - 1) newTypical += ",";
                                }
                                if (!string.IsNullOrEmpty(newTypical)) result.Value = newTypical;
                            }
                        }
                    }
                });
            }
        }

        public RelayCommand RenameCurrentCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Runs RenameCommand for the current view, whose entry must be in
                    // AssignedLevels.
                    RenameCommand.Execute(View.Id.IntegerValue);
                });
            }
        }

        /// <summary>
        /// Button Ok in vm window (MainGrid)
        /// </summary>
        public override RelayCommand OkCommand
        {
            // All document changes run in one transaction group, so the whole save appears as one
            // undo step after Assimilate.
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        using (TransactionGroup tg = new TransactionGroup(Docs.Doc, MyAppResource._trLoadParameters))
                        {
                            tg.Start();
                            using (Transaction t = new Transaction(Docs.Doc, MyAppResource._trLoadParameters))
                            {
                                t.Start();

                                // With no parameters the transaction is committed empty and the
                                // document message and window close still follow.
                                if (!isParamsNotExist)
                                {
                                    if (Parameters?.Count() > 0)
                                    {
                                        // Loads shared parameters for the project type into the
                                        // project when any is missing, before plans are created or
                                        // values set.
                                        IsAddMissingParameters();
                                        // Each assigned entry that is still a bare level gets an
                                        // area plan, and the entry is switched to a view plan
                                        // pointing at it so later steps treat it as a plan.
                                        foreach (var item in AssignedLevels)
                                        {
                                            if (item.IsLevel)
                                            {
                                                var newView = CreateAreaFloor(item);
                                                item.IsViewPlan = true;
                                                item.IsLevel = false;
                                                item.Element = newView;
                                            }
                                        }
                                        // The first commit makes the new plans real elements
                                        // before the typical group, which stores their ids, is
                                        // rebuilt.
                                        t.Commit();

                                        // The restarted transaction runs with a FailureHandler
                                        // preprocessor and clears failures after a rollback.
                                        var failureHandlingOptions = t.GetFailureHandlingOptions();
                                        var failureHandler = new FailureHandler();
                                        failureHandlingOptions.SetFailuresPreprocessor(failureHandler);
                                        failureHandlingOptions.SetClearAfterRollback(true);
                                        t.SetFailureHandlingOptions(failureHandlingOptions);
                                        t.Start();

                                        // Rebuilds the typical group so it holds the ids of plans
                                        // created above.
                                        SelectTypicalFloorCommand.Execute(this);

                                        // Writes the area data with the updated TypicalFloors and
                                        // UserAreaIds, then the current view's data.
                                        pool.RunOperation(new SetDataArea(Docs.Doc, data));
                                        pool.RunOperation(new SetDataView(View, dataCurrentView));
                                        //вью планы, которые не доступны для редактирования перезаписиваем
                                        if (savedPlans.Count > 0)
                                        {
                                            // Held data of plans renamed in this session is
                                            // written only to entries still found in Levels as
                                            // view plans.
                                            foreach (var item in savedPlans)
                                            {
                                                var edited = Levels.FirstOrDefault(e => e.Element.Id == item.Key);
                                                if (edited != null)
                                                    if (edited.IsViewPlan)
                                                    {
                                                        pool.RunOperation(new SetDataView(edited.Element as ViewPlan, item.Value));
                                                    }
                                            }
                                        }

                                        foreach (var p in Parameters)
                                        {
                                            if (p.Guid == ListOfParameters.Get.CacheAltitude0Level.Guid)
                                            {
                                                // At level elevation zero the altitude is forced
                                                // visible and takes the cached height; elsewhere a
                                                // hidden altitude is cleared before being set.
                                                if (Math.Abs(View.GenLevel.Elevation) < 0.0000001)
                                                {
                                                    p.IsShowValue = true;
                                                    p.Value = absoluteHeight;
                                                }
                                                else if (!p.IsShowValue)
                                                {
                                                    p.Value = string.Empty;
                                                }
                                            }

                                            // Returning here leaves the using blocks without
                                            // Commit or Assimilate, so Revit rolls back the
                                            // transaction and the group, and the window-close
                                            // message below is not sent.
                                            if (!p.Set(View))
                                            {
                                                MessageBox.Show(string.Format(MyAppResource.parameterValueNotPossible, p.Name), MyAppResource.attention);
                                                return;
                                            }
                                        }
                                    }
                                }
                                t.Commit();
                            }
                            // Announces the changed document to recipients registered with the
                            // application type as token.
                            Messenger.Default.Send<Document>(Docs.Doc, typeof(Application));
                            tg.Assimilate();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is shown by the window recipient, which then closes its
                        // window.
                        Messenger.Default.Send<Action<Window>>(w =>
                        {
                            MessageBox.Show(ex.GetBaseException().ToString() + ex.Message + ex.StackTrace);
                            w.Close();
                        });
                    }
                    // Sent after both a finished save and a caught exception.
                    Messenger.Default.Send<Action<Window>>(w =>
                    {
                        w.Close();
                    });
                });
            }
        }

        /// <summary>
        /// Click Button "Add" in MainGrid (add depend floors)
        /// </summary>
        public RelayCommand AddDependedFloors
        {
            // Opens the popup and copies the IsSelect state of grouped entries in AssignedLevels
            // to the matching Levels entries by element id.
            get { return new RelayCommand(() =>
            {
                IsPopup = true;
                for (int i = 0; Levels.Count > i; i++)
                {
                    var edited = AssignedLevels.FirstOrDefault(e => e.IsEdited && e.Element.Id == Levels[i].Element.Id);
                    if (edited != null)
                        Levels[i].IsSelect = edited.IsSelect;
                }
                    
            }); }
        }

        /// <summary>
        /// Click Button Ok in Popup
        /// </summary>
        public RelayCommand OkPopupCommand
        {
            get { return new RelayCommand(() =>
            {
                IsPopup = false;
                IsAssignLevels = true;

                // The existing collection is cleared and refilled rather than replaced, and is
                // created only if it is null.
                AssignedLevels = AssignedLevels ?? new ObservableCollection<Level>();
                AssignedLevels.Clear();
                foreach (var item in Levels)
                {
                    if (item.IsSelect) AssignedLevels.Add(item);
                }
                // Recomputes the typical group from the newly assigned entries.
                SelectTypicalFloorCommand.Execute(this);
            }); }
        }
        
        /// <summary>
        /// Click Button Cancel in Popup
        /// </summary>
        public RelayCommand CancelPopupCommand
        {
            // Only hides the popup; IsSelect flags changed in it stay as they are.
            get { return new RelayCommand(() =>
            {
                IsPopup = false;
            }); }
        }

        public RelayCommand<bool> UncheckIsAllLevelsCommand
        {
            get
            {
                return new RelayCommand<bool>(b =>
                {
                    // IsAllLevels is on exactly when no grouped entry in Levels is unselected; the
                    // current view's entry is not counted.
                    var notChecked = Levels.FirstOrDefault(e => e.IsEdited && !e.IsSelect);
                    if (notChecked == null)
                    {
                        IsAllLevels = true;
                    }
                    else
                    {
                        IsAllLevels = false;
                    }
                });
            }
        }

        public RelayCommand<bool> UncheckIsAssignLevelsCommand
        {
            get
            {
                return new RelayCommand<bool>(b =>
                {
                    // Same check over AssignedLevels, followed by a rebuild of the typical group
                    // from the new selection.
                    var notChecked = AssignedLevels.FirstOrDefault(e => e.IsEdited && !e.IsSelect);
                    if (notChecked == null)
                    {
                        IsAssignLevels = true;
                    }
                    else
                    {
                        IsAssignLevels = false;
                    }

                    SelectTypicalFloorCommand.Execute(this);
                });
            }
        }

        public RelayCommand<bool> IsAllLevelsCommand
        {
            get { return new RelayCommand<bool>(b=>
            {
                // Only grouped entries follow the checkbox; the current view's entry keeps its
                // selection.
                foreach (var item in Levels)
                {
                    if(item.IsEdited)item.IsSelect = b;
                }
            }); }
        }

        public RelayCommand<bool> IsAssignLevelsCommand
        {
            get
            {
                return new RelayCommand<bool>(b =>
                {
                   foreach (var item in AssignedLevels)
                   {
                       if(item.IsEdited)item.IsSelect = b;
                   }                   
                });
            }
        }

        #endregion Commands
        #region Methods privat

        /// <summary>
        /// Returns an area plan for a level, reusing one of this scheme already on that level or
        /// creating one in the current view's area scheme, and renames it to the level name.
        /// </summary>
        private ViewPlan CreateAreaFloor(Level level)
        {
            var areaPlan = allPlansThisAreaScheme.FirstOrDefault(e => e.GenLevel.Id == level.Element.Id);
            if (areaPlan == null)
            {
                areaPlan = ViewPlan.CreateAreaPlan(Docs.Doc, View.AreaScheme.Id, level.Element.Id);
            }
            areaPlan.Name = level.Element.Name;

            // The first pooled operation copies X and Y into the new plan's data for Mipui
            // projects and sets its floor name; the chained second one registers the plan in
            // UserAreaIds and applies the stored template.
            pool.RunOperation(setVData =>
            {
                setVData.RunOperation(new GetDataView(areaPlan), out DataView vdata);

                if (data.ProjectType == ProjectType.Mipui)
                {
                    var arrayXY = GetCoordinatesXY();
                    if (arrayXY != null && vdata.Parameters != null)
                    {
                        // X goes into both the group X and X slots and Y into both Y slots, read
                        // from the current parameters by GetCoordinatesXY.
                        SetParam(vdata, ListOfParameters.Get.CacheGroupX, arrayXY.ElementAt(0));
                        SetParam(vdata, ListOfParameters.Get.CacheGroupY, arrayXY.ElementAt(1));
                        SetParam(vdata, ListOfParameters.Get.CacheX, arrayXY.ElementAt(0));
                        SetParam(vdata, ListOfParameters.Get.CacheY, arrayXY.ElementAt(1));
                    }
                }
                SetParam(vdata, ListOfParameters.Get.CacheNameFloor, level.NameAreaPlan);

                setVData.RunOperation(new SetDataView(areaPlan, vdata));
            }).RunOperation(op =>
            {
                // A plan already registered keeps its template; only new registrations get the
                // template from data.
                if (data.UserAreaIds.Contains(areaPlan.Id.IntegerValue)) return;

                data.UserAreaIds.Add(areaPlan.Id.IntegerValue);
                // The template is applied only if an element with the stored id exists in the
                // document.
                var templateIdFromData = new ElementId(data.TemplateIdFloorPlan);
                if (Docs.Doc.GetElement(templateIdFromData) != null)
                {
                    areaPlan.ViewTemplateId = templateIdFromData;
                }
            });
            return areaPlan;
        }

        private void SetParam(DataView vdata, ParameterCached par, string value)
        {
            // The cast to a nullable pair lets FirstOrDefault return null when the guid is absent
            // instead of a default pair, so the add branch can be told apart.
            var currentParam = vdata.Parameters
                .Where(e => e.Key == par.Guid)
                .Select(e => (KeyValuePair<Guid, string>?)e)
                .FirstOrDefault();

            if (currentParam.HasValue)
            {
                vdata.Parameters[currentParam.Value.Key] = value;
            }
            else
            {
                vdata.Parameters.Add(par.Guid, value);
            }
        }
        
        /// <summary>
        /// Returns X then Y from the current parameters; an entry is null when its parameter is
        /// missing from the set.
        /// </summary>
        private string[] GetCoordinatesXY()
        {
            return new string[2] { Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheX.Guid)?.Value,
                Parameters.FirstOrDefault(e => e.Guid == ListOfParameters.Get.CacheY.Guid)?.Value
            };
        }

        /// <summary>
        /// Fills p.Value from Revit, with floor elevation and altitude computed specially;
        /// parameters without a linked built-in take their value from the view's detail-level
        /// parameter and then run UpdateFloorsTelAvivParameters.
        /// </summary>
        private void GetLinkedParameterValue(Parameter p, Autodesk.Revit.DB.Parameter par, View view)
        {
            var parType = p.ParameterType;
            if (p.LinkedBuiltInParameter != BuiltInParameter.INVALID)
            {
                // Floor elevation reads the view's level elevation; the number is formatted only
                // when the view is not the parent of a typical group.
                if (p.Guid == ListOfParameters.Get.CacheFloorElevation.Guid)
                {
                    par = view.GenLevel.get_Parameter(BuiltInParameter.LEVEL_ELEV);
                    var typical = data.TypicalFloors?.FirstOrDefault(e => e.ParentId == view.Id.IntegerValue);
                    if (typical == null)
                    {
                        parType = ParameterType.Number;
                        // Feet are converted to millimetres and then to metres; the invariant "N2"
                        // text has a dot as the decimal mark and its group separators are dropped,
                        // so 12.345 m becomes "12.35", and 1234.5 m becomes "1234.50".
                        var mm = Util.FootToMm(par.AsDouble()) * 0.001;
                        var str = mm.ToString("N2", CultureInfo.InvariantCulture);
                        p.Value = str.Replace(",", string.Empty);
                    }
                    else p.GetStringValue(view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL));
                }
                else if (p.Guid == ListOfParameters.Get.CacheAltitude0Level.Guid)
                {
                    par = view.GenLevel.get_Parameter(BuiltInParameter.LEVEL_ELEV);

                    // The altitude reads stored data of View, the current view, regardless of the
                    // view argument, and records whether a stored value exists.
                    pool.RunOperation(new GetDataView(View), out DataView vData);
                    var vDataValue = string.Empty;
                    if (vData.Parameters.ContainsKey(ListOfParameters.Get.CacheAltitude0Level.Guid))
                    {
                        vDataValue = vData.Parameters[ListOfParameters.Get.CacheAltitude0Level.Guid];
                        isAbsoluteHeightEmpty = string.IsNullOrEmpty(vDataValue);
                    }
                    else isAbsoluteHeightEmpty = true;

                    pool.RunOperation(new GetCoordinatesXY(Docs.Doc), out double[] res);
                    // A height is computed only when the coordinates operation returns more than
                    // two values, using the third; otherwise p.Value and absoluteHeight keep what
                    // they had.
                    if (res != null && res.Length > 2)
                    {
                        pool.RunOperation(new GetAbsoluteHeight(Docs.Doc, View, res.ElementAt(2)), out string value);
                        p.Value = value;
                        absoluteHeight = value;
                    }
                }
                else if (parType == ParameterType.Integer || parType == ParameterType.Number || parType == ParameterType.Length)
                {
                    // Only the first space-separated token of the formatted value is kept,
                    // dropping a unit suffix; e.g. "3000 mm" becomes "3000".
                    var value = par.AsValueString();
                    var split = value.Split(' ');
                    if (split != null && split.Length > 1)
                    {
                        p.Value = split.First();
                    }
                    else
                    {
                        p.Value = value;
                    }
                }
                else if (parType == ParameterType.YesNo)
                {
                    // A yes/no value is stored as its integer text.
                    p.Value = par.AsInteger().ToString();
                }
                else
                {
                    p.Value = par.AsString();
                }
            }
            else
            {
                p.Value = p.GetStringValue(view.get_Parameter(BuiltInParameter.VIEW_DETAIL_LEVEL));
                pool.RunOperation(new UpdateFloorsTelAvivParameters(Docs.Doc, data, p, view));
            }
        }

        /// <summary>
        /// Reduces a comma list to one name: names of grouped entries in Levels are removed and the
        /// first non-empty remaining one is returned; "1,2,3" with grouped "2" and "3" gives "1".
        /// If every name is removed, the input comes back unchanged.
        /// </summary>
        private string IfNameWithComma(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            if (name.Contains(','))
            {
                var names = name.Split(',')?.ToList();
                if (names != null && names.Count > 0)
                {
                    foreach (var item in Levels)
                    {
                        if (item.IsEdited && names.Contains(item.NameAreaPlan))
                        {
                            names.Remove(item.NameAreaPlan);
                        }
                    }
                }
                if (names.Count > 0) name = names.FirstOrDefault(e=> e != string.Empty);
            }
            return name;
        }

        private void SetTypicalElevation(Parameter pFloorElev)
        {
            // Only RVM and Arad projects store an elevation list; other project types leave the
            // parameter alone.
            if (data.ProjectType == ProjectType.RVM || data.ProjectType == ProjectType.Arad)
            {
                var elevation = String.Empty;
                
                foreach (var item in Levels)
                {
                    if (!item.IsSelect) continue;

                    // Uses every selected entry of Levels, not just AssignedLevels; selected
                    // elevations "0.00" and "3.20" give "0.00,3.20".
                    elevation = elevation + item.Elevation + ",";
                }
                // Drops the final comma, so at least one selected entry is needed; with none the
                // length is -1 and Substring throws.
                elevation = elevation.Substring(0, elevation.Length - 1);
                pFloorElev.Value = elevation;
            }
        }

        /// <summary>
        /// Returns the floor name stored in the plan's data, falling back to the plan's own name
        /// when it is missing or empty; the current view uses the in-memory data.
        /// </summary>
        private string GetViewPlanName(ViewPlan plan)
        {
            DataView currentData = null;
            if (View.Id != plan.Id)
            {
                pool.RunOperation(new GetDataView(plan), out currentData);
            }
            else
            {
                currentData = dataCurrentView;
            }

            if (currentData.Parameters != null && currentData.Parameters.Count > 0)
            {
                if (currentData.Parameters.ContainsKey(ListOfParameters.Get.CacheNameFloor.Guid))
                {
                    var name = currentData.Parameters[ListOfParameters.Get.CacheNameFloor.Guid];
                    if (!string.IsNullOrEmpty(name)) return name;
                    else return plan.Name;
                }
                else return plan.Name;
            }
            return plan.Name;
        }

        /// <summary>
        /// Compares the shared parameters in the document with the full set for the project type
        /// and loads the set when at least one guid is missing; a document with no shared
        /// parameters returns false without loading.
        /// </summary>
        private bool IsAddMissingParameters()
        {
            var parameters = BaseParamSet.GetSharedParameters(Docs.Doc);
            if (parameters != null && parameters.Count() > 0)
            {
                var paramGuids = parameters.Select(e => e.GuidValue);
                var missingParam = false;
                var paraSets = ParameterSet.AllParametersSet(data.ProjectType);
                foreach (var item in paraSets)
                {
                    if (missingParam) break;
                    if (!paramGuids.Contains(item.Guid))
                        missingParam = true;
                }
                if (missingParam) BaseParamSet.SetParameterIntoProject(Docs.Doc, data.ProjectType);
                return missingParam;
            }
            return false;
        }

        /// <summary>
        /// Получает этажи, сгруппированные по типовым и сроит в отдельный список
        /// </summary>
        private IEnumerable<Level> GetDependViews()
        {
            var result = new List<Level>();

            // Area plans whose view type name equals the current view's area scheme name count as
            // plans of this scheme.
            allPlansThisAreaScheme = new FilteredElementCollector(Docs.Doc).OfClass(typeof(ViewPlan))
                .ToElements()?.Where(e =>
                    {
                        if (Docs.Doc.GetElement(e.GetTypeId()) is ViewFamilyType view)
                        {
                            return view.ViewFamily == ViewFamily.AreaPlan
                                   && view.Name == this.View.AreaScheme.Name;
                        }
                        return false;
                    })
                .Cast<ViewPlan>();
            if (allPlansThisAreaScheme != null)
            {
                // Only plans registered in UserAreaIds are listed; levels hosting any of them are
                // left out of the bare-level list.
                var planAtThisAreaScheme = allPlansThisAreaScheme.Where(e => data.UserAreaIds.Contains(e.Id.IntegerValue));

                var usedLevelIds = planAtThisAreaScheme.Select(e => e.GenLevel.Id);
                var dependLevels = new FilteredElementCollector(Docs.Doc).OfClass(typeof(Autodesk.Revit.DB.Level)).Where(l => !usedLevelIds.Contains(l.Id))
                    .Cast<Autodesk.Revit.DB.Level>().OrderBy(e => e.ProjectElevation);

                var parents = data.TypicalFloors.Select(e => e.ParentId);
                var parent = data.TypicalFloors.FirstOrDefault(e => e.ParentId == View.Id.IntegerValue);
                var allTyps = data.TypicalFloors.SelectMany(e => e.TypicalIds);
                // Typical-group filter: with no groups every plan stays; a plan in no group stays
                // unless it is the parent of another group; a grouped plan stays only if it
                // belongs to this view's group. E.g. with groups 10:[11,12] and 20:[21], view 10
                // keeps 10, 11, 12 and ungrouped plans but drops 20 and 21.
                planAtThisAreaScheme = planAtThisAreaScheme.Where(v => {
                    if (data.TypicalFloors.Count() == 0) return true;
                    else if (!allTyps.Contains(v.Id.IntegerValue))
                    {
                        if (parents.Contains(v.Id.IntegerValue) && v.Id != View.Id)
                        {
                            return false;
                        }
                        else return true;
                    }
                    else if (parent != null && parent.TypicalIds.Contains(v.Id.IntegerValue)) return true;
                    return false;
                })
                    .OrderBy(e=> e.Origin.Z)
                    .ThenBy(e=> e.Name);

                // Levels of the whole project are passed to each Level entry only for Mipui; for
                // other types null is passed.
                var projectLevels = default(IEnumerable<Autodesk.Revit.DB.Level>);
                if (data.ProjectType == ProjectType.Mipui)
                {
                    projectLevels = new FilteredElementCollector(Docs.Doc).OfClass(typeof(Autodesk.Revit.DB.Level)).Cast<Autodesk.Revit.DB.Level>();
                }

                if (planAtThisAreaScheme != null && planAtThisAreaScheme.Count() > 0)
                {
                    foreach (var p in planAtThisAreaScheme)
                    {
                        var l = new Level(p, projectLevels)
                        {
                            NameAreaPlan = GetViewPlanName(p)
                        };
                        // The current view is marked selected and not grouped; members of its
                        // group are marked selected and grouped, and other entries keep the Level
                        // defaults.
                        if (p.Id == View.Id)
                        {
                            l.IsEdited = false;
                            l.IsSelect = true;
                        }
                        if (parent != null && parent.TypicalIds.Contains(p.Id.IntegerValue))
                        {
                            l.IsEdited = true;
                            l.IsSelect = true;
                        }
                        result.Add(l);
                    }
                }
                // Bare levels are added with their level name and are selected only when their id
                // is already in this view's group.
                foreach (var level in dependLevels)
                {
                    var l = new Level(level, projectLevels)
                    {
                        NameAreaPlan = level.Name
                    };
                    if (parent != null && parent.TypicalIds.Contains(level.Id.IntegerValue))
                    {
                        l.IsEdited = true;
                        l.IsSelect = true;
                    }
                    result.Add(l);
                }
                // Elevation text is read with a comma turned into a dot; text that does not parse
                // sorts as 0.
                result = result.OrderBy(e => {
                            double.TryParse(e.Elevation.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double res);
                            return res;
                    }).ToList();
            }
            return result;
        }

        /// <summary>
        /// Reads the DataView stored under DataView.Guid on the plan, or a new empty DataView when
        /// none is stored.
        /// </summary>
        DataView GetDataView(ViewPlan v) => v.GetData<DataView>(DataView.Guid) ?? new DataView();

        #endregion Methods privat

        /// <summary>
        /// Removes every messenger registration of this instance, including the AbsoluteHeight
        /// handler added in Initialize.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister(this);
        }

        #endregion Implementation of IContainLifeTime
    }
}
