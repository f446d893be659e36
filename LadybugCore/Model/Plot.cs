/*
 * Declares annotation shapes and trigger conditions; TRIGGER_NONE is the zero default.
 */
namespace LadybugCore.Model
{
    public enum AnnotationType
    {
        RECTANGULAR_HORIZONTAL,
        ARROW
    }

    public enum TRIGGER_TYPE
    {
        TRIGGER_NONE,
        TRIGGER_EQUAL,
        TRIGGER_BELOW,
        TRIGGER_ABOVE
    }
}
