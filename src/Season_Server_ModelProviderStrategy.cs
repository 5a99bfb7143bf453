using Assets.modules.utils.Json;
using Assets.Scripts.GEManagerImpl.geModelManager.modelProviderImpl.strategies;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using System;

/// <summary>
/// Reads and writes a season as the editor server sends it.
/// </summary>
public class Season_Server_ModelProviderStrategy : GEModelJsonModelProviderStrategy
{
	public Season_Server_ModelProviderStrategy()
	{
	}

	protected override bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel)
	{
		if(!base.ConvertModelInJson(model, modelType, out jsonModel))
		{
			return false;
		}

		// A season that opens from no episode is sent without an episode id.
		if(((SeasonModel)model).EpisodeId < 0)
		{
			GEModel_Server_ModelProviderStrategyUtils.RemoveField(typeof(SeasonModel), "EpisodeId", jsonModel);
		}

		return true;
	}
}
