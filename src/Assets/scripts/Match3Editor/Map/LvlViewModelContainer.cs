/*
 * Lists the lvls of one episode for selection. New lvls cannot be created here, because
 * InstantiateViewModel throws NotSupportedException for a null model. Deleting a lvl marks it
 * Removed and relinks the lvls that follow it.
 */
using Assets.Scripts.Match3Editor.Map.Lvl;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class LvlViewModelContainer : ViewModelContainer {
        public LvlViewModelContainer(List<LvlModel> lvls, LvlView view)
            : base(lvls.Cast<GEModel>().ToList(), view) {
        }

        public LvlViewModel SelectedLvl {
            get {
                return SelectedViewModel != null ? SelectedViewModel as LvlViewModel : null;
            }
        }

        protected override ViewModel InstantiateViewModel(GEModel model = null) {
            LvlModel m = null;
            if (model != null) {
                m = model as LvlModel;
            } else {
                throw new NotSupportedException();
            }
            return new LvlViewModel(m);
        }

        protected override void OnDeleteViewModel(ViewModel deletedViewModel) {
            var lvlVM = deletedViewModel as LvlViewModel;
            var lvl = lvlVM.Model as LvlModel;
            lvl.status = GEModel.GEMStatus.Removed;
            // Each lvl returned by GetNextLvls takes over the deleted lvl's PrevLvl. For example,
            // with A before B before C, deleting B gives C the PrevLvl A.
            var nextLvls = modelManager.GetNextLvls(lvl);
            foreach (var nextLvl in nextLvls) {
                nextLvl.PrevLvl = lvl.PrevLvl;
            }
        }
    }
}
