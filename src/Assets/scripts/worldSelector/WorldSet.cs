using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.worldSelector
{
    /// <summary>
    /// The worlds a WorldSetter can switch between, set up in the Inspector and looked up by game
    /// name.
    /// </summary>
    public class WorldSet : MonoBehaviour
    {
        public GameSettingsModelMB[] _worlds;

        /// <summary>
        /// Built on every read; with two worlds of one name the later one is kept.
        /// </summary>
        public Dictionary<string, IGameSettingsModel> worldModels
        {
            get
            {
                var result = new Dictionary<string, IGameSettingsModel>();
                foreach (var world in _worlds)
                {
                    result[world.gameName] = world;
                }
                return result;
            }
        }
    }
}
