/*
 * A base popup that exposes the seasons, episodes and levels picked in its LevelSelectorWidget,
 * with the title and OK labels set by Init. OnOkButtonClick marks the popup as confirmed and
 * closes it through the PopupManager only once. Subclasses such as BotRunnerPopup do their own
 * work before calling the base method.
 */
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using LevelCloning;
using UnityEngine;

public class LevelSelectorPopup : BaseNGUIPopup {

    [SerializeField] LevelSelectorWidget levelSelector;
    [SerializeField] UILabel titleLabel;
    [SerializeField] UILabel okButtonLabel;    

    public IEnumerable<SeasonModel> SelectedSeasons {
        get {
            return levelSelector.SelectedSeasons;
        }
    }

    public IEnumerable<EpisodeModel> SelectedEpisodes {
        get {
            return levelSelector.SelectedEpisodes;
        }
    }

    public IEnumerable<LvlModel> SelectedLevels {
        get {
            return levelSelector.SelectedLevels;
        }
    }

    public bool IsOkPuttonPressed {
        get; private set;
    }

    public void Init(bool isOnlyMainSeason, string titleLabel, string okButtonLabel) {    
        // A null label keeps the text already on the label.
        if(titleLabel != null) {
            this.titleLabel.text = titleLabel;
        }

        if(okButtonLabel != null) {
            this.okButtonLabel.text = okButtonLabel;
        }
    }

    public virtual void OnOkButtonClick() {
        // The flag ignores repeated clicks, so closePopup is called at most once and callers can
        // read IsOkPuttonPressed after closing.
        if(!IsOkPuttonPressed) {
            IsOkPuttonPressed = true;
            Singleton<PopupManager>.Instance.closePopup(this,false);
        }
    }
}
