using System;
using UnityEngine;

namespace Bonuses
{
	/// <summary>
	/// How a reward flies: after delay seconds it scales to scaleTo and moves to its destination,
	/// both over flyTime seconds along their curves.
	/// </summary>
	[Serializable]
	public class FlyingRewardParametersPreset
	{
		public string name;
		public float delay;
		public float flyTime = 1f;
		public Vector3 scaleTo = Vector3.one;
		public AnimationCurve scaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		public AnimationCurve flyCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	}
}
