/*
 * Extends the base damage timings with gathering durations for each bonus block kind, plus a
 * gathering curve and a wait before gathering starts. It registers itself under its own type in
 * Awake. CellPositionDamagingControllerFactory.Init looks it up there, so this Awake must run
 * before that Init, or bonus controllers receive null parameters.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Tweeners
{
	public class BonusCellPositionDamagingControllerParams : BaseCellPositionDamagingControllerParams
	{
		[Header("Время сбора блоков в клетку с образовавшимся блоком второго уровня, перед наненсением урона")]
		public float gatheringDuration;
		[Header("Время сбора блоков в клетку с образовавшимся блоком второго уровня, перед наненсением урона")]
		public float gatheringDurationFireworkBlock;
		[Header("Время сбора блоков в клетку с образовавшимся блоком второго уровня, перед наненсением урона")]
		public float gatheringDurationBigBombBlock;
		[Header("Время сбора блоков в клетку с образовавшимся блоком второго уровня, перед наненсением урона")]
		public float gatheringDurationTntBombBlock;
		[Header("Время сбора блоков в клетку с образовавшимся блоком второго уровня, перед наненсением урона")]
		public float gatheringDurationBigTntBombBlock;
		[Header("Кривая сбора")]
		public AnimationCurve gatheringAnimCurve;
		[Header("Ожидание перед сборкой")]
		public float gatheringWaitDuration;

		/// <summary>
		/// Registering under the exact type lets
		/// SceneComponentProvider.GetComponent(typeof(BonusCellPositionDamagingControllerParams))
		/// find this instance.
		/// </summary>
		void Awake()
		{
			SceneComponentProvider.RegisterComponent(typeof(BonusCellPositionDamagingControllerParams), this);
		}
	}
}
