using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Zenvavan.Service;

namespace Zenvavan.TalvaVel.Tools.Model.Parameter
{
    /// <summary>
    /// A shared parameter as the dialogs show it: its definition, the categories it is bound to,
    /// and the value read from or written to an element.
    /// </summary>
    public class Parameter : ViewModelBase
    {
        /// <summary>
        /// Tokens of the messages that a parameter sends.
        /// </summary>
        public enum TypeMessenger
        {
            AbsoluteHeight
        }

        /// <summary>
        /// The category list that SetCategories gave last.
        /// </summary>
        public static IEnumerable<Category> Categories { get; private set; } = new List<Category>();

        public Parameter(Guid guid, string name, ParameterType parameterType,
            BuiltInParameter linkedBuiltInParameter = BuiltInParameter.INVALID,
            CategoryType categoryType = CategoryType.none, bool isReadOnly = false)
        {
            Guid = guid;
            Name = name;
            nameUI = name;
            ParameterType = parameterType;
            LinkedBuiltInParameter = linkedBuiltInParameter;
            CategoryType = categoryType;
            this.isReadOnly = isReadOnly;
        }

        #region Properties

        public Guid Guid { get; }

        public string Name { get; }

        public ParameterType ParameterType { get; }

        public CategoryType CategoryType { get; }

        public BuiltInParameter LinkedBuiltInParameter { get; set; }

        public IEnumerable<BuiltInCategory> bics { get; set; } = new BuiltInCategory[0];

        public int Order { get; set; }

        public string SavedValue { get; set; }

        public ObservableCollection<Category> Collection { get; } = new ObservableCollection<Category>();

        string nameUI;
        public string NameUI
        {
            get { return nameUI; }
            set => Set(ref nameUI, value);
        }

        bool isReadOnly;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set => Set(ref isReadOnly, value);
        }

        string value;
        public string Value
        {
            get { return value; }
            set => Set(ref this.value, value);
        }

        bool isDifferentValues;
        public bool IsDifferentValues
        {
            get { return isDifferentValues; }
            set => Set(ref isDifferentValues, value);
        }

        Category selected;
        /// <summary>
        /// The picked category; a new pick is sent to the dialogs as this parameter.
        /// </summary>
        public Category Selected
        {
            get { return selected; }
            set
            {
                if (Set(ref selected, value) && value != null) Messenger.Default.Send(this);
            }
        }

        bool isShowValue;
        /// <summary>
        /// Whether the absolute height is shown; a change is sent under TypeMessenger.AbsoluteHeight.
        /// </summary>
        public bool IsShowValue
        {
            get { return isShowValue; }
            set
            {
                if (Set(ref isShowValue, value)) Messenger.Default.Send(value, TypeMessenger.AbsoluteHeight);
            }
        }

        #endregion

        /// <summary>
        /// A new parameter of the same runtime type and definition; with a value, the value, the
        /// saved value and the picked category come along too.
        /// </summary>
        public static Parameter Copy(Parameter parameter, bool withValue = false)
        {
            var copy = parameter.NewInstance();
            copy.nameUI = parameter.nameUI;
            copy.bics = parameter.bics.ToList();
            copy.Order = parameter.Order;
            foreach (var category in parameter.Collection) copy.Collection.Add(category);
            if (withValue)
            {
                copy.value = parameter.value;
                copy.SavedValue = parameter.SavedValue;
                copy.selected = parameter.selected;
            }
            return copy;
        }

        protected virtual Parameter NewInstance()
        {
            return new Parameter(Guid, Name, ParameterType, LinkedBuiltInParameter, CategoryType, IsReadOnly);
        }

        /// <summary>
        /// Gives the parameter the category list to pick from; it becomes the list of every
        /// parameter.
        /// </summary>
        public void SetCategories(IEnumerable<Category> categories)
        {
            Categories = categories.ToList();
            Collection.Clear();
            foreach (var category in Categories) Collection.Add(category);
        }

        /// <summary>
        /// Reads the value of a Revit parameter as text into Value, and the category of that name
        /// or code into Selected; no parameter reads as empty.
        /// </summary>
        public virtual string GetStringValue(Autodesk.Revit.DB.Parameter parameter)
        {
            switch (parameter?.StorageType)
            {
                case StorageType.String:
                    Value = parameter.AsString() ?? string.Empty;
                    break;
                case StorageType.Integer:
                    Value = parameter.AsInteger().ToString(CultureInfo.InvariantCulture);
                    break;
                case StorageType.Double:
                    Value = parameter.AsValueString();
                    break;
                default:
                    Value = string.Empty;
                    break;
            }
            if (CategoryType != CategoryType.none)
            {
                var category = Categories.FirstOrDefault(c => c.Name == Value || c.Code == Value);
                if (category != null) Selected = category;
            }
            return Value;
        }

        /// <summary>
        /// Reads the element's shared parameter of this GUID.
        /// </summary>
        public virtual string GetStringValue(Element element)
        {
            return GetStringValue(Utility.GetParameter2(element, Guid));
        }

        /// <summary>
        /// Writes Value, or the name of a picked category, into the element's shared parameter.
        /// False where the element has no such parameter, it is read-only or the text is not a
        /// number of its kind; an empty number is left as it is.
        /// </summary>
        public virtual bool Set(Element element)
        {
            var parameter = Utility.GetParameter2(element, Guid);
            if (parameter == null || parameter.IsReadOnly) return false;

            var text = CategoryType != CategoryType.none && !string.IsNullOrEmpty(Selected?.Code) ? Selected.Name : Value;
            switch (parameter.StorageType)
            {
                case StorageType.String:
                    return parameter.Set(text ?? string.Empty);
                case StorageType.Integer:
                    if (string.IsNullOrWhiteSpace(text)) return true;
                    return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                        && parameter.Set(number);
                case StorageType.Double:
                    return string.IsNullOrWhiteSpace(text) || parameter.SetValueString(text.Trim());
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// How a parameter's value is picked: from the category list, as text helped by the list, or
    /// plainly.
    /// </summary>
    public enum CategoryType
    {
        none,
        category,
        text
    }
}
