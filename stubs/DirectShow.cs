// Stand-in for DirectShow's native COM interfaces and the native ASF-writer callback (the
// Windows media host). DSGraphLibs only holds unmanaged pointers to them, so each is an empty
// unmanaged type in the global namespace, as native types are. DirectShow is not rebuilt.
public struct IGraphBuilder { }
public struct IMediaControl { }
public struct IMediaEvent { }
public struct IMediaFilter { }
public struct IMediaSeeking { }
public struct IBaseFilter { }
public struct IPin { }
public struct IFileSinkFilter { }
public struct CASFCallback { }
