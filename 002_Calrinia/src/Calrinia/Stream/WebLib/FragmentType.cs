/*
 * Tags a message piece; MIDDLE is 0 and BEGIN is 2, so values aren't in sequence order.
 */
namespace Calrinia.Stream.WebLib
{
    public enum FragmentType : uint
    {
        MIDDLE = 0,
        END = 1,
        BEGIN = 2,
        NO_FRAGMENT = 3
    }
}
