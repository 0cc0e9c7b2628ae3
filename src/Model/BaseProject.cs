/*
 * Lazily creates one shared instance under a lock, so concurrent first reads get the same object;
 * the private constructor blocks other instantiation.
 */
namespace Zenvavan.TalvaVel.Tools.Setting.Model
{
    public class BaseProject
    {
        private static BaseProject _get = null;
        private static readonly object threadlock = new object();

		public static BaseProject Get
		{
			get
			{
				lock (threadlock)
				{
					if (_get == null) { _get = new BaseProject(); }
					return _get;
				}
			}
		}

		private BaseProject()
		{
		}
	}
}
