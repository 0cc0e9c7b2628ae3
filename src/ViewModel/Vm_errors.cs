/*
 * Keeps a list of distinct validation messages and a flag that is true exactly when the list is
 * empty, raising change notification whenever the flag is recomputed by Validate.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenvavan.TalvaVel.Tools.Setting.ViewModel {
    public class Vm_errors : ViewModelBase { 
        internal readonly ObservableCollection<string> _validationErrors;
        public Vm_errors() {
            _validationErrors = new ObservableCollection<string>();
            IsNoErrors = true;
        }

        private bool? isnoerrors;
        public bool? IsNoErrors {
            get {
                return isnoerrors;
            }
            private set {
                base.Set(ref isnoerrors, value);
            }
        }
        /// <summary>
        /// Adds the message when isNoError is false and removes it when true, ignoring duplicates;
        /// for example, Validate("x", false) twice leaves one entry and IsNoErrors false, then
        /// Validate("x", true) empties the list and sets it true.
        /// </summary>
        public void Validate(string error, bool isNoError) {
            if (!isNoError) {
                if (!_validationErrors.Contains(error))_validationErrors.Add(error);
                IsNoErrors = _validationErrors.Count == 0;
            } else {
                if (_validationErrors.Contains(error)) _validationErrors.Remove(error);
                IsNoErrors = _validationErrors.Count == 0;
            }
        }
    }
}
