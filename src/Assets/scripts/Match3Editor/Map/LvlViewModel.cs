/*
 * Exposes a LvlModel's title, bonus flag, stars and cooldown to the views. Each property reads and
 * writes the wrapped model directly and raises no change event of its own. IsBonus is read-only.
 */
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class LvlViewModel : ViewModel {
        /// <summary>
        /// A typed reference to the same model the base class stores as GEModel.
        /// </summary>
        private LvlModel lvl;
        public LvlViewModel(LvlModel lvl) : base(lvl) {
            this.lvl = lvl;
        }

        public string Title {
            get {
                return lvl.Title;
            }
            set {
                lvl.Title = value;
            }
        }
        public bool IsBonus
        {
            get
            {
                return lvl.IsBonus;
            }
        }

        public int Stars {
            get {
                return lvl.Stars;
            }
            set {
                lvl.Stars = value;
            }
        }

        public int Cooldown {
            get {
                return lvl.Cooldown;
            }
            set {
                lvl.Cooldown = value;
            }
        }
    }
}
