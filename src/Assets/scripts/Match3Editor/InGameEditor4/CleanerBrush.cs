/*
 * Brush that clears a cell by removing each element layout whose layer lies in the inclusive range
 * minLayer to maxLayer. It ignores the model argument and always reports success.
 */
using Assets.Scripts.Utils.MVVMUtils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
	public class CleanerBrush : Brush
	{
		#region variables

		[SerializeField]
		private int minLayer;
		[SerializeField]
		private int maxLayer;

		#endregion

		#region Brush implementation

		public override bool Draw(CellPositionLayout cellPosL, BaseModel baseModel = null)
		{
			IEnumerable<ElementLayout> elements = cellPosL.ElementLayouts;
			foreach (ElementLayout el in elements)
			{
				if (minLayer <= el.Layer && el.Layer <= maxLayer)
				{
					cellPosL.RemoveElementLayout(el);
				}
			}

			return true;
		}

		#endregion
	}
}
