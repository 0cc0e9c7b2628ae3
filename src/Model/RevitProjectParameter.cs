/*
 * Adds shared parameters to a Revit document and binds them as instance parameters to chosen
 * categories. The constructor remembers the application's current shared parameter file, switches
 * to the given file and opens it. SetProjectParameter finds or creates the definition in a named
 * group of that file, binds it, and then points the application back to the remembered file.
 */
using System;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
    public class RevitProjectParameter
    {
        Application app;
        string _sharedFilePath;
        string groupName;
        DefinitionGroup _group;
        DefinitionFile olddefinitionFile;
        DefinitionFile newdefinitionFile;
        /// <summary>
        /// The order matters: the current file must be opened before SharedParametersFilename is
        /// changed, or the previous path cannot be restored later.
        /// </summary>
        public RevitProjectParameter(Document doc, string sharedFilePath, string groupName)
        {
            Doc = doc;
            SharedFilePath = sharedFilePath;
            try
            {
                // If opening fails, the exception is discarded and olddefinitionFile stays null,
                // so later calls leave the new path in place.
                olddefinitionFile = App?.OpenSharedParameterFile();
            }
            catch { }
            App.SharedParametersFilename = SharedFilePath;
            newdefinitionFile = App?.OpenSharedParameterFile();
            // A null or empty group name falls back to "AddinsGroup".
            this.groupName = string.IsNullOrEmpty(groupName) ? "AddinsGroup" : groupName;
        }
        public bool ShowError { get; set; } = false;
        Application App
        {
            get { return app ?? (app = Doc.Application); }
        }
        Document Doc { get; set; }

        string SharedFilePath
        {
            get { return _sharedFilePath; }
            set { _sharedFilePath = value; }
        }


        /// <summary>
        /// The group is looked up by name in the file opened by the constructor, created there if
        /// absent, and cached. Later calls keep using it even after the application's path has been
        /// restored.
        /// </summary>
        DefinitionGroup Group
        {
            get
            {
                if (_group == null)
                {
                    var x = newdefinitionFile.Groups[groupName];
                    if (x == null)
                    {
                        x = newdefinitionFile.Groups.Create(groupName);
                    }
                    return _group = x;
                }
                else
                    return _group;
            }
        }

        /// <summary>
        /// 为项目文档创建一个共享参数，
        /// 并以实例绑定到指定的类别
        /// </summary>
        /// <param name="nameParameter">参数名</param>
        /// <param name="guid">用于标识参数Guid</param>
        /// <param name="parameterType">参数类型String.Text</param>
        /// <param name="builtInParameterGroup"> 参数分组，用于标识属性包含在哪个参数分组</param>
        /// <param name="buildInCategoriesId">项目类别的映射，
        /// 用于标识该属性是哪个对象所拥有，多个用于同时映射多类别</param>
        /// <returns></returns>
        public bool SetProjectParameter(string nameParameter, Guid guid, ParameterType parameterType,
            BuiltInParameterGroup builtInParameterGroup, params BuiltInCategory[] buildInCategoriesId)
        {
            // Changing ParameterBindings modifies the document, and Revit only allows that inside
            // an open transaction, which this method does not start.
            try
            {
                // The lookup is by name only, so if a definition with that name already exists,
                // the guid argument is ignored.
                Definition def = Group.Definitions[nameParameter];
                if (def == null)
                {
                    var type = new ExternalDefinitionCreationOptions(nameParameter, parameterType);
                    type.UserModifiable = true;
                    type.Visible = true;
                    type.GUID = guid;
                    def = Group.Definitions.Create(type);
                }
                var cat = App.Create.NewCategorySet();
                foreach (var b in buildInCategoriesId)
                {
                    var category = Doc.Settings.Categories[b];
                    cat.Insert(category);
                }
                var inst = App.Create.NewInstanceBinding(cat);
                // Returns whatever Insert reports. An empty category array still produces a
                // binding, built over an empty set.
                var inserted = Doc.ParameterBindings.Insert(def, inst, builtInParameterGroup);
                // Both the success path and the catch restore the remembered path, so the
                // application is not left pointing at the add-in's file.
                if (olddefinitionFile != null)
                    App.SharedParametersFilename = olddefinitionFile.Filename;
                return inserted;
            }
            catch (Exception e)
            {
                if (olddefinitionFile != null)
                    App.SharedParametersFilename = olddefinitionFile.Filename;
                // Errors are returned as false; the message box appears only when ShowError is
                // set.
                if (ShowError)
                    MessageBox.Show($"{e.GetBaseException()}\n{e.StackTrace}\n{e.Message}");
                return false;
            }
        }
    }
}
