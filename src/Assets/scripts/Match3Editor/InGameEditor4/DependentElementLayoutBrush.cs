/*
 * Brush that places its element layout only when the cell has nothing on that layer yet; an
 * occupied layer is left as it is and still counts as success.
 */
using Assets.Scripts.Utils.MVVMUtils;
using System.Linq;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
	public class DependentElementLayoutBrush : ElementLayoutSetterBrush
	{
		#region Brush implementation

		public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
		{
			if (cellPosL.ElementLayouts.Count(el => el.Layer == this.elementLayout.Layer) <= 0)
			{
				return base.Draw(cellPosL);
			}

			return true;
		}

		#endregion
	}
}
