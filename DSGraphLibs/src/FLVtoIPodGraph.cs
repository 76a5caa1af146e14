/*
 * Adds an iPod codec choice and a CDSGraph subclass that holds its own graph, control and event
 * interface pointers beside those the base class declares, plus filter and pin pointers for each
 * stage the field comments name. The constructor chains to CDSGraph's constructor, then nulls
 * these pointers. IPodEncoderCodec is write-only, so the chosen codec can only be read inside the
 * class.
 */
namespace DSGraphLibs
{
	/// <summary>
	/// The iPod's video codecs.
	/// </summary>
	public enum EIPodCodec
	{
		/// <summary>
		/// H264 is 0, the default value of _ipodEncoderCodec, so a graph whose IPodEncoderCodec is
		/// never set holds H264.
		/// </summary>
		H264,
		MPEG4
	}

	public class FLVtoIPodGraph : CDSGraph
	{
// COM Declarations
        unsafe IGraphBuilder* pGraphNative;
		/// <summary>
		/// Separate from the base class's pGraph, pControl and pEvent, which the base constructor
		/// nulls.
		/// </summary>
		unsafe IMediaControl* pControlNative;
		unsafe IMediaEvent* pEventNative;

		unsafe IBaseFilter*				pSplitter;				// IFLVSplitter		//
		unsafe IPin*					pSplitterAudioOut;		// IPin				//
		unsafe IPin*					pSplitterVideoOut;		// IPin				//
		unsafe IBaseFilter*				pFLVDecoder;			// IFLVVideoDecoder //
		unsafe IPin*					pFLVDecoderInputPin;	// IPin				//
		unsafe IPin*					pFLVDecoderOutputPin;	// IPin				//
		unsafe IBaseFilter*				pWatermarkFilter;		// IWMBitmapFilter	//
		unsafe IPin*					pWaterMarkIn;			// IPin				//
		unsafe IPin*					pWaterMarkOut;			// IPin				//
		unsafe IBaseFilter*				pVideoEncoder;			// For Video
		unsafe IPin*					pVideoEncoderInputPin;	// IPin				//
		unsafe IPin*					pVideoEncoderOutputPin;	// IPin				//
		
		
		unsafe IBaseFilter*				pAACEncoder;			// For Audio
		
		unsafe IBaseFilter*				pMP3Decoder;			// For Audio
		unsafe IPin*					pAudioEncodeInputPin;	// For Audio
		unsafe IPin*					pMP3DecoderInputPin;	// For Audio

		unsafe IBaseFilter*				pMP4FileWriter;	// IFileSinkFilter	//
		unsafe IFileSinkFilter*			pASFWInterfaces;		// IFileSinkFilter	//

		unsafe IBaseFilter*				pVideoResizer;
		unsafe IPin*					pVideoResizerInputPin;			// IPin				//
		unsafe IPin*					pVideoResizerOutputPin;			// IPin				//
		unsafe IBaseFilter*				pFramerateCorrector;
		unsafe IPin*					pFRcorrectInputPin;			// IPin				//
 		unsafe IPin*					pFRCorrectOutputPin;			// IPin				//

		EIPodCodec _ipodEncoderCodec;

	#region Constructors
		/// <summary>
		/// pFramerateCorrector, pFRcorrectInputPin and pFRCorrectOutputPin are not listed here but
		/// still start null, since C# zeroes fields before any constructor body runs.
		/// </summary>
		unsafe public FLVtoIPodGraph() : base()
		{
			pGraphNative			= null;
			pControlNative			= null;
			pEventNative			= null;
			pSplitter				= null;
			pSplitterAudioOut		= null;
			pSplitterVideoOut		= null;
			pFLVDecoder				= null;
			pFLVDecoderInputPin		= null;
			pFLVDecoderOutputPin	= null;
			pWatermarkFilter		= null;
			pWaterMarkIn			= null;
			pWaterMarkOut			= null;
			pVideoEncoder			= null;
			pVideoEncoderInputPin	= null;
			pVideoEncoderOutputPin	= null;			
			pAACEncoder				= null;
			pAudioEncodeInputPin	= null;
            pMP4FileWriter			= null;
            pASFWInterfaces			= null;
            pMP3Decoder				= null;	 
            pVideoResizer			= null;
            pVideoResizerInputPin	= null;
            pVideoResizerOutputPin	= null;
         	pMP3DecoderInputPin		= null;	 
		}
	#endregion

	#region Properties
		/// <summary>
		/// Write-only, like Resolution and AudioOnly on the base class.
		/// </summary>
		public EIPodCodec IPodEncoderCodec
		{
			set
			{
				_ipodEncoderCodec = value;
			}
		}
	#endregion
	}
}
