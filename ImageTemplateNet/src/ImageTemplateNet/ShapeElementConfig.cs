/*
 * Element config with no settings of its own. Clone copies only id, position and size, and keeps
 * the same parent.
 */
namespace ImageTemplateNet
{
	public class ShapeElementConfig: ElementConfig
	{
		public ShapeElementConfig(ElementConfig parent) : base(parent)
		{

		}

		#region ElementConfig Members

		public override ElementConfig Clone()
		{
			ShapeElementConfig sec=new ShapeElementConfig(this.ParentElement);
			sec.Id=this.Id;
			sec.X=this.X;
			sec.Y=this.Y;
			sec.Width=this.Width;
			sec.Height=this.Height;

			return sec;
		}

		#endregion
	}
}
