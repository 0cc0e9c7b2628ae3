/*
 * Abstract base for parameter-setting view models that holds the cached documents, the bound
 * parameter list, the category status and an error tracker, while subclasses supply Initialize and
 * OkCommand. Init runs a GetDataArea operation through the operator, stores the result in data,
 * and derives IsParamsNotExist from its project type. SetCategory writes a category resource and
 * status text into user settings, saves them, and then copies the status into the bindable
 * CategoryStatus property.
 */
using Autodesk.Revit.UI;
using Zenvavan.Operation;
using Zenvavan.TalvaVel.Tools.Cmd;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Model.Parameter;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Zenvavan.TalvaVel.Tools.Setting.ViewModel {
    public abstract class Vm_parameters : ViewModelBase {
        /// <summary>
        /// Runs model operations for Init, returning their results through out parameters.
        /// </summary>
        internal IOperator pool = new Operator();
        internal bool isParamsNotExist = true;
        /// <summary>
        /// Filled by Init; stays null until Init succeeds.
        /// </summary>
        internal DataArea data;
        public CachedDocs.Documents Docs { get; protected internal set; }

        public abstract void Initialize(CachedDocs.Documents docs);

        public abstract RelayCommand OkCommand { get; }

        private ObservableCollection<Parameter> parameters;
        public virtual ObservableCollection<Parameter> Parameters {
            get {
                return parameters;
            }
            set {
                base.Set(ref parameters, value);
            }
        }

        private string categoryStatus;
        public string CategoryStatus {
            // While the backing field is null, the getter reads the saved setting once and caches
            // it, so later settings changes appear only through the setter.
            get { return categoryStatus ?? (categoryStatus = Properties.Settings.Default.CategoryStatus); }
            set {
                base.Set(ref categoryStatus, value);
            }
        }

        /// <summary>
        /// Starts true from the field initializer, so the view treats parameters as missing until
        /// Init runs.
        /// </summary>
        public bool IsParamsNotExist { get{ return isParamsNotExist;} set {
                base.Set(ref isParamsNotExist, value);
            } }

        private Vm_errors errors;
        public Vm_errors Errors {
            // Created on first read, so the getter never returns null even after null is assigned.
            get { return errors ?? (errors = new Vm_errors()); }
            set {
                base.Set(ref errors, value);
            }
        }

        /// <summary>
        /// SharedParameters_TA selects the Jerusalem list, SharedParameters_TaTz selects the
        /// Tel-Aviv list, and every other value, NONE included, selects the national list; each
        /// branch saves the settings before updating the bound status.
        /// </summary>
        internal void SetCategory(ProjectType projectType) {
            switch (projectType) {
                case ProjectType.SharedParameters_TA:
                    Properties.Settings.Default.Categories = Setting.Properties.Resources.Categories_Jerusalem;
                    Properties.Settings.Default.CategoryStatus = "Jerusalem categories";
                    Properties.Settings.Default.Save();
                    CategoryStatus = Properties.Settings.Default.CategoryStatus;
                    break;
                case ProjectType.SharedParameters_TaTz:
                    Properties.Settings.Default.Categories = Setting.Properties.Resources.Categories_TA;
                    Properties.Settings.Default.CategoryStatus = "Tel-Aviv categories";
                    Properties.Settings.Default.Save();
                    CategoryStatus = Properties.Settings.Default.CategoryStatus;
                    break;
                default:
                    Properties.Settings.Default.Categories = Setting.Properties.Resources.Categories_National;
                    Properties.Settings.Default.CategoryStatus = "National categories";
                    Properties.Settings.Default.Save();
                    CategoryStatus = Properties.Settings.Default.CategoryStatus;
                    break;
            }
        }

        public Autodesk.Revit.DB.ViewPlan View { get; internal set; }

        internal void Init() {
            // Any failure in the operation is shown in a message box instead of being thrown,
            // which leaves IsParamsNotExist at its previous value.
            try {
                pool.RunOperation(new GetDataArea(Docs.Doc, DataArea.Guid), out data);
                // NONE means the project holds no project-data parameters. A null data area counts
                // as parameters that exist.
                if (data?.ProjectType == ProjectType.NONE) IsParamsNotExist = true;
                else IsParamsNotExist = false;
            } catch (Exception e) { MessageBox.Show(e.GetBaseException().ToString() + e.Message + e.StackTrace); }
        }
    }
}
