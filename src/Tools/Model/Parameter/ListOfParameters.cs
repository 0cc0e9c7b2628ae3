/*
 * Holds the tool's shared parameters as one lazily built instance: Get creates it on the first
 * call and returns that same object afterwards. Every property is a get-only, initialised
 * Parameter, so each exists once, and a change to its Value, Selected or Order shows through every
 * Get. Parameter.Copy gives a separate object with the same GUID. Other code finds its parameter
 * by comparing GUIDs with these entries, as UpdateFloorsTelAvivParameters does.
 */
using System;
using Autodesk.Revit.DB;

namespace Zenvavan.TalvaVel.Tools.Model.Parameter
{
    /// <summary>
    /// Every parameter that the parameter sets name, one shared instance each.
    /// </summary>
    public class ListOfParameters
    {
        /// <summary>
        /// Null until the first Get builds the instance; Get is its only writer.
        /// </summary>
        private static ListOfParameters _get = null;
        /// <summary>
        /// Guards the null check and the creation together, so two threads calling Get at once
        /// still build one instance.
        /// </summary>
        private static readonly object threadlock = new object();

        public static ListOfParameters Get
        {
            get
            {
                lock (threadlock)
                {
                    // The constructor runs every property initializer below in order, so the first
                    // Get creates all the Parameter objects at once.
                    if (_get == null) { _get = new ListOfParameters(); }
                    return _get;
                }
            }
        }

        /// <summary>
        /// Private, so Get is the only way to an instance.
        /// </summary>
        private ListOfParameters()
        {
        }

        #region Area parameters
        /// <summary>
        /// With CategoryType.category, reading matches a list entry by name or code, and writing
        /// stores the entry's name when its code is not empty. E.g. with a line "Kitchen;K", a
        /// stored "K" selects Kitchen, which is written back as "Kitchen".
        /// </summary>
        public Parameter RoomCategoryRenewed { get; } =
            new Parameter(new Guid("8969dd29-cf46-42aa-9293-d033ede48495"), "Room Category Renewed", ParameterType.Text, categoryType: CategoryType.category);

        public Parameter RoomCategoryBefore { get; } =
            new Parameter(new Guid("d4a3c7a3-3631-4ff6-a2eb-3b696e01514a"), "Room Category Before", ParameterType.Text, categoryType: CategoryType.category);

        /// <summary>
        /// Marked read-only for the dialogs; Parameter.Set still writes it whenever the Revit
        /// parameter itself is not read-only.
        /// </summary>
        public Parameter RoomCodeRenewed { get; } =
            new Parameter(new Guid("bab9231c-aa1f-49a2-b406-56d1d392e56d"), "Room Code Renewed", ParameterType.Text, isReadOnly: true);

        public Parameter RoomCodeBefore { get; } =
            new Parameter(new Guid("8a49e539-2f98-4e6a-b4e6-964efc4961b8"), "Room Code Before", ParameterType.Text, isReadOnly: true);

        public Parameter RoomArea { get; } =
            new Parameter(new Guid("5b3824a4-5b69-4929-b9cd-ba3b26e4ed6a"), "Room Area", ParameterType.Area, linkedBuiltInParameter: BuiltInParameter.ROOM_AREA, isReadOnly: true);

        public Parameter ApartmentNumber { get; } =
            new Parameter(new Guid("50b76a99-facb-4c4f-af1d-b8f864187553"), "Apartment Number", ParameterType.Text);

        public Parameter IdNumber { get; } =
            new Parameter(new Guid("4ef9b540-64a5-4a62-ae4a-cf2c774e4e6d"), "Id Number", ParameterType.Text);

        public Parameter OldFloorElevation { get; } =
            new Parameter(new Guid("41799ef0-5f83-4714-8914-dcd403a78470"), "Floor Elevation", ParameterType.Text, linkedBuiltInParameter: BuiltInParameter.LEVEL_ELEV, isReadOnly: true);

        public Parameter OptionalHeightLevel { get; } =
            new Parameter(new Guid("ce273790-bc32-400b-8826-b98d38392c13"), "Optional Height Level", ParameterType.Text);

        public Parameter State { get; } =
            new Parameter(new Guid("286ae183-b61c-42ba-9a70-dfc646466d36"), "State", ParameterType.Text);
        #endregion

        #region Project information parameters
        public Parameter ProjectName { get; } =
            new Parameter(new Guid("d9b38b2c-8a1c-4c65-aece-bb97a0cf6a95"), "Project Name", ParameterType.Text);

        public Parameter ProjectNumber { get; } =
            new Parameter(new Guid("a27b5e31-99f4-4c9f-adc4-2727e34bab7e"), "Project Number", ParameterType.Text);

        public Parameter DateStart { get; } =
            new Parameter(new Guid("f00bbdb2-f7c8-4047-84da-56e592d159a5"), "Date Start", ParameterType.Text);

        public Parameter DateEnd { get; } =
            new Parameter(new Guid("ab6bd62c-0c58-483e-8af0-7442de449ef8"), "Date End", ParameterType.Text);

        public Parameter Version { get; } =
            new Parameter(new Guid("608dd609-bc42-47c3-8a34-89ad2900019d"), "Version", ParameterType.Text);

        public Parameter EmployeeName { get; } =
            new Parameter(new Guid("a9f6e235-98ae-4b0a-bd4c-b0b88020cbee"), "Employee Name", ParameterType.Text);

