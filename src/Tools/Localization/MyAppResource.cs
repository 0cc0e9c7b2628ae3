/*
 * Fixed English texts that the tool shows, read through static properties.
 */
namespace Zenvavan.TalvaVel.Tools.Localization
{
    /// <summary>
    /// The tool's texts.
    /// </summary>
    public static class MyAppResource
    {
        public static string prGeneral => "National";
        public static string prJerusalem => "Jerusalem";
        public static string prTel_Aviv => "Tel_Aviv";
        /// <summary>
        /// Category.GetCategories also accepts "|" as a separator, so this text names only one of
        /// the two.
        /// </summary>
        public static string fileTemplate => "Each line of the file must hold a name and a code separated by \";\".";
        public static string attention => "Attention!";
        public static string _selectFolder => "Select folder";
        public static string _trLoadParameters => "Load parameters";
        /// <summary>
        /// {0} is a composite format item.
        /// </summary>
        public static string parameterValueNotPossible => "The value of parameter \"{0}\" cannot be set.";
    }
}
