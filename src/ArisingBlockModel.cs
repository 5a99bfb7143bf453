using System;

using Assets.scripts.inGame;

/// <summary>
/// Модель фишки, которая может быть сгенерирована генератором фишек
/// </summary>
public class ArisingBlockModel : BlockModel {

		public override bool Equals (object obj)
		{
			if (!base.Equals(obj))
				return false;
			ArisingBlockModel model = obj as ArisingBlockModel;
			if (model == null)
				return false;
			return true;
		}
}

/// <summary>
/// Модель ячейки, которая умеет генерить фишки при мачте
/// </summary>
public class ArisingBlockGeneratorCellModel : CellModel {

		public override bool Equals (object obj)
		{
			if (!base.Equals(obj))
				return false;
			ArisingBlockGeneratorCellModel model = obj as ArisingBlockGeneratorCellModel;
			if (model == null)
				return false;
			return true;
		}
}
