/*
 * Enum choosing Basic or Styled text content, with no logic.
 */
namespace ImageTemplateNet
{
    public enum TextContentType
    {
        Basic,
        Styled
    }
}
