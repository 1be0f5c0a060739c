/*
 * Time units numbered implicitly upward from Minutes = 1 to Years = 6.
 */
namespace MineTro.Data
{
    public enum ResourcesDurationUnit
    {
        Minutes = 1, 
        Hours,
        Days,
        Weeks,
        Months,
        Years
    }
}
