namespace ImageTemplateNet
{
    /// <summary>
    /// Controls how a rotated image is fitted back into its original bounds.
    /// </summary>
    public enum PostRotationEffect
    {
        /// <summary>
        /// Clip the rotation.. when the image is created after rotation, anything that is cut off will not
        /// appear.. only what is inside the bounding rectangle of the original (pre-rotation) image will
        /// be shown.  Sometimes, you will see white corners reulting from this
        /// </summary>
        Clip,
        /// <summary>
        /// Resize the rotation.. after an image is created and rotated, it will be resized to fit it back
        /// into the original size dimensions of the image.
        /// </summary>
        ResizeToFit
    } ;
}
