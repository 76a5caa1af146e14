// Stand-ins for the renderers' interop types that FlashBrowser holds: Internet Explorer's
// document and the Flash player. Neither is rebuilt; nothing calls a member of them.
namespace mshtml
{
    public interface IHTMLDocument2
    {
    }
}

namespace ShockwaveFlashObjects
{
    public interface ShockwaveFlash
    {
    }
}
