/*
 * Contract for applying a Xamarin.Forms Color to the status bar.
 */
using Xamarin.Forms;

namespace MilaDor.Services
{
    public interface IStatusBarSetter
    {
        void SetStatusBarColor(Color color);
    }
}
