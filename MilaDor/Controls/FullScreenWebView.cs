using Xamarin.Forms;

namespace MilaDor.Controls
{
    /// <summary>
    /// A web view that fills the page it is on.
    /// </summary>
    public class FullScreenWebView : WebView
    {
    }
}
