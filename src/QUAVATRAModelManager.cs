/*
 * Extends the common model manager with navigation over the season, episode and level graphs and
 * with load-time diagnostics. Seasons branch from episodes, episodes follow a previous episode,
 * and levels follow a previous level. BuildModelsCache turns these links into next and previous
 * dictionaries, and resetGEModels clears them; the lookup methods use the caches when they are
 * built and otherwise scan the loaded models. The tree methods walk these links depth-first from a
 * root, and LinkModels uses them to choose the first level of the main season.
 */
using System;
using System.Collections.Generic;
using Assets.scripts.inGame.blockGenerator;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes;
using Assets.scripts.moduleImplementations.GEManagerImpl.InGameFixes.Impls;
using GEM;
using UnityEngine;

public class QUAVATRAModelManager : CommonGEModelManager
{
	public const string ColorBlockTypeName = "colorBlock";
	public const string HelperBlockTypeName = "helperBlock";
	public const string TntBlockTypeName = "tntBlock";
	public const int MAX_STARS_PER_LEVEL = 3;

	/// <summary>
	/// These caches are built by BuildModelsCache and set to null by resetGEModels. While they are
	/// null, lookups fall back to scanning the models.
	/// </summary>
	private Dictionary<SeasonModel, List<SeasonModel>> NextSeasonsCache;
	private Dictionary<SeasonModel, SeasonModel> PrevSeasonsCache;

	private Dictionary<EpisodeModel, EpisodeModel> NextEpisodesCache;
	private Dictionary<EpisodeModel, EpisodeModel> PrevEpisodesCache;

	private Dictionary<LvlModel, List<LvlModel>> NextLevelsCache;
	private Dictionary<LvlModel, LvlModel> PrevLevelsCache;

	public QUAVATRAModelManager()
	{
	}

	/// <summary>
	/// Roots are seasons not attached to any episode. Each root's tree is appended in turn, with a
	/// separate visited set for each tree.
	/// </summary>
	public List<SeasonModel> CalcSeasonForest()
	{
		List<SeasonModel> result = new List<SeasonModel>();

		List<GEModel> seasons = getModels(typeof(SeasonModel));
		foreach (GEModel model in seasons)
		{
			SeasonModel season = model as SeasonModel;

			if(season.Episode == null)
			{
				result.AddRange(CalcSeasonTree(season));
			}
		}

		return result;
	}

	/// <summary>
	/// Walks depth-first from the root, which defaults to MainSeason; it throws when neither
	/// exists. Each season is added once, when first discovered, so the root comes first and cycles
	/// can't loop.
	/// </summary>
	public List<SeasonModel> CalcSeasonTree(SeasonModel rootSeason = null)
	{
		if(rootSeason == null)
		{
			rootSeason = MainSeason;
		}

		if(rootSeason == null)
		{
			throw new ArgumentException("startSeason == null");
		}

		var runSeasons = new Stack<SeasonModel>();
		var visitedSeasons = new HashSet<SeasonModel>();
		var resultSeasons = new List<SeasonModel>();

		runSeasons.Push(rootSeason);
		visitedSeasons.Add(rootSeason);
		resultSeasons.Add(rootSeason);

		while(runSeasons.Count > 0)
		{
			SeasonModel curSeason = runSeasons.Pop();

			foreach(SeasonModel nextSeason in GetNextSeasons(curSeason))
			{
				if(!visitedSeasons.Contains(nextSeason))
				{
					runSeasons.Push(nextSeason);
					visitedSeasons.Add(nextSeason);
					resultSeasons.Add(nextSeason);
				}
			}
		}

		return resultSeasons;
	}

	/// <summary>
	/// Next seasons are those that branch from an episode of the given season. Without a cache
	/// entry, the models are scanned on every call.
	/// </summary>
	public IEnumerable<SeasonModel> GetNextSeasons(SeasonModel season)
	{
		if(NextSeasonsCache != null && NextSeasonsCache.ContainsKey(season))
		{
			return NextSeasonsCache[season];
		}

		List<SeasonModel> result = new List<SeasonModel>();

		for(int i = 0; i < getModels(typeof(SeasonModel)).Count; i++)
		{
			var m = getModels(typeof(SeasonModel))[i];

			var s = m as SeasonModel;

			if(s.Episode != null && s.Episode.Season == season)
			{
				result.Add(s);
			}
		}

		return result;
	}

