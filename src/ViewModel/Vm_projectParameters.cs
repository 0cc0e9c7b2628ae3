/*
 * A Revit settings page view model that picks a project type, a floor-plan view template, a color
 * template file and an empty-value symbol, then writes them into the document. Initialize reads
 * the document's floor-plan view templates and restores earlier choices from the stored data.
 * Setting SelectedProjectType refills Parameters from that type's parameter set and reads their
 * current values from ProjectInformation. DeleteProjectCommand does not touch the document; it
 * stores a deletion in deleteProject, which OkCommand runs first inside its transaction group.
 * OkCommand then loads parameters if needed, applies view templates to the area plans, saves the
 * data, writes the parameter values and closes the window through Messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Zenvavan.TalvaVel.Tools.Cmd;
using Zenvavan.TalvaVel.Tools.Localization;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using Zenvavan.TalvaVel.Tools.Properties;
using Zenvavan.TalvaVel.Tools.Setting.Load;
using Zenvavan.TalvaVel.Tools.Setting.Model;
using Zenvavan.Service;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Parameter = Zenvavan.TalvaVel.Tools.Model.Parameter.Parameter;
using Category = Zenvavan.TalvaVel.Tools.Model.Parameter.Category;
using ParameterSet = Zenvavan.TalvaVel.Tools.Setting.Model.ParameterSet;

namespace Zenvavan.TalvaVel.Tools.Setting.ViewModel
{
    public class Vm_projectParameters : Vm_parameters
    {
        #region Properties

        /// <summary>
        /// Starts true, but Initialize resets it from the stored template id. SetViewTemplate uses
        /// it to decide whether to store the selected template's id or -1.
        /// </summary>
        private bool isViewTemplate = true;
        public bool IsViewTemplate
        {
            get { return isViewTemplate; }
            set
            {
                Set(ref isViewTemplate, value);
            }
        }
	    
        /// <summary>
        /// Holds the floor-plan view templates sorted by name, as collected in Initialize;
        /// SelTemplate is expected to be one of these.
        /// </summary>
        private ObservableCollection<Element> templates;
        public ObservableCollection<Element> Templates
        {
            get { return templates; }
            set
            {
                Set(ref templates, value);
            }
        }

        private Element selTemplate;
        public Element SelTemplate
        {
            get { return selTemplate; }
            set
            {
                Set(ref selTemplate, value);
            }
        }
        
        /// <summary>
        /// The color template path shown to the user; after a successful command it matches
        /// ToolSettings.Default.PathColor.
        /// </summary>
        private string pathColor;
        public string PathColor
        {
            get { return pathColor; }
            set
            {
                Set(ref pathColor, value);
            }
        }
        
        private string emptySymbol;
        public string EmptySymbol
        {
            get { return emptySymbol; }
            // Writes into data before notifying when data exists, so the stored data follows the
            // field before OK is pressed; with data null only the field changes.
            set
            {
                if (data != null)
                {
                    data.EmptySymbol = value;
                }
                Set(ref emptySymbol, value);
            }
        }

        /// <summary>
        /// Scale choices are kept as strings; the first, "100", is the fallback selection.
        /// </summary>
        private ObservableCollection<string> scales = new ObservableCollection<string> { "100", "200", "250" };
        public ObservableCollection<string> Scales
        {
            get { return scales; }
            set
            {
                Set(ref scales, value);
            }
        }

        private string selScale;
        public string SelScale
        {
            // The first read with no selection caches the first scale straight into the field,
            // bypassing the setter, so ScaleValue is not updated on this path.
            get  {  return selScale ?? (selScale = Scales.FirstOrDefault());   }
            set
            {                
                // Every explicit selection is copied into ScaleValue before the selection itself
                // is stored.
                ScaleValue = value;
                Set(ref selScale, value);
            }
        }

        private string scaleValue;
        public string ScaleValue
        {
            get { return scaleValue; }
            set
            {
                Set(ref scaleValue, value);
            }
        }


        /// <summary>
        /// Docs is assigned before Init and the later steps because they read Docs and data; any
        /// exception stops the remaining steps and is shown in a message box.
        /// </summary>
        public override void Initialize(CachedDocs.Documents docs)
        {
            try
            {
                Docs = docs;
                Init();
                // Keeps only View elements that are templates of floor-plan type, so area or
                // section templates never appear in the list.
                Templates = new ObservableCollection<Element> 
                    (new FilteredElementCollector(docs.Doc)
                    .OfClass(typeof(View))
                    .Cast<View>()
                    .Where(e => e.IsTemplate && e.ViewType == ViewType.FloorPlan)
                    .OrderBy(e => e.Name));              
                // An Undefined stored type falls back to the first offered type; assigning goes
                // through the setter, which refills Parameters for that type.
                SelectedProjectType = data.ProjectType == ProjectType.Undefined ? ProjectTypes.FirstOrDefault()
                    : ProjectTypes.FirstOrDefault(e => e == data.ProjectType);  
                if (Templates != null)
                {
                    // IsViewTemplate ends true only when the stored id resolves to an element in
                    // the document and that element is one of the collected floor-plan templates;
                    // in every other case it is false and SelTemplate is left unset.
                    var templateId = new ElementId(data.TemplateIdFloorPlan);
                    Element element = null;
                    if (Docs.Doc.GetElement(templateId) != null)
                    {
                        if ((element = Templates.FirstOrDefault(e => e.Id.IntegerValue == data.TemplateIdFloorPlan)) != null)
                        {
                            IsViewTemplate = true;
                            SelTemplate = element;
                        }
                        else
                        {
                            IsViewTemplate = false;
                        }
                    }
                    else
                    {
                        IsViewTemplate = false;
                    }
                   
                }
                else
                {
                    IsViewTemplate = false;
                }

                // Three cases: an empty setting gives the default path under the user's Documents
                // folder plus ColorRvtName, without checking that the file is there; a saved path
                // to an existing file is used as is; a saved path whose file is missing leaves
                // PathColor unchanged.
                if (string.IsNullOrEmpty(ToolSettings.Default.PathColor))
                {
                    string userPath = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                    @"TalvaVel");
                    PathColor = Path.Combine(userPath, ToolSettings.Default.ColorRvtName);
                }
                else if (File.Exists(ToolSettings.Default.PathColor))
                {
                    PathColor = ToolSettings.Default.PathColor;
                }

                // A null or empty stored symbol becomes "*"; because this goes through the setter,
                // the value is also written back into data.
                EmptySymbol = string.IsNullOrEmpty(data.EmptySymbol) ? "*" : data.EmptySymbol;

            }
            catch (Exception e)
            {                
                MessageBox.Show(e.GetBaseException().ToString() + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Only these three types are offered; Undefined is never listed, so the user cannot select
        /// it.
        /// </summary>
        private IEnumerable<ProjectType> projectTypes = new List<ProjectType>()
        {
            ProjectType.National, ProjectType.TelAviv, ProjectType.Jerusalem
        };
        public IEnumerable<ProjectType> ProjectTypes
        {
            get
            {
                return projectTypes;
            }
        }

        private ProjectType? selProjectType;
        public ProjectType? SelectedProjectType
        {
            get { return selProjectType; }
            // Parameters are refilled before the new value is stored; value.Value requires a
            // non-null assignment.
            set
            {
                ChangeProjectTypeParameter(value.Value);
                Set(ref selProjectType, value);
            }
        }
        
        /// <summary>
        /// Clears and reuses the existing collection rather than replacing it, then adds the type's
        /// project set and reads each parameter's value from ProjectInformation. For Undefined or
        /// an empty set the list stays empty. Errors is reset every time.
        /// </summary>
        private void ChangeProjectTypeParameter(ProjectType value)
        {
            Parameters = Parameters ?? new ObservableCollection<Parameter>();
            if (Parameters.Count > 0)
            {
                Parameters.Clear();
            }
            if(value != ProjectType.Undefined)
            {
                var projectSet = ParameterSet.GetProjectSet(value);
                if (projectSet != null && projectSet.Count > 0)
                {
                    for (int i = 0; projectSet.Count > i; i++)
                    {
                        Parameters.Add(projectSet.ElementAt(i));
                    }

                    for (int i = 0; Parameters.Count > i; i++)
                    {
                        var p = Parameters.ElementAt(i);
                        p.Value = p.GetStringValue(Docs.Doc.ProjectInformation);
                    }
                }
            }
            Errors = new Vm_errors();
        }

        /// <summary>
        /// Parses lines of the form Name;Code. Blank lines are skipped and fields after the second
        /// are ignored. Any non-blank line without ';' shows a message and makes the whole result
        /// null. Example: " Walls ; W01 " gives Name "Walls" and Code "W01", while a lone "Walls"
        /// returns null.
        /// </summary>
        internal virtual List<Category> CheckTxtAndReturnCategories(string[] lines)
        {
            var textCategories = new List<Category>();
            foreach (var t in lines)
            {
                if (!string.IsNullOrEmpty(t?.Trim()))
                {
                    var row = t.Trim().Split(';');
                    if (row.Length > 1)
                    {
                        textCategories.Add(new Category
                        {
                            Name = row[0].Trim(),
                            Code = row[1].Trim()
                        });
                    }
                    else
                    {
                        MessageBox.Show(MyAppResource.fileTemplate, MyAppResource.attention);
                        return null;
                    }
                }
            }
            return textCategories;
        }

        /// <summary>
        /// Probes the directory by creating a file named TEMP_FILE with CreateNew, writing one byte
        /// and deleting it. A missing directory gives false, and so does a leftover TEMP_FILE,
        /// because CreateNew fails when the file already exists.
        /// </summary>
        private bool HasWritePermissionOnDir(string directory)
        {
            bool hasWritePermission = false;
            var tempFile = Path.Combine(directory, "TEMP_FILE");
            if (Directory.Exists(directory))
            {
                try
                {
                    using (FileStream fs = new FileStream(tempFile, FileMode.CreateNew, FileAccess.Write))
                    {
                        fs.WriteByte(0xff);
                    }
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                        hasWritePermission = true;
                    }
                }
                catch (Exception)
                {
                    hasWritePermission = false;
                }
            }
            return hasWritePermission;
        }

        public RelayCommand SelectCommand
        {
            get
            {
                // Each read of the property builds a new command. The chosen file is parsed and
                // rebuilt as normalized "Name;Code\n" text, which is saved to settings along with
                // the file's full path; CategoryStatus shows only the file name.
                return new RelayCommand(() =>
                {
                    try
                    {
                        var fileName = Zenvavan.Service.Util.ChooseFileDialog(".txt", "txt file |*.txt",
                            "Select file");
                        var textCategories = CheckTxtAndReturnCategories(File.ReadAllLines(fileName));
                        // A file holding only blank lines yields an empty list, and the command
                        // returns here without changing settings.
                        if (textCategories.Count() <= 0) return;
                        var text = string.Empty;
                        foreach (var t in textCategories)
                        {
                            text += t.Name + ";" + t.Code + "\n";
                        }
                        Properties.Settings.Default.Categories = text;
                        Properties.Settings.Default.CategoryStatus = fileName;
                        Properties.Settings.Default.Save();
                        CategoryStatus = new FileInfo(Properties.Settings.Default.CategoryStatus).Name;
                    }
                    catch (ArgumentException)
                    {
                        return;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.GetBaseException().ToString() + e.Message + e.StackTrace);
                    }
                });
            }
        }

        public RelayCommand DefaultCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Uses the type stored in data, not the one currently selected on the
                        // page, so an unsaved selection does not affect the default categories.
                        SetCategory(data.ProjectType);                        
                    }
                    catch (ArgumentException)
                    {
                        return;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.GetBaseException().ToString() + e.Message + e.StackTrace);
                    }
                });
            }
        }

        /// <summary>
        /// Copies the color template into a folder the user picks and points the setting at the
        /// copy, overwriting any file of the same name there. The source is the default file under
        /// Documents when no path is saved, and the saved file otherwise. The setting, and
        /// PathColor, change only when the copy exists afterwards.
        /// </summary>
        public RelayCommand SetColorCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (string.IsNullOrEmpty(ToolSettings.Default.PathColor))
                    {
                        string userPath = Path.Combine(
                                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                        @"TalvaVel"), ToolSettings.Default.ColorRvtName);

                        // The default file must exist, or nothing is copied and the user is asked
                        // to reinstall.
                        if (!File.Exists(userPath))
                        {
                            MessageBox.Show(string.Format("Template file \"{0}\" not found. You need to reinstall the program.", ToolSettings.Default.ColorRvtName),  "Attention!");
                            return;
                        }

                        var path = Zenvavan.Service.Util.ChooseFolderDialog(MyAppResource._selectFolder);
                        try
                        {
                            var paths = Path.Combine(path, ToolSettings.Default.ColorRvtName);
                            File.Copy(userPath, paths, true);                                
                            if (File.Exists(paths))
                            {
                                ToolSettings.Default.PathColor = paths;
                                ToolSettings.Default.Save();
                                PathColor = paths;
                            }
                            else
                            {
                                MessageBox.Show("Template file not saved.", "Attention!");
                            }
                        }
                        catch
                        {
                            MessageBox.Show("Template file not saved.", "Attention!");
                        }
                    }
                    else
                    {
                        string pathFile = string.Empty;
                        // If the saved file has vanished and the default exists, the saved path is
                        // dropped and the default is copied as when none was saved.
                        if (!File.Exists(ToolSettings.Default.PathColor))
                        {                            
                            string userPath = Path.Combine(
                                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                            @"TalvaVel"), ToolSettings.Default.ColorRvtName);                            

                            if (!File.Exists(userPath))
                            {
                                MessageBox.Show(string.Format("Template file \"{0}\" not found. You need to reinstall the program.", ToolSettings.Default.ColorRvtName),  "Attention!");
                                return;
                            }
                            // The cleared value is not saved here; re-executing the command
                            // through a new instance enters the first branch, whose Save persists
                            // the new path only if the copy succeeds.
                            ToolSettings.Default.PathColor = string.Empty;
                            SetColorCommand.Execute(null);
                        }
                        else
                        {
                            pathFile = ToolSettings.Default.PathColor;
                            var path = Zenvavan.Service.Util.ChooseFolderDialog(MyAppResource._selectFolder);
                            try
                            {
                                var paths = Path.Combine(path, ToolSettings.Default.ColorRvtName);
                                File.Copy(pathFile, paths, true);
                                if (File.Exists(paths))
                                {
                                    ToolSettings.Default.PathColor = paths;
                                    ToolSettings.Default.Save();
                                    PathColor = paths;
                                }
                                else
                                {
                                    MessageBox.Show("Template file not saved.", "Attention!");
                                }
                            }
                            catch
                            {
                                MessageBox.Show("Template file not saved.", "Attention!");
                            }
                        }                        
                    }
                });
            }
        }

        /// <summary>
        /// Points the setting back at the default file under Documents without copying anything; it
        /// requires that file to exist.
        /// </summary>
        public RelayCommand DefaultColorCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    string userPath = Path.Combine(
                                            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                            @"TalvaVel"), ToolSettings.Default.ColorRvtName);
                    if (!File.Exists(userPath))
                    {
                        MessageBox.Show(string.Format("Template file \"{0}\" not found. You need to reinstall the program.", ToolSettings.Default.ColorRvtName), "Attention!");
                        return;
                    }
                    try
                    {
                        ToolSettings.Default.PathColor = userPath;
                        ToolSettings.Default.Save();
                        PathColor = userPath;
                    }
                    catch
                    {
                        MessageBox.Show("Template file not saved.", "Attention!");
                    }               
                });
            }
        }

        /// <summary>
        /// Three cases: checked with a selection stores the template's integer id, unchecked stores
        /// -1, and checked with no selection leaves the stored id unchanged.
        /// </summary>
        private void SetViewTemplate()
        {
            if (IsViewTemplate && SelTemplate != null)
            {
                data.TemplateIdFloorPlan = SelTemplate.Id.IntegerValue;
            }
            else
            {
                if(!IsViewTemplate)
                    data.TemplateIdFloorPlan = -1;
            }
        }

        public RelayCommand DeleteProjectCommand
        {
            get
            {
                // After confirmation, the deletion is stored for OkCommand to run inside its
                // transaction, so cancelling the window leaves the document untouched.
                return new RelayCommand(() =>
                {
                    if (MessageBox.Show("Delete project and all project data?", 
                                "Attention!", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        deleteProject = new Action(() =>
                        {
                            // Removes the project's DataArea extensible data only when it is
                            // present.
                            if (Docs.Doc.GetData<DataArea>(DataArea.Guid) != null)
                            {
                                Docs.Doc.DeleteData(DataArea.Guid);
                            }
                            IEnumerable<ViewPlan> houses;
                            // Every area plan returned by the pool operation has its DataView data
                            // removed.
                            pool.RunOperation(new GetAreaPlans(Docs.Doc), out houses);

                            foreach (var house in houses)
                            {
                                house.DeleteData(DataView.Guid);
                            }

                            // Deletes each shared parameter whose GUID appears in any offered
                            // type's project set or area set; the sets of all three types are
                            // merged so a parameter from any type is matched.
                            foreach (var sharedParam in BaseParamSet.GetSharedParameters(Docs.Doc))
                            {
                                var areaSet = ParameterSet.GetAreaSet(ProjectType.National);
                                areaSet.AddRange(ParameterSet.GetAreaSet(ProjectType.TelAviv));
                                areaSet.AddRange(ParameterSet.GetAreaSet(ProjectType.Jerusalem));

                                var projectSet = ParameterSet.GetProjectSet(ProjectType.National);
                                projectSet.AddRange(ParameterSet.GetProjectSet(ProjectType.TelAviv));
                                projectSet.AddRange(ParameterSet.GetProjectSet(ProjectType.Jerusalem));

                                if (projectSet.FirstOrDefault(e => e.Guid == sharedParam.GuidValue) != null)
                                {
                                    Docs.Doc.Delete(sharedParam.Id);
                                }
                                else if (areaSet.FirstOrDefault(e => e.Guid == sharedParam.GuidValue) != null)
                                {
                                    Docs.Doc.Delete(sharedParam.Id);
                                }
                            }
                        });
                        // The flag makes OkCommand load the parameters again, and resetting the
                        // type refills Parameters. Values are blanked afterwards because the
                        // refill re-read them from ProjectInformation, which still holds the old
                        // values.
                        IsParamsNotExist = true;
                        SelectedProjectType = ProjectTypes.FirstOrDefault();
                        foreach (var p in Parameters)
                        {
                            p.Value = string.Empty;
                        } 
                    }
                });
            }
        }

        public override RelayCommand OkCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Exactly one character is required: null, "" and "--" are rejected, while
                        // "*" passes.
                        if((EmptySymbol != null && EmptySymbol.Length > 1) || string.IsNullOrEmpty(EmptySymbol))
                        {
                            MessageBox.Show("You must enter one character in \"Empty symbol\".", "Attention!");
                            return;
                        }

                        using (TransactionGroup tg = new TransactionGroup(Docs.Doc, MyAppResource._trLoadParameters))
                        {
                            tg.Start();

                            using (Transaction tr = new Transaction(Docs.Doc, MyAppResource._trLoadParameters))
                            {
                                tr.Start();
                                // deleteProject is a no-op unless deletion was requested; it is
                                // committed on its own before parameters are loaded.
                                deleteProject();
                                tr.Commit();

                                tr.Start();
                                // Loads the selected type's parameters into the project and stores
                                // the type in data, then commits and restarts so the following
                                // steps see the new parameters.
                                if (isParamsNotExist)
                                {
                                    BaseParamSet.SetParameterIntoProject(Docs.Doc, SelectedProjectType.Value);
                                    pool.RunOperation((op) =>
                                    {
                                        data.ProjectType = SelectedProjectType.Value;
                                    });
                                    tr.Commit();
                                    tr.Start();
                                }

                                // Updates the stored template id from the page before it is
                                // applied to the floors below and saved.
                                SetViewTemplate();

                                // Each stored id is resolved to a ViewPlan; ids that no longer
                                // resolve, or are not plans, are skipped.
                                for (int i = 0; data.UserAreaIds.Count > i; i++)
                                {
                                    var floor = Docs.Doc.GetElement(new ElementId(data.UserAreaIds[i])) as ViewPlan;
                                    if (floor != null)
                                    {
                                        SetTemplateIdsToFloor(Docs.Doc, data, floor);
                                    }
                                }

                                // Data is saved before parameter values are written, so a value
                                // failure below still reaches the return with this step
                                // uncommitted.
                                pool.RunOperation(new SetDataArea(Docs.Doc, data));
                                foreach (var p in Parameters)
                                {
                                    // The first parameter that cannot be set shows a message and
                                    // returns before Commit; the using blocks then dispose the
                                    // uncommitted transaction and the unassimilated group, which
                                    // Revit rolls back, and the window stays open.
                                    if (!p.Set(Docs.Doc.ProjectInformation))
                                    {
                                        MessageBox.Show(string.Format(MyAppResource.parameterValueNotPossible,p.Name), MyAppResource.attention);
                                        return;
                                    }
                                }

                                // Sends an action that closes the window and then announces
                                // FinishParamPage with Docs.
                                Messenger.Default.Send<Action<Window>>((w) =>
                                {
                                    w.Close();
                                    Messenger.Default.Send(Docs, UpdateType.FinishParamPage);
                                });
                                tr.Commit();
                            }
                            Messenger.Default.Send(Docs.Doc, typeof(IExternalApplication));

                            // Assimilate merges the group's transactions into one undo entry.
                            tg.Assimilate();
                        }                       
                    }
                    catch (Exception ex)
                    {
                        // On any exception the error text is shown through the window action,
                        // which then closes the window.
                        Messenger.Default.Send<Action<Window>>((w) =>
                        {
                            MessageBox.Show(ex.GetBaseException().ToString() + ex.Message + ex.StackTrace);
                            w.Close();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// A per-area-scheme template, keyed by the plan's area scheme id, takes precedence. If
        /// that mapping exists but its id does not resolve to a View, the plan is left unchanged
        /// with no fallback. Without a mapping, the single floor-plan template id is applied when
        /// it resolves to an element.
        /// </summary>
        private void SetTemplateIdsToFloor(Document doc, DataArea data, ViewPlan floor)
        {
            if (data.TemplateIdsFloorPlan != null
                    && data.TemplateIdsFloorPlan.ContainsKey(floor.AreaScheme.Id.IntegerValue))
            {
                var template = doc.GetElement(
                    new ElementId(data.TemplateIdsFloorPlan[floor.AreaScheme.Id.IntegerValue]))
                    as View;
                if (template != null)
                {
                    floor.ViewTemplateId = template.Id;
                }
            }
            else
            {
                var templateId = new ElementId(data.TemplateIdFloorPlan);
                if (doc.GetElement(templateId) != null)
                {
                    floor.ViewTemplateId = templateId;
                }
            }
        }

        public override void Cleanup()
        {
            // Removes every Messenger registration held by this instance.
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Defaults to an empty action so OkCommand can call it whether or not deletion was
        /// requested; DeleteProjectCommand replaces it.
        /// </summary>
        private Action deleteProject = () =>
        {
        };
        
        #endregion
    }
}
