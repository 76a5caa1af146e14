/*
 * Keeps a log string that starts empty and is exposed read-only through HelperLog.
 */
namespace DSGraphLibs
{
	internal class HelperMethods
	{
		#region Data Members
		private string _helperLog;
	    #endregion

		#region Constructors
		public HelperMethods()
		{
            _helperLog = "";
		}
        #endregion

		#region Properties
		public string HelperLog
		{
			get
			{
                return _helperLog;
			}
		}
        #endregion
    }
}
