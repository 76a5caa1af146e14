/*
 * Extends CDSGraph with a reference time value and a second set of graph, control and event
 * pointers, plus filter and pin pointers named for each stage, including a blank audio source. The
 * constructor chains to the base constructor and nulls every pointer this class declares.
 * ReferenceTime exposes _referenceTime read-only, and nothing here changes it from its initial 0.
 */
namespace DSGraphLibs
{
	public class FLVtoWMVGraph : CDSGraph
	{
// COM Declarations
		long _referenceTime = 0;

		unsafe IBaseFilter*				pSplitter;				// IFLVSplitter		//
		unsafe IPin*					pSplitterAudioOut;		// IPin				//
		unsafe IPin*					pSplitterVideoOut;		// IPin				//
		unsafe IBaseFilter*				pFLVDecoder;			// IFLVVideoDecoder //
		unsafe IPin*					pFLVDecoderInputPin;	// IPin				//
		unsafe IPin*					pFLVDecoderOutputPin;	// IPin				//
		unsafe IBaseFilter*				pAudioEnc;				// IWMVEncoder		//
		unsafe IPin*					pAudioEncOut;			// IPin				//
		unsafe IPin*					pAudioEncIn;			// IPin				//
		unsafe IBaseFilter*				pASWriter;				// IFileSinkFilter	//
		unsafe IBaseFilter*             pBlankAudioSource;		// IBaseFilter		//
		unsafe IPin*                    pBlankAudioOut;			// IPin				//
		unsafe IFileSinkFilter*			pASFWInterfaces;		// IFileSinkFilter	//
		unsafe IPin*					pASFWritterAudioIn;		// IPin				//
		unsafe IPin*					pASFWritterVideoIn;		// IPin				//
		unsafe IBaseFilter*				pWatermarkFilter;		// IWMBitmapFilter	//
		unsafe IPin*					pWaterMarkIn;			// IPin				//
		unsafe IBaseFilter*				pCSC;					// ICovertRange		//
		unsafe IPin*					pCCOut;					// IPin				//
		/// <summary>
		/// Kept apart from the base class's pGraph, pControl and pEvent, so each instance holds two
		/// sets of graph, control and event pointers.
		/// </summary>
		unsafe IGraphBuilder*		pGraphNative;
		unsafe IMediaControl*		pControlNative;
		unsafe IMediaEvent*			pEventNative;
        unsafe IBaseFilter* pVideoResizer;
        unsafe IPin* pVideoResizerOut;

        /// <summary>
        /// Read-only outside this class; returns 0 until code inside the class assigns
        /// _referenceTime.
        /// </summary>
        public long ReferenceTime
        {
            get { return _referenceTime;  }
        }
	#region Constructors
        /// <summary>
        /// The explicit base() call runs CDSGraph's constructor first, so the base pointers and
        /// _graphRunning are reset before these fields are.
        /// </summary>
        unsafe public FLVtoWMVGraph()
            : base()
		{
			pSplitter				= null;
			pSplitterAudioOut		= null;
			pSplitterVideoOut		= null;
			pFLVDecoder				= null;
			pFLVDecoderInputPin		= null;
			pFLVDecoderOutputPin	= null;
			pAudioEnc				= null;
			pAudioEncOut			= null;
			pAudioEncIn				= null;
			pASWriter				= null;
			pASFWInterfaces			= null;
			pASFWritterAudioIn		= null;
			pASFWritterVideoIn		= null;
			pWatermarkFilter		= null;
			pWaterMarkIn			= null;
			pCSC					= null;
			pCCOut					= null;
			pGraphNative			= null;
			pControlNative			= null;
			pEventNative			= null;
			pBlankAudioSource       = null;
			pBlankAudioOut          = null;
			pVideoResizer = null;
			pVideoResizerOut = null;
		}
	#endregion
	}
}