	/// <summary>
	/// When the cache exists, an episode absent from it makes the lookup throw. Otherwise the first
	/// episode naming it as previous is returned, or null if there is none.
	/// </summary>
	public EpisodeModel GetNextEpisode(EpisodeModel episode)
	{
		if(NextEpisodesCache != null)
		{
			return NextEpisodesCache[episode];
		}

		var epizodes = getModels(typeof(EpisodeModel));
		for(int i = 0; i < epizodes.Count; i++)
		{
			var m = epizodes[i];
			var e = m as EpisodeModel;

			if(e.PreviousEpisode == episode)
			{
				return e;
			}
		}

		return null;
	}

	/// <summary>
	/// Roots are the episode's levels that have no previous level or whose previous level lies in
	/// another episode. Trees are built only from this episode's levels.
	/// </summary>
	public List<LvlModel> CalcEpisodeLvlForest(EpisodeModel episode)
	{
		List<LvlModel> result = new List<LvlModel>();

		List<LvlModel> lvls = GetNotSortedEpisodeLvls(episode);

		foreach(var lvl in lvls)
		{
			if(lvl.PrevLvl == null || lvl.PrevLvl.Episode != episode)
			{
				result.AddRange(CalcLvlTree(lvls, lvl));
			}
		}

		return result;
	}

	/// <summary>
	/// This is a set difference, so the result holds each level once and its order isn't the forest
	/// order.
	/// </summary>
	public List<LvlModel> CalcEpisodeTreeWithoutBonusLvls(EpisodeModel epizode)
	{
		HashSet<LvlModel> episodeTreeWithoutBonusLvls = new HashSet<LvlModel>(CalcEpisodeLvlForest(epizode));
		episodeTreeWithoutBonusLvls.ExceptWith(GetBonusLvlsForEpizode(epizode));
		return new List<LvlModel>(episodeTreeWithoutBonusLvls);
	}

	/// <summary>
	/// Returns true for an episode with no non-bonus levels.
	/// </summary>
	public bool CheckAllEpizodeNotBonusLevelsComplete(EpisodeModel epizode)
	{
		List<LvlModel> lvls = CalcEpisodeTreeWithoutBonusLvls(epizode);

		for(int i = 0; i < lvls.Count; i++)
		{
			LvlModel lvl = lvls[i];

			if(lvl.lvlUD.isComplete == false)
			{
				return false;
			}
		}

		return true;
	}

	public List<LvlModel> GetBonusLvlsForEpizode(EpisodeModel epizode)
	{
		List<LvlModel> result = new List<LvlModel>();

		List<LvlModel> lvls = GetNotSortedEpisodeLvls(epizode);
		for(int i = 0; i < lvls.Count; i++)
		{
			LvlModel lvl = lvls[i];

			if(lvl.IsBonus)
			{
				result.Add(lvl);
			}
		}

		return result;
	}

	/// <summary>
	/// With the cache built, the result is the cached list, which never contains bonus levels.
	/// </summary>
	public override List<LvlModel> GetNextLvls(LvlModel lvl)
	{
		if(NextLevelsCache != null)
		{
			return NextLevelsCache[lvl];
		}

		return base.GetNextLvls(lvl);
	}

	public List<LvlModel> GetNotSortedEpisodeLvls(EpisodeModel episode)
	{
		List<LvlModel> result = new List<LvlModel>();

		List<GEModel> lvls = getModels(typeof(LvlModel));
		for(int i = 0; i < lvls.Count; i++)
		{
			LvlModel lvl = lvls[i] as LvlModel;

			if(Equals(lvl.Episode, episode))
			{
				result.Add(lvl);
			}
		}

		return result;
	}

