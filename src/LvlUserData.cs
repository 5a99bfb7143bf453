/*
 * Per-level player progress built on GEUserData: score, collected stars and a state code, each a
 * numeric field registered in the base fields map under a constant name. Field changes are
 * re-raised through this class's public events, queued on InGThreadReturner rather than invoked
 * inline. Static factories build UDModification entries for a level id that target those same
 * field names. The lock and completion checks read the linked LvlModel and its previous level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[GEUserData("modelId","modelName")]
public class LvlUserData : GEUserData
{
    public const string scoreFieldName = "score";
    public event Action<int> scoreChangeEventHandler;

    public const string gotStarFieldName = "stars";
    public event Action<int> cachedStarsChangeEventHandler;

    public const string stateFieldName = "state";
    public event Action<int> stateChangeEventHandler;

    /// <summary>
    /// State codes. isStateCorrect accepts only 0 through 3, so LVL_STATE_UNDEFINED (4) or any
    /// higher stored value counts as incorrect.
    /// </summary>
    public const byte LVL_STATE_LOCKED      = 0;
    public const byte LVL_STATE_UNLOCKED    = 1;
    public const byte LVL_STATE_FAILED      = 2;
    public const byte LVL_STATE_COMPLETED   = 3;
    public const byte LVL_STATE_UNDEFINED   = 4;
    public LvlUserData(LvlModel lvl) : base(lvl) {

        // Each field starts at 0 with the Max sync strategy and bounds 0 and Int32.MaxValue. It is
        // registered under its Name, so modifications addressed by scoreFieldName,
        // gotStarFieldName or stateFieldName find it.
        _score                              = new GEUDFieldNumeric(scoreFieldName, 0, GEUDFieldNumeric.SyncStrategy.Max, 0, Int32.MaxValue);
        fields.Add(_score.Name, _score);
        _gotStars                           = new GEUDFieldNumeric(gotStarFieldName, 0, GEUDFieldNumeric.SyncStrategy.Max, 0, Int32.MaxValue);
        fields.Add(_gotStars.Name, _gotStars);
        _state                              = new GEUDFieldNumeric(stateFieldName, 0, GEUDFieldNumeric.SyncStrategy.Max, 0, Int32.MaxValue);
        fields.Add(_state.Name, _state);

        SubscribeOnFieldEvents();
    }

    GEUDFieldNumeric _score;
    GEUDFieldNumeric _gotStars;
    GEUDFieldNumeric _state;

    void SubscribeOnFieldEvents() {
        _score.ValueChangeEvent         += onScoreChangeEvent;
        _gotStars.ValueChangeEvent      += onCachedStarsValueChangeEvent;
        _state.ValueChangeEvent         += onStateValueChangeEvent;
    }

    public int score                    { get { return _score.Value;        } }

    public int gotStars                 { get { return _gotStars.Value;     } }

    public int state                    { get { return _state.Value;        } }

    public bool isStateCorrect          { get { return state >= LVL_STATE_LOCKED && state <= LVL_STATE_COMPLETED; } }

    public LvlModel lvl                 { get { return (LvlModel)Model; } }

    /// <summary>
    /// A level counts as complete once any positive score is recorded; stars and state are not
    /// consulted.
    /// </summary>
    public bool isComplete              { get { return score > 0;      } }

    /// <summary>
    /// Locked when a previous level exists without a score, or when this is a bonus level and the
    /// given star count is below lvl.Stars. For example, a bonus level needing 30 stars is locked
    /// for currentStarCount 25, and with the default 0 it is locked for any positive requirement.
    /// </summary>
    public bool isLock(int currentStarCount = 0) {
        return (lvl.PrevLvl != null && !lvl.PrevLvl.lvlUD.isComplete)
            || (lvl.IsBonus && (currentStarCount < lvl.Stars));
    }

    public static UDModification createModificationOnWinLvl_score(int lvlId, int newScore) {
        return UDModification.createUDModification(typeof(LvlModel), lvlId, scoreFieldName, newScore);
    }

    public static UDModification createModificationOnWinLvl_stars(int lvlId, int newStar) {
        return UDModification.createUDModification(typeof(LvlModel), lvlId, gotStarFieldName, newStar);
    }

    /// <summary>
    /// Skipping a level records exactly one star and leaves score and state untouched.
    /// </summary>
    public static List<UDModification> createModificationOnSkipLvl(int lvlId) {
        return new List<UDModification>(){
            UDModification.createUDModification(typeof(LvlModel), lvlId, gotStarFieldName, 1)
        };
    }

    public static List<UDModification> createLvlStateModification(int lvlId, short newState) {
        return new List<UDModification>(){

            UDModification.createUDModification(typeof(LvlModel), lvlId, stateFieldName, newState)
        };
    }

    /// <summary>
    /// The listener call is wrapped in a jumper whose condition always returns true and queued on
    /// InGThreadReturner. Subscribers therefore get the previous value from that queue, not inside
    /// the field's change call. The other two handlers follow the same pattern.
    /// </summary>
    void onScoreChangeEvent(GEUDFieldNumeric sender, int prevValue) {
        if(scoreChangeEventHandler != null) {
            GEThreadReturnJumper jumper = InGThreadReturner.ThreadJumperWrapper.GetJumper(() => (true),
                () => scoreChangeEventHandler(prevValue));
            InGThreadReturner.getInstance().addJumper(jumper);
        }
    }

    void onCachedStarsValueChangeEvent(GEUDFieldNumeric sender, int prevValue) {
        if(cachedStarsChangeEventHandler != null) {
            GEThreadReturnJumper jumper = InGThreadReturner.ThreadJumperWrapper.GetJumper(() => (true),
                () => cachedStarsChangeEventHandler(prevValue));
            InGThreadReturner.getInstance().addJumper(jumper);
        }
    }

    void onStateValueChangeEvent(GEUDFieldNumeric sender, int prevValue) {
        if(stateChangeEventHandler != null) {
            GEThreadReturnJumper jumper = InGThreadReturner.ThreadJumperWrapper.GetJumper(() => (true),
                () => stateChangeEventHandler(prevValue));
            InGThreadReturner.getInstance().addJumper(jumper);
        }
    }
}
