/*
 * Level model: it stores the title, flags, star count, cooldown and lobby data, and links to its
 * episode and previous level. From those links it derives the level number, whether it is the
 * first level, and the background asset name. A setter that changes a value marks the model
 * Modified; assigning the same value leaves the status unchanged. Each link subscribes to the
 * status events of the linked model, so hiding or removing the episode or previous level clears
 * the link and resets its id to -1.
 */
using Assets.modules.GEManager.geModelManager.defaultModels;
using Assets.modules.utils.Json;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.inGame;
using Assets.scripts.moduleImplementations.GEManagerImpl;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using System;
using System.Collections.Generic;
using UnityEngine;

[GEModel("level")]
public class LvlModel : GEModel
{
    private const string DefaultBgAssetName = "ingame_bg";
    private const string DefaultBonusBgAssetName = "ingame_bg_bonus1";
    private const string DefaultTitle = "noTitle";

    private string _title;
    private LobbyData lobbyData;
    private bool _IsBonus;
    private bool _IsBoss;
    private int _stars;
    private int _cooldown;
    private int _episodeId;
    private int _prevLvlId;

    private bool _preInGamePopup;
    private bool _winPopup;
    private bool _winPopupNextLvlBtn;
    private string _bgAssetName;

    /// <summary>
    /// -1 means not yet computed; calcLvlNumber fills it on its first call.
    /// </summary>
    private int cachedLvlNumber = -1;

    // Levels data
    private InGameModel inGame;

    // Models
    public LvlModel _PrevLvl;
    public EpisodeModel _Episode;
    
    public int ReplayTimes;

    // Construction
    public LvlModel(int id, string name)
        : base(id, name)
    {
        _title = DefaultTitle;
        _prevLvlId = -1;
        _episodeId = -1;
        lobbyData = new LobbyData();
    }

    /// <summary>
    /// Counts the steps back along the PrevLvl chain. A level with no previous level is 0; a level
    /// whose previous level has none is 1. The first result is cached and returned by every later
    /// call.
    /// </summary>
    public int calcLvlNumber()
    {
        if (cachedLvlNumber != -1) return cachedLvlNumber;

        LvlModel prevLvl = this;
        int lvlNumber = 0;
        while (prevLvl.PrevLvl != null)
        {
            prevLvl = prevLvl.PrevLvl;
            ++lvlNumber;
        }
        cachedLvlNumber = lvlNumber;
        return lvlNumber;
    }


    [ModelFieldAttribute("title")]
    public string Title
    {
        set
        {
            if (string.Equals(_title, value))
                return;

            _title = value;
            status = GEMStatus.Modified;
        }
        // Numeric titles are returned in normalized form, so a stored "007" reads as "7". Other
        // titles are returned unchanged.
        get
        {
            int idx;
            if (int.TryParse(_title, out idx))
            {
                return idx.ToString();
            }

            return _title;
        }
    }

    public LobbyData LobbyData
    {
        set
        {
            if (lobbyData == value)
                return;

            lobbyData = value;
            status = GEMStatus.Modified;
        }
        get { return lobbyData; }
    }

    [ModelFieldAttribute("is_bonus")]
    public bool IsBonus
    {
        set
        {
            if (_IsBonus == value)
                return;

            _IsBonus = value;
            status = GEMStatus.Modified;
        }
        get { return _IsBonus; }
    }

    [ModelFieldAttribute("is_boss")]
    public bool IsBoss
    {
        set
        {
            if (_IsBoss == value) return;

            _IsBoss = value;
            status = GEMStatus.Modified;
        }
        get { return _IsBoss; }
    }
    

    [ModelFieldAttribute("stars")]
    public int Stars
    {
        set
        {
            if (_stars == value)
                return;

            _stars = value;
            status = GEMStatus.Modified;
        }
        get { return _stars; }
    }

    [ModelFieldAttribute("cooldown")]
    public int Cooldown
    {
        set
        {
            if (_cooldown == value)
                return;

            _cooldown = value;
            status = GEMStatus.Modified;
        }
        get { return _cooldown; }
    }
    

    [ModelFieldAttribute("episode_id")]
    public int EpisodeId
    {
        // Usable only while no Episode object is linked; otherwise it throws, because the getter
        // would report Episode.Id and ignore the stored value.
        set
        {
            if (Episode != null)
            {
                throw new Exception(string.Empty); // "Use Or EpisodeId = -1 or Episode = null"
            }

            if (_episodeId == value)
                return;

            _episodeId = value;
            status = GEMStatus.Modified;
        }
        // -1 stands for no episode, as set in the constructor and by the status handler.
        get { return (Episode != null) ? Episode.Id : _episodeId; }
    }

