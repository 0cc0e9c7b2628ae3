using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Zenvavan.Operation;
using Zenvavan.TalvaVel.Tools.Setting.Cmd;
using Zenvavan.TalvaVel.Tools.Setting.ViewModel;
using Zenvavan.TalvaVel.Tools.Setting.Views;

namespace Zenvavan.TalvaVel.Tools.Setting.Load
{
    /// <summary>
    /// The project dialog: project type, project information, templates and categories.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ProjectParametersCommand : DialogCommand
    {
        protected override Vm_parameters CreateViewModel() => new Vm_projectParameters();

        protected override Window CreateWindow() => new ProjectParametersWindow();
    }

    /// <summary>
    /// The floors dialog of the active area plan.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ViewParametersCommand : DialogCommand
    {
        protected override Vm_parameters CreateViewModel() => new Vm_viewParameters();

        protected override Window CreateWindow() => new ViewParametersWindow();

        protected override void Prepare(UIDocument uiDoc)
        {
            new Operator().RunOperation(new AddUserAreaPlan(uiDoc.Document, uiDoc.ActiveView));
        }
    }

    /// <summary>
    /// The areas dialog of the selected areas.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AreaParametersCommand : DialogCommand
    {
        protected override Vm_parameters CreateViewModel() => new Vm_areaParameters();

        protected override Window CreateWindow() => new AreaParametersWindow();
    }
}
