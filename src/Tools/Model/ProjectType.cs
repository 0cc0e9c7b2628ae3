namespace Zenvavan.TalvaVel.Tools.Model
{
    /// <summary>
    /// The region whose rules a project follows. The callers name one region under several names,
    /// so each region has its aliases.
    /// </summary>
    public enum ProjectType
    {
        /// <summary>A document with no stored project data.</summary>
        Undefined = 0,
        NONE = Undefined,

        National = 1,
        General = National,
        Общие = National,
        Building = National,
        RVM = National,

        Jerusalem = 2,
        Иерусалим = Jerusalem,
        Residence = Jerusalem,
        SharedParameters_TA = Jerusalem,
        Arad = Jerusalem,

        TelAviv = 3,
        Тель_Авив = TelAviv,
        CC = TelAviv,
        SharedParameters_TaTz = TelAviv,
        Mipui = TelAviv,

        /// <summary>Parameters common to every region; it has no parameter sets of its own.</summary>
        Common = 4
    }
}
