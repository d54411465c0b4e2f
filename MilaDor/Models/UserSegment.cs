/*
 * Lower-case member names, so ToString yields exact strings such as paid_all.
 */
namespace MilaDor.Models
{
    public enum UserSegment
    {
        free,
        paid,
        paid_all
    }
}
