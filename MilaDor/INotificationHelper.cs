/*
 * Contract that receives a token together with its subscription tag array.
 */
namespace MilaDor
{
    public interface INotificationHelper
    {
        void UpdateToken(string token, string[] subscriptionTags);
    }
}
