/*
 * Hands out island textures for episodes from Resources, with a reference count per resource name.
 * GetIsland finds the episode's position in the sorted main-season list and loads
 * "Islands/island"+(position+1). Example: position 2 loads "Islands/island3". It falls back to the
 * plain "Islands/island" when the episode is not in the list or the load fails. Each call to
 * GetIsland should be matched by one UnloadIsland with the same texture. The asset is unloaded
 * only when its count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using GEM;
using static Assets.Modules.utils.singletone.ComponentProvider;


namespace Assets.scripts.JewelBay.lobby {
  public class EpisodeResourceProvider : MonoBehaviour {
    private List<EpisodeModel> _episodes;
    private string _episodeIslandeResourceName = "Islands/island";
    private string _defEpisodeIslandeResourceName = "Islands/island";

    /// <summary>
    /// Keyed by resource name. Holds how many times each loaded texture has been handed out,
    /// alongside the texture cache below.
    /// </summary>
    private Dictionary<string, int> resourceLoaded = new Dictionary<string, int>();
    private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

    /// <summary>
    /// The episode list is fetched once on first access and not refreshed afterwards.
    /// </summary>
    protected List<EpisodeModel> Episodes {
      get {
        if (_episodes == null)
        {
          LoadEpisodes();
        }
        return _episodes;
      }
    }

    public Texture GetIsland(EpisodeModel episode) {
      Texture result = null;

      int index = Episodes.IndexOf(episode);
      if (index >= 0) {
          result = LoadTexture(_episodeIslandeResourceName + (index + 1));
      }

      if (result == null) {
        result = LoadTexture(_defEpisodeIslandeResourceName);
      }

      return result;
    }

    public void UnloadIsland(Texture islandTexture) {
      UnloadTexture(islandTexture);
    }

    private void LoadEpisodes() {
      AbstractGEManager geManager = (AbstractGEManager)GetProviderComponent(typeof(AbstractGEManager));
      CommonGEModelManager geModelManager = geManager.getModelManager() as CommonGEModelManager;
      _episodes = geModelManager.GetSortedSeasonEpisodes(geModelManager.MainSeason);
    }

    private Texture LoadTexture(string resourceName) {
      if (!resourceLoaded.ContainsKey(resourceName)) {
        Texture result = UnityEngine.Resources.Load<Texture>(resourceName);
        // A failed load is not recorded, so the same name is tried again on the next request.
        if (result != null) {
          resourceLoaded.Add(resourceName, 1);
          textures.Add(resourceName, result);
        }
        return result;
      } else {
        resourceLoaded[resourceName]++;
        return textures[resourceName];
      }
    }

    private void UnloadTexture(Texture texture) {
      string resourceName = string.Empty;
      // Looks up the resource name by texture reference with a linear scan of the cache.
      foreach (var t in textures) {
        if (texture == t.Value) {
          resourceName = t.Key;
          break;
        }
      }

      // A texture not found in the cache is only logged and is never unloaded here.
      if (!string.IsNullOrEmpty(resourceName)) {
        resourceLoaded[resourceName]--;
        if (resourceLoaded[resourceName] <= 0) {
          resourceLoaded.Remove(resourceName);
          textures.Remove(resourceName);
          UnityEngine.Resources.UnloadAsset(texture);
        }
      } else {
        DebugConsole.Log("eptttttttttttttttttttttttt");
      }
    }
  }
}
