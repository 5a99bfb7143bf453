using Assets.modules.utils.Json;
using Assets.Scripts.GEManagerImpl.geModelManager.modelProviderImpl.strategies;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using System;

/// <summary>
/// Reads and writes an episode as the editor server sends it; the season id travels in the request
/// path.
/// </summary>
public class Episode_Server_ModelProviderStrategy : GEModelJsonModelProviderStrategy
{
	public Episode_Server_ModelProviderStrategy()
	{
	}

	protected override bool ConvertModelInJson(object model, Type modelType, out JSONClass jsonModel)
	{
		if(!base.ConvertModelInJson(model, modelType, out jsonModel))
		{
			return false;
		}

		var episode = (EpisodeModel)model;

		// Unset links are left out of the JSON.
		if(episode.SeasonId < 0)
		{
			GEModel_Server_ModelProviderStrategyUtils.RemoveField(typeof(EpisodeModel), "SeasonId", jsonModel);
		}
		if(episode.PreviousEpisodeId < 0)
		{
			GEModel_Server_ModelProviderStrategyUtils.RemoveField(typeof(EpisodeModel), "PreviousEpisodeId", jsonModel);
		}
		if(episode.ProductId < 0)
		{
			GEModel_Server_ModelProviderStrategyUtils.RemoveField(typeof(EpisodeModel), "ProductId", jsonModel);
		}

		return true;
	}
}
