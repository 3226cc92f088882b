/*
 * Declares two compile-time constants: a per-second generation limit of 10 and a flag set to
 * false.
 */
namespace ImageTemplateNet
{
    public class ImageGenerationThrottleConstants
    {
        public const int LITEEDITION_MAX_GEN_PER_SECOND = 10;
        public const bool IS_LITEEDITION_COMPILE = false;
    }
}
