/*
 * Declares the shared result codes, output formats, resolutions and progress data, plus a base
 * class for derived graph types that holds native graph interface pointers, worker threads and
 * conversion settings. Settings arrive through properties, several of them write-only, so only
 * subclasses read those backing fields. CreateGraph records the destination and resets the log
 * before a derived graph builds on it.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace DSGraphLibs
{
	/// <summary>
	/// Zero means success; the constructor never sets _errorCode, so ErrorCode reports OK (0) until
	/// other code assigns it.
	/// </summary>
	public enum EErrorCodes
	{
		OK				= 0,
		CANNOT_INIT_GRAPH		= 1,
		FILTER_MISSING			= 2,
		CANNOT_CONNET_FILTERS	= 3,
		FAILED_SETTING_FILTER_PROPERTIES	= 4,
		FAILED_QUERY_FILTER_INTERFACE	= 5,
		RUNNING_GRAPH_FAIL		= 6,
		USER_INTERUPTED_GRAPH_RUN = 7,
		UNSUPPORTED_FILE_TYPE	= 8,
		PROFILE_ERROR = 9
	}

	public enum EFormat
	{
	    FORMAT_FLV = 0,
        FORMAT_3GPP = 1,
		FORMAT_3GPP2 = 2,
		FORMAT_MPEG4 = 3,
		FORMAT_WMV = 4,
		FORMAT_H264 = 5
    }
	/// <summary>
	/// ORIGINAL is 0, so a graph whose Resolution is never set keeps ORIGINAL; likewise an unset
	/// Format stays FORMAT_FLV.
	/// </summary>
	public enum EResolution
	{
	    ORIGINAL = 0,
        QVGA = 1,
        QCIF = 2,
		W320xH240 = 3,
		W368xH208 = 4,
		W400xH192 = 5,
		W640xH480 = 6
	}

	public class ProgressEventArgs : EventArgs
	{
		public uint TotalDuration;
        public uint CurrentPosition;
	}

    public class CDSGraph
    {
        public delegate void ProgressEventHandler(object sender, ProgressEventArgs pea);

        public event ProgressEventHandler OnProgressEvent;
        public event EventHandler OnComplete;

        unsafe protected IGraphBuilder* pGraph;

		unsafe protected IMediaControl* pControl;
		unsafe protected IMediaEvent* pEvent;
		unsafe protected IMediaFilter* pFilter;
		unsafe protected IMediaSeeking* pMediaSeek;
		unsafe protected uint* _totalDuration;
		protected Thread _runThread;
		protected Thread _progressThread;

		protected bool _graphRunning;

        protected String _title;
        protected String _destination;
        protected string _graphLog;

        protected EFormat _format; //PROFILE
        protected EResolution _resolution;
        protected bool _isDemo;
		protected bool _isAudioOnly;

		protected EErrorCodes _errorCode;

		unsafe protected CASFCallback* pASFCallBack;

		#region Constructors
		public unsafe CDSGraph()
		{
            pGraph = null;
			pControl = null;
			pEvent = null;
			pFilter = null;
			pMediaSeek = null;
			_graphRunning	= false;
            pASFCallBack = null;
		}
		#endregion

        /// <summary>
        /// Returns 0, the value of EErrorCodes.OK; until this runs, GetGraphLog returns null rather
        /// than an empty string.
        /// </summary>
        public virtual int CreateGraph(string source, string destination)
		{
            _destination = destination;
			_graphLog = "";
			return 0;
		}

		/// <summary>
		/// Empty here, so calling it on the base class releases nothing.
		/// </summary>
		public virtual void CleanUp()
		{
		}

        public string GetGraphLog()
        {
			return _graphLog;
        }

		#region Properties
        public EErrorCodes ErrorCode
        {
            get
            {
                return _errorCode;
            }
        }

        public string Title
        {
            set
            {
                _title = value;
            }
			get
			{
				return _title;
			}
        }

        public EFormat Format
        {
            set
            {
				_format = value;
            }
			get
			{
				return _format;
			}
        }

		public EResolution Resolution
        {
            set
            {
				_resolution = value;
            }
        }

        public String Destination
        {
			get
			{
				return _destination;
			}
        }

        public bool IsDemoMode
        {
			// U1 marshals the bool as a single byte when the setter is called across an interop
			// boundary.
			[param:MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                _isDemo = value;
            }
        }

		public bool AudioOnly
        {
			[param:MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
				_isAudioOnly  = value;
            }
        }
        #endregion
    }
}
