using System;
using Autodesk.Revit.DB;
using Zenvavan.Operation;
using Zenvavan.Service;
using Zenvavan.TalvaVel.Tools.Model;
using Status = Zenvavan.Operation.Utility.Status;

namespace Zenvavan.TalvaVel.Tools.Cmd
{
    /// <summary>
    /// Reads the project data stored in the document; a document without it gives new data of
    /// an undefined project type.
    /// </summary>
    public class GetDataArea : IOperation<DataArea>
    {
        private readonly Document doc;
        private readonly Guid guid;

        public GetDataArea(Document doc, Guid guid)
        {
            this.doc = doc;
            this.guid = guid;
        }

        public Status Set(out DataArea param)
        {
            param = doc.GetData<DataArea>(guid) ?? new DataArea();
            return Status.Run();
        }
    }

    /// <summary>
    /// Stores the project data in the document; needs an open transaction.
    /// </summary>
    public class SetDataArea : IOperation
    {
        private readonly Document doc;
        private readonly DataArea data;

        public SetDataArea(Document doc, DataArea data)
        {
            this.doc = doc;
            this.data = data;
        }

        public Status Set()
        {
            doc.SetData(DataArea.Guid, data);
            return Status.Run();
        }
    }

    /// <summary>
    /// Reads the data stored in a view; a view without it gives empty data.
    /// </summary>
    public class GetDataView : IOperation<DataView>
    {
        private readonly ViewPlan view;

        public GetDataView(ViewPlan view)
        {
            this.view = view;
        }

        public Status Set(out DataView param)
        {
            param = view.GetData<DataView>(DataView.Guid) ?? new DataView();
            return Status.Run();
        }
    }

    /// <summary>
    /// Stores data in a view; needs an open transaction.
    /// </summary>
    public class SetDataView : IOperation
    {
        private readonly ViewPlan view;
        private readonly DataView data;

        public SetDataView(ViewPlan view, DataView data)
        {
            this.view = view;
            this.data = data;
        }

        public Status Set()
        {
            view.SetData(DataView.Guid, data);
            return Status.Run();
        }
    }
}
