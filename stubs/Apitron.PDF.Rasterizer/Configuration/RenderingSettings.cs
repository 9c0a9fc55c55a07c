// Stand-in for the Apitron PDF Rasterizer library: the rendering settings. Pages are always drawn
// on white paper with their annotations, so the settings hold nothing to choose.
namespace Apitron.PDF.Rasterizer.Configuration
{
    public class RenderingSettings
    {
    }
}
