using System;
using System.Collections.Generic;

namespace Zenvavan.TalvaVel.Tools.Model
{
    /// <summary>
    /// The project data stored in the document.
    /// </summary>
    public class DataArea
    {
        public static readonly Guid Guid = new Guid("9c159a92-5869-4fd1-9e6f-bcb5d024bb17");

        public ProjectType ProjectType { get; set; }

        /// <summary>
        /// The character written where a value is empty.
        /// </summary>
        public string EmptySymbol { get; set; }

        /// <summary>
        /// The view template of the floor plans; -1 is none.
        /// </summary>
        public int TemplateIdFloorPlan { get; set; } = -1;

        /// <summary>
        /// View templates by area scheme id; an entry wins over TemplateIdFloorPlan.
        /// </summary>
        public Dictionary<int, int> TemplateIdsFloorPlan { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// The area plans that the user works on.
        /// </summary>
        public List<int> UserAreaIds { get; set; } = new List<int>();

        public List<TypicalFloor> TypicalFloors { get; set; } = new List<TypicalFloor>();
    }

    /// <summary>
    /// A floor plan and the plans or levels that repeat it.
    /// </summary>
    public class TypicalFloor
    {
        public int ParentId { get; set; }

        public List<int> TypicalIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// The data stored in an area plan: values of cached parameters by GUID.
    /// </summary>
    public class DataView
    {
        public static readonly Guid Guid = new Guid("6b57ae4c-92a1-482b-bd3a-18f02bd41ba7");

        public Dictionary<Guid, string> Parameters { get; set; } = new Dictionary<Guid, string>();
    }
}
