namespace GEM
{
	/// <summary>
	/// Keys of CommonGEModelManager.ResourceModels.
	/// </summary>
	public enum ModelManagerResources
	{
		GoldResource,
		LifeResource,
		BonusLvlAccessResource,
		FreeSpinOfFortuneWheelResource,
		RumResource,
		CoinResource
	}
}