	/// <summary>
	/// For each popped level, all source levels are scanned for ones whose PrevLvl is that level,
	/// so the cost grows with the square of the level count. Only levels in srcLvls can be reached.
	/// </summary>
	public List<LvlModel> CalcLvlTree(List<LvlModel> srcLvls, LvlModel rootLvl)
	{
		if(rootLvl == null)
		{
			throw new ArgumentException("rootLvl == null");
		}

		var runLvls = new Stack<LvlModel>();
		var visitedLvls = new HashSet<LvlModel>();
		var resultLvls = new List<LvlModel>();

		runLvls.Push(rootLvl);
		visitedLvls.Add(rootLvl);
		resultLvls.Add(rootLvl);

		while(runLvls.Count > 0)
		{
			LvlModel curLvl = runLvls.Pop();

			for(int i = 0; i < srcLvls.Count; i++)
			{
				LvlModel nextLvl = srcLvls[i];

				if(!visitedLvls.Contains(nextLvl) && nextLvl.PrevLvl == curLvl)
				{
					runLvls.Push(nextLvl);
					visitedLvls.Add(nextLvl);
					resultLvls.Add(nextLvl);
				}
			}
		}

		return resultLvls;
	}

	/// <summary>
	/// Logs the product names, with reward_ and episode_ products counted instead of listed, and
	/// then the resource and episode names.
	/// </summary>
	protected override void onLoadComplete()
	{
		base.onLoadComplete();

		var neededStrings = new HashSet<string>();
		int rewardQnt = 0;
		int episodeQnt = 0;
		var products = getModels(typeof(ProductModel));
		for(int i=0; i<products.Count; i++)
		{
			GEModel product = products[i];
			if(product.Name.Contains("reward_"))
			{
				rewardQnt++;
			}else if(product.Name.Contains("episode_"))
			{
				episodeQnt++;
			}else
			{
				neededStrings.Add(product.Name);
			}
		}
		neededStrings.Add(string.Format("rewards_... * {0}", rewardQnt));
		neededStrings.Add(string.Format("episode_... * {0}", episodeQnt));
		DebugConsole.Log(string.Format("product names: {0}", GetString(neededStrings)));

		neededStrings.Clear();
		var resources = getModels(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel));
		for(int i=0; i<resources.Count; i++)
		{
			GEModel resource = resources[i];
			neededStrings.Add(resource.Name);
		}
		DebugConsole.Log(string.Format("resource names: {0}", GetString(neededStrings)));

		neededStrings.Clear();
		var episodes = getModels(typeof(EpisodeModel));
		for(int i=0; i<episodes.Count; i++)
		{
			GEModel episode = episodes[i];
			neededStrings.Add(episode.Name);
		}
		DebugConsole.Log(string.Format("episode names: {0}", GetString(neededStrings)));

		neededStrings.Clear();

