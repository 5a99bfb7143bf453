/*
 * Flag enum in which OnlyTranslation (7) holds the bits of NoRotationOrReflection (1) and
 * NoScaleOrReflection (6).
 */
using System;

namespace Spine
{
	[Flags]
	public enum TransformMode
	{
		Normal = 0,
		OnlyTranslation = 7,
		NoRotationOrReflection = 1,
		NoScale = 2,
		NoScaleOrReflection = 6
	}
}
