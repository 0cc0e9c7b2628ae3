namespace Zenvavan.TalvaVel.Tools.Model
{
    /// <summary>
    /// Tokens of the messages that update the tool's pages.
    /// </summary>
    public enum UpdateType
    {
        FinishParamPage
    }

    /// <summary>
    /// Tokens of the messages that ask for a window.
    /// </summary>
    public enum WindowType
    {
        ChangeFloor
    }
}