    [ModelFieldAttribute("prev_level_id")]
    public int PrevLvlId
    {
        // Same rule as EpisodeId: setting the raw id throws while a PrevLvl object is linked.
        set
        {
            if (PrevLvl != null)
            {
                throw new Exception(string.Empty); // "Use Or PrevLevelId = -1 or PrevLevel = null"
            }

            if (_prevLvlId == value)
                return;

            _prevLvlId = value;
            status = GEMStatus.Modified;
        }
        get { return (PrevLvl != null) ? PrevLvl.Id : _prevLvlId; }
    }




    // InGame

    public InGameModel InGame
    {
        // A newly set InGame model takes the Id and Name of this level.
        set
        {
            if (inGame == value)
                return;

            inGame = value;
            status = GEMStatus.Modified;

            if (inGame != null)
            {
                inGame.Id = Id;
                inGame.Name = Name;
            }
        }
        get { return inGame; }
    }

    /// <summary>
    /// Assignments are ignored. This flag and the two popup flags below are false only on the first
    /// level.
    /// </summary>
    public bool PreInGamePopup //first level`s helper
    {
        get
        {
            return !IsFirstLevel;
        }
        set { }
    }

    public bool WinPopup //first level`s helper
    {
        get
        {
            return !IsFirstLevel;
        }
        set { }
    }

    public bool WinPopupNextLvlBtn //first level`s helper
    {
        get
        {
            return !IsFirstLevel;
        }
        set { }
    }

    public bool IsFirstLevel
    {
        get
        {
            // True only for a non-bonus level that has no previous level and belongs to an episode
            // with no previous episode in a main season. A missing episode or season makes it
            // false.
            return Episode != null && Episode.Season != null && Episode.Season.IsMain && Episode.PreviousEpisode == null && PrevLvl == null && !IsBonus;
        }
    }

    public string BackgroundAssetName
    {
        get
        {
            // Bonus levels use their Title as the asset name and fall back to the default when the
            // title is empty. Other levels use the name of their episode, or the default when
            // there is no episode. Assignments are ignored.
            if (IsBonus) { return (!string.IsNullOrEmpty(this.Title)) ? this.Title : DefaultBgAssetName; }
            return (Episode != null) ? Episode.Name : DefaultBgAssetName;
        }
        set { }
    }

    /// <summary>
    /// Casts the base UserData, so it throws InvalidCastException if UserData holds another type.
    /// </summary>
    public LvlUserData lvlUD { get { return (LvlUserData)UserData; } }


    public LvlModel PrevLvl
    {
        // Linking to a Hidden or Removed level throws. The status-change subscription moves from
        // the old previous level to the new one, so only the current link can clear itself.
        set
        {
            if (_PrevLvl == value)
                return;

            if (value != null)
            {
                if (value.status == GEMStatus.Hidden || value.status == GEMStatus.Removed)
                {
                    throw new Exception();
                }
            }

            status = GEMStatus.Modified;

            if (_PrevLvl != null)
            {
                _PrevLvl.StatusChangedEvent -= onPrevLvlStatusChangedEvent;
            }

            _PrevLvl = value;

            if (_PrevLvl != null)
            {
                _PrevLvl.StatusChangedEvent += onPrevLvlStatusChangedEvent;
            }
        }
        get { return _PrevLvl; }
    }

    public EpisodeModel Episode
    {
        // Same pattern as PrevLvl, applied to the episode link.
        set
        {
            if (_Episode == value)
                return;

            if (value != null)
            {
                if (value.status == GEMStatus.Hidden || value.status == GEMStatus.Removed)
                {
                    throw new Exception();
                }
            }

            status = GEMStatus.Modified;

            if (_Episode != null)
            {
                _Episode.StatusChangedEvent -= onEpisodeStatusChangedEvent;
            }

            _Episode = value;

            if (_Episode != null)
            {
                _Episode.StatusChangedEvent += onEpisodeStatusChangedEvent;
            }
        }
        get { return _Episode; }
    }


    public List<UDModification> WinModifications { get; set; }
    public List<UDModification> StartModifications { get; set; }

    public override object Clone()
    {
        // InGame and the lobby data are cloned, so the copy does not share them with this
        // instance.
        LvlModel copy = (LvlModel)base.Clone();

        if (inGame != null)
        {
            copy.inGame = (InGameModel)inGame.Clone();
        }
        if (lobbyData != null)
        {
            copy.lobbyData = (LobbyData)lobbyData.Clone();
        }
        
        return copy;
    }

    private void onEpisodeStatusChangedEvent(GEModel model, GEMStatus prevStatus)
    {
        if (model.status == GEMStatus.Hidden || model.status == GEMStatus.Removed)
        {
            // Episode must be cleared before EpisodeId is reset, because the EpisodeId setter
            // throws while an episode is linked.
            Episode = null;
            EpisodeId = -1;
        }
    }

    private void onPrevLvlStatusChangedEvent(GEModel model, GEMStatus prevStatus)
    {
        if (model.status == GEMStatus.Hidden || model.status == GEMStatus.Removed)
        {
            // Same order as the episode handler: clear the link first, then reset the id.
            PrevLvl = null;
            PrevLvlId = -1;
        }
    }
}
