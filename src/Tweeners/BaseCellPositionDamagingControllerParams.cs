/*
 * Inspector-set pauses for damage pacing: one after all damage, one after target damage, and one
 * between hits.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Tweeners
{
	public class BaseCellPositionDamagingControllerParams : AbstractTweenParams
	{
		[Header("Не складывается с задержкой по таргетам")]
		[Header("Пауза после нанесения урона по всем блокам")]
		public float delayAfterDamage;
		[Header("Пауза после нанесения урона по таргетам")]
		public float delayAfterTargetDamage;
		[Header("Пауза между нанесением урона")]
		public float delayBetweenDamage = 0.01f;
	}
}
