/*
 * One-method contract through which a back action can be handled.
 */
namespace MilaDor
{
    public interface IBackButtonHandler
    {
        void Back();
    }
}
