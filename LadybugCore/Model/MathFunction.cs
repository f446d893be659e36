/*
 * Lists the selectable math operation kinds, with ordinal values starting at zero.
 */
namespace LadybugCore.Model
{
    public enum MathFunctionType
    {
        AVERAGE,
        MIN,
        MAX,
        SUM,
        SUBTRACT,
        MULTIPLY,
        FFT,
        HISTOGRAM
    }
}
