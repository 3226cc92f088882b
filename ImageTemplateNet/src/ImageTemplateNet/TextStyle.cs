namespace ImageTemplateNet
{
	/// <summary>
	/// Represents a style of text
	/// </summary>
	public class TextStyle
	{
		#region Creators
        /// <summary>
        /// Holds no settings; it is the return type of GetTextStyle.
        /// </summary>
        public TextStyle()
        { }
        #endregion
	}
}
