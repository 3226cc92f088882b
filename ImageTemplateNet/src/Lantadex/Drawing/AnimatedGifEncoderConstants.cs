namespace Lantadex.Drawing
{
    public class AnimatedGifEncoderConstants
    {
        /// <summary>
        /// Disposal method codes, written as numbers into the encoded frame data.
        /// </summary>
        public const int DM_UNDEFINED	    = 0; // No Method   
        public const int DM_LEAVE			= 1; // Leave Frame Alone   
        public const int DM_BGCOLOR			= 2; // Fill Frame with Background Color   
        public const int DM_REVERT			= 3; // Revert Frame to Previous State Before Rendered       
    }
}
