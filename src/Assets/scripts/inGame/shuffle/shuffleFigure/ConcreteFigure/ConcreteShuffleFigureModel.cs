/*
 * Holds the bitmaps of a concrete shuffle figure together with the base model settings, and
 * reports the largest width and height across those maps.
 */
using System.Collections.Generic;
namespace Assets.Scripts.inGame.shuffle.shuffleFigure.ConcreteFigure
{
	public class ConcreteShuffleFigureModel : BaseShuffleFigureModel
	{
		public List<byte[,]> blockBitMaps { get; private set; }

		public ConcreteShuffleFigureModel(List<byte[,]> blockBitMaps
			, int priority
			, AbstractBlockGenerationRule blockGenerationRule
			, AbstractBlockSetter blockSetter
			, BlockExplosionViewFactoyController explFactory)
			:base(priority, blockGenerationRule, blockSetter, explFactory)
		{
			this.blockBitMaps = blockBitMaps;
		}

		/// <summary>
		/// Width and height are maximized separately, so maps of 3x1 and 1x3 give 3 by 3; an empty
		/// list gives 0 by 0.
		/// </summary>
		public void GetMaxSizes(out int maxWidth, out int maxHeight)
		{
			maxWidth = 0;
			maxHeight = 0;
			var blockBitMaps = this.blockBitMaps;
			for (int i = blockBitMaps.Count - 1; i >= 0; --i)
			{
				var figureMap = blockBitMaps[i];
				int width = figureMap.GetLength(0);
				int height = figureMap.GetLength(1);

				if (width > maxWidth)
					maxWidth = width;

				if (height > maxHeight)
					maxHeight = height;
			}
		}
	}
}
