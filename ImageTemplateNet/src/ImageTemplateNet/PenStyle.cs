/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace ImageTemplateNet
{
	public class PenStyle
	{
		public PenStyle()
		{ }
	}
}
