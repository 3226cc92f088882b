/*
 * Enum with two options, Clip and Expand, for text overflow.
 */
namespace ImageTemplateNet
{
    public enum TextOverflow
    {
        Clip,
        Expand
    }
}