        /// <summary>
        /// On an integer storage Set parses Value with invariant culture: "12" is written as 12,
        /// "12a" gives false, and an empty text leaves the stored number.
        /// </summary>
        public Parameter PageNumber { get; } =
            new Parameter(new Guid("4a039e37-4649-4268-9696-d233519feafe"), "Page Number", ParameterType.Integer);

        public Parameter FileNumber { get; } =
            new Parameter(new Guid("c654eece-316f-445a-82c3-01dc2d0b7f97"), "File Number", ParameterType.Text);

        /// <summary>
        /// On a double storage Set passes the text to SetValueString, which reads it in the
        /// document's display units.
        /// </summary>
        public Parameter SiteArea { get; } =
            new Parameter(new Guid("c389c4d2-bc7e-45de-b008-18ebf5df9771"), "Site Area", ParameterType.Area);

        public Parameter OldAltitude0Level { get; } =
            new Parameter(new Guid("70d77a8e-5973-45d7-8a03-09b2be3bbf7b"), "Altitude 0 Level", ParameterType.Text);

        public Parameter HeightBuilding { get; } =
            new Parameter(new Guid("025a6986-a524-4565-b6bc-f5455780e5d2"), "Height Building", ParameterType.Text);

        /// <summary>
        /// OldX and OldY are text and sit apart from CacheX and CacheY, which
        /// UpdateFloorsTelAvivParameters fills.
        /// </summary>
        public Parameter OldX { get; } =
            new Parameter(new Guid("0dcf1175-7307-44bc-9d74-cdd45bedf18c"), "Coordinate X", ParameterType.Text);

        public Parameter OldY { get; } =
            new Parameter(new Guid("de7555bf-8093-4100-b93a-039dbd9e72bf"), "Coordinate Y", ParameterType.Text);
        #endregion

        #region View parameters, kept in the view's data
        public ParameterCached CacheNumberBuilding { get; } =
            new ParameterCached(new Guid("343e2ea0-bed8-490d-b3c3-27d5ba6dc711"), "Number Building", ParameterType.Text);

        public ParameterCached CacheNameBuilding { get; } =
            new ParameterCached(new Guid("dcb15929-369e-4247-8ddc-a49acd3602b7"), "Name Building", ParameterType.Text);

        public ParameterCached CacheNameFloor { get; } =
            new ParameterCached(new Guid("eedc97d8-50a8-4477-b703-0b04d02a50fb"), "Name Floor", ParameterType.Text);

        public ParameterCached CacheNumberLevel { get; } =
            new ParameterCached(new Guid("3108f319-b881-46e6-8240-d55b8e6b2c2e"), "Number Level", ParameterType.Text);

        public ParameterCached CacheListTypicalLevels { get; } =
            new ParameterCached(new Guid("e3d60a59-9ffa-437d-bbb7-b0a95a46451a"), "List Typical Levels", ParameterType.Text);

        /// <summary>
        /// In a Tel Aviv project UpdateFloorsTelAvivParameters sets this Value from the view's
        /// level in metres with two decimals; e.g. an elevation of 10 ft gives "3.05".
        /// </summary>
        public ParameterCached CacheFloorElevation { get; } =
            new ParameterCached(new Guid("3a04c952-75cd-4e7b-be94-128e33a445b2"), "Floor Elevation Cached", ParameterType.Length, linkedBuiltInParameter: BuiltInParameter.LEVEL_ELEV, isReadOnly: true);

        public ParameterCached CacheIsUnderground { get; } =
            new ParameterCached(new Guid("f29f7122-6f95-43cc-9a1c-3f4c07f36fc6"), "Is Underground", ParameterType.YesNo);

        /// <summary>
        /// In a Tel Aviv project Value becomes the base point's east-west coordinate in metres;
        /// CacheY takes the north-south one.
        /// </summary>
        public ParameterCached CacheX { get; } =
            new ParameterCached(new Guid("94ee18f8-a7a8-4db6-8776-d1c952043d95"), "X", ParameterType.Number);

        public ParameterCached CacheY { get; } =
            new ParameterCached(new Guid("2ac45249-ad10-4378-9228-4dc90125f038"), "Y", ParameterType.Number);

        /// <summary>
        /// Number parameters like CacheX and CacheY, but the Tel Aviv update matches only those two
        /// GUIDs and leaves these untouched.
        /// </summary>
        public ParameterCached CacheGroupX { get; } =
            new ParameterCached(new Guid("40a4e3fc-8712-41d0-aa08-dd23a342b47f"), "Group X", ParameterType.Number);

        public ParameterCached CacheGroupY { get; } =
            new ParameterCached(new Guid("ce857b3b-a05c-4308-9d69-790639b28d1e"), "Group Y", ParameterType.Number);

        /// <summary>
        /// Linked to the level elevation and read-only like CacheFloorElevation, but typed Number,
        /// and the Tel Aviv update does not match its GUID.
        /// </summary>
        public ParameterCached CacheAltitude0Level { get; } =
            new ParameterCached(new Guid("19eff67d-e55a-44bb-a448-7a012a707ed6"), "Altitude 0 Level Cached", ParameterType.Number, linkedBuiltInParameter: BuiltInParameter.LEVEL_ELEV, isReadOnly: true);
        #endregion
    }
}
