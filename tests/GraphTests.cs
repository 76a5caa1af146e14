/*
 * Checks that the FLV conversion graphs keep the settings they are given, and that CreateGraph
 * records its destination and starts a log. The assembly attribute below turns off parallel runs
 * for every test in the assembly, which the shared statics, registry, environment and proxy
 * settings in these tests rely on.
 */
using DSGraphLibs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace was.tests
{
    public class GraphTests
    {
        [Fact]
        public void GraphsKeepTheirSettingsAndCreateGraphStartsAnEmptyLog()
        {
            FLVtoWMVGraph wmv = new FLVtoWMVGraph();
            wmv.Title = "clip";
            wmv.Format = EFormat.FORMAT_WMV;
            wmv.Resolution = EResolution.QVGA;
            wmv.IsDemoMode = true;
            wmv.AudioOnly = false;
            // No log exists until CreateGraph runs; afterwards it is an empty string.
            Assert.Null(wmv.GetGraphLog());
            Assert.Equal(0, wmv.CreateGraph("in.flv", "out.wmv"));
            Assert.Equal("out.wmv", wmv.Destination);
            Assert.Equal("", wmv.GetGraphLog());
            Assert.Equal("clip", wmv.Title);
            Assert.Equal(EFormat.FORMAT_WMV, wmv.Format);
            Assert.Equal(EErrorCodes.OK, wmv.ErrorCode);
            Assert.Equal(0, wmv.ReferenceTime);

            FLVtoIPodGraph ipod = new FLVtoIPodGraph();
            ipod.Format = EFormat.FORMAT_H264;
            ipod.IPodEncoderCodec = EIPodCodec.H264;
            Assert.Equal(0, ipod.CreateGraph("in.flv", "out.m4v"));
            Assert.Equal("out.m4v", ipod.Destination);
            Assert.Equal("", ipod.GetGraphLog());
            Assert.Equal(EFormat.FORMAT_H264, ipod.Format);
        }
    }
}