		// When the models map is built, logs levels that end an episode without a rum resource win
		// modification. It also logs levels that have one but don't end an episode.
		if(isBuildModelsMap)
		{
			List<GEModel> lvls = getModels(typeof(LvlModel));

			for(int i=0; i<lvls.Count; i++)
			{
				var lvl = (LvlModel)lvls[i];
				var lvlWinMods = lvl.WinModifications;
				var ruimWinMods = 0;

				if(lvlWinMods == null) continue;

				foreach(var mod in lvlWinMods)
				{
					if(mod.modelType == typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel) && mod.model_name_id == "rum")
					{
						ruimWinMods++;
					}
				}

				if(ruimWinMods == 0 && IsLastOfEpisode(lvl))
				{
					DebugConsole.Log("No modification of rum on level " + lvl.Name);
				}
				if(ruimWinMods != 0 && !IsLastOfEpisode(lvl))
				{
					DebugConsole.Log("Modification of rum on level " + lvl.Name);
				}
			}
		}
	}
	/// <summary>
	/// True when the level has no entry in NextLevelsCache, or when any following level belongs to
	/// another episode. The cache must already be built.
	/// </summary>
	private bool IsLastOfEpisode(LvlModel lvl)
	{
		if(!NextLevelsCache.ContainsKey(lvl)) return true;
		foreach(var l in NextLevelsCache[lvl])
		{
			if(l.EpisodeId != lvl.EpisodeId)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Joins the strings with a trailing separator, so a and b give "a, b, ".
	/// </summary>
	private string GetString(IEnumerable<string> list)
	{
		var r = string.Empty;
		foreach(var s in list)
		{
			r += s + ", ";
		}
		return r;
	}

	/// <summary>
	/// Every season, episode and level gets an entry first, so that parents can be filled in while
	/// the links are read.
	/// </summary>
	protected override void BuildModelsCache()
	{
		base.BuildModelsCache();

		// seasons
		NextSeasonsCache = new Dictionary<SeasonModel, List<SeasonModel>>();
		PrevSeasonsCache = new Dictionary<SeasonModel, SeasonModel>();

		List<GEModel> seasons = getModels(typeof(SeasonModel));
		for(int i = 0; i < seasons.Count; i++)
		{
			GEModel m = seasons[i];
			NextSeasonsCache.Add(m as SeasonModel, new List<SeasonModel>());
		}

		foreach(GEModel m in seasons)
		{
			var season = m as SeasonModel;

			var episode = getModelById(typeof(EpisodeModel), season.EpisodeId) as EpisodeModel;

			if(episode != null)
			{
				var prevSeason = getModelById(typeof(SeasonModel), episode.SeasonId) as SeasonModel;
				PrevSeasonsCache.Add(season, prevSeason);
				// A season's parent season is the season of the episode it branches from.
				NextSeasonsCache[prevSeason].Add(season);
			}
			else
			{
				PrevSeasonsCache.Add(season, null);
			}
		}

		// episodes
		NextEpisodesCache = new Dictionary<EpisodeModel, EpisodeModel>();
		PrevEpisodesCache = new Dictionary<EpisodeModel, EpisodeModel>();

		List<GEModel> episodes = getModels(typeof(EpisodeModel));
		for(int i = 0; i < episodes.Count; i++)
		{
			GEModel m = episodes[i];
			NextEpisodesCache.Add(m as EpisodeModel, null);
		}

		for(int i = 0; i < episodes.Count; i++)
		{
			var episode = episodes[i] as EpisodeModel;

			var previousEpisode = getModelById(typeof(EpisodeModel), episode.PreviousEpisodeId) as EpisodeModel;

			if(previousEpisode != null)
			{
				PrevEpisodesCache.Add(episode, previousEpisode);
				// Each episode keeps one next episode. If two episodes name the same previous
				// episode, the later one in the list wins.
				NextEpisodesCache[previousEpisode] = episode;
			}
			else
			{
				PrevEpisodesCache.Add(episode, null);
			}
		}

		// lvls
		NextLevelsCache = new Dictionary<LvlModel, List<LvlModel>>();
		PrevLevelsCache = new Dictionary<LvlModel, LvlModel>();

		var lvls = getModels(typeof(LvlModel));

		lvls.ForEach(level => NextLevelsCache.Add(level as LvlModel, new List<LvlModel>()));

		foreach(var m in lvls)
		{
			var lvl = m as LvlModel;

			// Bonus levels keep an empty next list, but they are never linked as a next level and
			// get no previous-level entry.
			if(lvl.IsBonus) continue;

			var prevLvl = getModelById(typeof(LvlModel), lvl.PrevLvlId) as LvlModel;

			if(prevLvl != null)
			{
				PrevLevelsCache.Add(lvl, prevLvl);
				NextLevelsCache[prevLvl].Add(lvl);
			}
			else
			{
				PrevLevelsCache.Add(lvl, null);
			}
		}
	}

	public override void resetGEModels()
	{
		base.resetGEModels();

		NextSeasonsCache = null;
		PrevSeasonsCache = null;
		NextEpisodesCache = null;
		PrevEpisodesCache = null;
		NextLevelsCache = null;
		PrevLevelsCache = null;
	}

	/// <summary>
	/// Runs under the models lock, after base linking. firstLvl becomes the first root level of the
	/// main season's first sorted episode. It stays unchanged when there is no main season or
	/// episode, and becomes null if that episode's level forest is empty.
	/// </summary>
	public override void LinkModels()
	{
		lock(this.models)
		{
			base.LinkModels();

			if(MainSeason != null)
			{
				EpisodeModel firstEpisode = null;
				var episodes = GetSortedSeasonEpisodes(MainSeason);
				foreach(EpisodeModel e in episodes)
				{
					firstEpisode = e;
					break;
				}

				if(firstEpisode != null)
				{
					LvlModel firstEpisodeLvl = null;
					var lvls = CalcEpisodeLvlForest(firstEpisode);
					foreach(LvlModel l in lvls)
					{
						firstEpisodeLvl = l;
						break;
					}
					firstLvl = firstEpisodeLvl;
				}
			}
		}
	}
}
