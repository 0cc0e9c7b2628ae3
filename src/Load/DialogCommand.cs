using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalaSoft.MvvmLight.Messaging;
using Zenvavan.TalvaVel.Tools.Model;
using Zenvavan.TalvaVel.Tools.Setting.ViewModel;
using Zenvavan.TalvaVel.Tools.Setting.Views;
using Level = Zenvavan.TalvaVel.Tools.Setting.Model.Level;

namespace Zenvavan.TalvaVel.Tools.Setting.Load
{
    /// <summary>
    /// Opens a settings dialog on the active document: answers what its view model asks through
    /// the messenger, shows the window modally and cleans up after it.
    /// </summary>
    public abstract class DialogCommand : IExternalCommand
    {
        protected abstract Vm_parameters CreateViewModel();

        protected abstract Window CreateWindow();

        /// <summary>
        /// Runs before the view model is initialized.
        /// </summary>
        protected virtual void Prepare(UIDocument uiDoc)
        {
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uiDoc = commandData.Application.ActiveUIDocument;
            var doc = uiDoc.Document;
            Prepare(uiDoc);

            var viewModel = CreateViewModel();
            var window = CreateWindow();
            window.DataContext = viewModel;
            var closed = false;
            window.Closed += (s, e) => closed = true;

            Messenger.Default.Register<Action<ElementId>>(this, a => a(uiDoc.ActiveView.Id));
            Messenger.Default.Register<Action<List<ElementId>>>(this, a => a(uiDoc.Selection.GetElementIds()
                .Where(id => doc.GetElement(id) is Area).ToList()));
            Messenger.Default.Register<Action<Window>>(this, a => a(window));
            Messenger.Default.Register<Level>(this, WindowType.ChangeFloor,
                level => new RenameFloorWindow { DataContext = level, Owner = window }.ShowDialog());
            try
            {
                viewModel.Initialize(new CachedDocs.Documents { Doc = doc });
                // The view model closes the window itself where it cannot start.
                if (!closed) window.ShowDialog();
            }
            finally
            {
                viewModel.Cleanup();
                Messenger.Default.Unregister(this);
            }
            return Result.Succeeded;
        }
    }
}
