/*
 * Builds a three-tier cascade of NGUI toggles for seasons, their episodes and those episodes'
 * levels. Awake takes the model manager from the AbstractGEManager that ComponentProvider
 * supplies, and Start fills the season grid from it. Checking a season adds its episodes to the
 * episode grid, and unchecking it removes them after first removing each one's levels. Episode
 * toggles drive the level grid the same way, while level toggles have no handler and end the
 * chain. The Selected* properties read whichever toggles are checked in each grid when they are
 * enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using UnityEngine;

namespace LevelCloning {
  public class LevelSelectorWidget : MonoBehaviour {
    [SerializeField] private SeasonToggle seasonTogglePrefab;
    [SerializeField] private EpisodeToggle episodeTogglePrefab;
    [SerializeField] private LevelToggle lvlTogglePrefab;
    [SerializeField] private UIGrid seasonGrid;
    [SerializeField] private UIGrid episodeGrid;
    [SerializeField] private UIGrid lvlGrid;
    /// <summary>
    /// When true, the season grid holds only modelManager.MainSeason instead of the whole
    /// CalcSeasonForest list.
    /// </summary>
    [SerializeField] private bool isOnlyMainSeason;
    private QUAVATRAModelManager modelManager;

    /// <summary>
    /// Each read returns a lazy query, so the result reflects the toggle states at the moment the
    /// caller enumerates it, not when the property was read.
    /// </summary>
    public IEnumerable<SeasonModel> SelectedSeasons {
      get { return GetSelectedModels<SeasonModel>(seasonGrid); }
    }

    public IEnumerable<EpisodeModel> SelectedEpisodes {
      get { return GetSelectedModels<EpisodeModel>(episodeGrid); }
    }

    public IEnumerable<LvlModel> SelectedLevels {
      get { return GetSelectedModels<LvlModel>(lvlGrid); }
    }

    void Awake() {
      AbstractGEManager geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
      modelManager = (QUAVATRAModelManager) geManager.getModelManager();
    }

    void Start() {
      UpdateSeasonList();
    }

    /// <summary>
    /// Maps every child of the grid to its MapToggle&lt;T&gt;, keeps the checked ones and yields
    /// their models; each child must carry that component or the Where step dereferences null.
    /// </summary>
    private IEnumerable<T> GetSelectedModels<T>(UIGrid parent) {
      return parent.GetChildList()
      .Select(tr =>tr.GetComponent<MapToggle<T>>())
      .Where(tgl =>tgl.Toggle.value)
      .Select(tgl =>tgl.Model);
    }

    private void UpdateSeasonList() {
      List<SeasonModel> seasons = isOnlyMainSeason
        ? new List<SeasonModel> { modelManager.MainSeason }
      : modelManager.CalcSeasonForest();

      foreach (SeasonModel season in seasons) {
        GameObject seasonToggleGo = NGUITools.AddChild(seasonGrid.gameObject, seasonTogglePrefab.gameObject);
        var seasonToggle = seasonToggleGo.GetComponent<SeasonToggle>();
        // Season toggles are never removed, so this subscription lasts as long as the widget does.
        seasonToggle.ValueChangedEvent += OnSeasonSelectionChanged;
        seasonToggle.Init(season);
      }

      seasonGrid.Reposition();
    }

    private void OnSeasonSelectionChanged(MapToggle<SeasonModel> sender) {
      if (sender.Toggle.value) {
        AddEpisodeToggles(sender.Model);
      } else {
        RemoveEpisodeToggles(sender.Model);
      }
    }

    private void AddEpisodeToggles(SeasonModel season) {
      List<EpisodeModel> episodes = modelManager.GetSortedSeasonEpisodes(season);

      foreach (var episode in episodes) {
        GameObject episodeToggleGo = NGUITools.AddChild(episodeGrid.gameObject, episodeTogglePrefab.gameObject);
        var episodeToggle = episodeToggleGo.GetComponent<EpisodeToggle>();
        episodeToggle.ValueChangedEvent += OnEpisodeSelectionChanged;
        episodeToggle.Init(episode);
      }

      episodeGrid.Reposition();
    }

    /// <summary>
    /// Finds episode toggles by comparing each toggle's Model.Season with the unchecked season,
    /// then tears each one down completely before the grid is laid out again.
    /// </summary>
    private void RemoveEpisodeToggles(SeasonModel season) {
      IEnumerable<EpisodeToggle> toggles = episodeGrid.GetChildList()
      .Select(tr =>tr.GetComponent<EpisodeToggle>())
      .Where(episodeToggle => episodeToggle.Model.Season == season);

      foreach (EpisodeToggle toggle in toggles) {
        // Levels go first: once the episode toggle is destroyed, nothing else would remove the
        // level toggles that came from it.
        RemoveLevelToggles(toggle.Model);
        // The handler is detached before Destroy so the destroyed toggle no longer refers back to
        // this widget.
        toggle.ValueChangedEvent -= OnEpisodeSelectionChanged;
        episodeGrid.RemoveChild(toggle.transform);
        Destroy(toggle.gameObject);
      }
      
      episodeGrid.Reposition();
    }

    private void OnEpisodeSelectionChanged(MapToggle<EpisodeModel> sender) {
      if (sender.Toggle.value) {
        AddLevelToggles(sender.Model);
      } else {
        RemoveLevelToggles(sender.Model);
      }
    }

    /// <summary>
    /// Level toggles are created without a change handler, so they add nothing further and are read
    /// only through SelectedLevels.
    /// </summary>
    private void AddLevelToggles(EpisodeModel episode) {
      List<LvlModel> lvls = modelManager.CalcEpisodeLvlForest(episode);

      foreach (var lvl in lvls) {
        GameObject lvlToggleGo = NGUITools.AddChild(lvlGrid.gameObject, lvlTogglePrefab.gameObject);
        var lvlToggle = lvlToggleGo.GetComponent<LevelToggle>();
        lvlToggle.Init(lvl);
      }

      lvlGrid.Reposition();
    }

    /// <summary>
    /// Matches level toggles by Model.Episode, the same way RemoveEpisodeToggles matches episodes
    /// by season.
    /// </summary>
    private void RemoveLevelToggles(EpisodeModel episode) {
      IEnumerable<LevelToggle> toggles = lvlGrid.GetChildList()
      .Select(tr =>tr.GetComponent<LevelToggle>())
      .Where(lvlToggle => lvlToggle.Model.Episode == episode);

      foreach (LevelToggle toggle in toggles) {
        lvlGrid.RemoveChild(toggle.transform);
        Destroy(toggle.gameObject);
      }
      
      lvlGrid.Reposition();
    }
  }
}
