/*
 * Three levels in declaration order, with implicit values Easy 0, Medium 1, Real 2.
 */
namespace MilaDor.Models
{
    public enum UserLevel
    {
        Easy,
        Medium,
        Real
    }
}
