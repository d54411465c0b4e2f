/*
 * Four premium feature identifiers, implicitly numbered zero through three in declaration order.
 */
namespace MilaDor.Services
{
    public enum PremiumFeature
    {
        ExamSimulator,
        ProgressTracker,
        Quizzes,
        Profile
    }
}
