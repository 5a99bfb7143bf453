/*
 * Shared analytics string constants, grouped into nested static classes for categories, iso action
 * arguments, event types, argument values and argument keys. Nothing here computes anything, so
 * changing a string changes what is sent or matched wherever it is used. Letter case differs
 * between and within groups, so each string must be used exactly as written.
 */
namespace UniversalAnalytics
{
  public static class CommonEventsAndConstants
  {
    public static class Categories
    {
      public const string CATEGORY = "Category";
      public const string SETTINGS = "Settings";
      public const string SOCIAL = "Social";
      public const string SCENE = "Scene";
      public const string CONVERSATION = "Conversation";
      /// <summary>
      /// QUEST_TRACKING's value starts with a lowercase letter, unlike the other category strings.
      /// </summary>
      public const string QUEST_TRACKING = "questTracking";
    }

    public static class IsoActionArgs
    {
      /// <summary>
      /// ISO_ACTION_EVENT_TYPE opens a blank-line group together with BUILD_COMPLETED,
      /// QUEST_ACTIONS_COMPLETED and IDLE.
      /// </summary>
      public const string ISO_ACTION_EVENT_TYPE = "IsoActionEventType";
      public const string BUILD_COMPLETED = "BuildCompleted";
      public const string QUEST_ACTIONS_COMPLETED = "QuestActionsCompleted";
      /// <summary>
      /// IDLE is the string Idle, while IDLE_EVENT_TYPE below is the separate string IdleEventType.
      /// </summary>
      public const string IDLE = "Idle";

      public const string QUEST_ACTION_TYPE = "QuestActionType";
      public const string ISO_OBJECT_NAME = "IsoObjectName";
      public const string ISO_OBJECT_STATE_NAME = "IsoObjectStateName";
      public const string STARTED_BY_CHARACTER = "StartedByCharacter";
      public const string STARTED_BY_USER = "StartedByUser";
      public const string IDLE_EVENT_TYPE = "IdleEventType";

      /// <summary>
      /// In this action-name group, IMAGE_SELECTUI_SHOW and IMAGE_SELECTUI_HIDE extend the
      /// ImageSelectUI string with a Show or Hide suffix.
      /// </summary>
      public const string SET_TILE = "SetTile";
      public const string BUILD_OBJECT = "BuildObject";
      public const string IMAGE_SELECTUI = "ImageSelectUI";
      public const string IMAGE_SELECTUI_SHOW = "ImageSelectUIShow";
      public const string IMAGE_SELECTUI_HIDE = "ImageSelectUIHide";
      public const string BUILD = "Build";
      public const string GOTO = "GoTo";

      public const string X = "X";
      public const string Y = "Y";
      public const string CHARACTER = "Character";
    }

    public static class EventTypes
    {
      /// <summary>
      /// EVENT_TYPE is the string Type; the entries below it end in Event, except
      /// ADVERTISEMENT_IDENTIFIER_EVENT.
      /// </summary>
      public const string EVENT_TYPE = "Type";

      public const string BUSINESS_EVENT = "BusinessEvent";
      public const string DESIGN_EVENT = "DesignEvent";
      public const string PROGRESSION_EVENT = "ProgressionEvent";
      public const string RESOURCE_EVENT = "ResourceEvent";
      public const string DELAYED_EVENT = "DelayedEvent";
      public const string TOOLTIP_EVENT = "TooltipEvent";
      public const string QUEST_STATE_EVENT = "QuestStateEvent";
      public const string ISO_ACTION_EVENT = "IsoActionEvent";
      public const string SCENE_INITIALIZED_EVENT = "SceneInitializedEvent";
      /// <summary>
      /// The value AdId differs from Args.ADVERTISEMENT_ID (adid) only by letter case, so the two
      /// are distinct strings.
      /// </summary>
      public const string ADVERTISEMENT_IDENTIFIER_EVENT = "AdId";
    }

    public static class ArgValues
    {
      public const string NOPE = "NOPE";

      public const string TURN_ON = "TurnOn";
      public const string TURN_OFF = "TurnOff";
      public const string OPEN = "Open";

      public const string SUCCESS = "Success";
      public const string FAIL = "Fail";

      public const string LOGIN = "Login";
      public const string LOGOUT = "Logout";

      /// <summary>
      /// The group starting with SINK and SOURCE uses values that begin with a lowercase letter,
      /// unlike TURN_ON or SALE.
      /// </summary>
      public const string SINK = "sink";
      public const string SOURCE = "source";

      public const string CONTINUITY = "continuity";
      public const string DRUM_FORTUNE = "drumFortune";
      public const string DRUM_LOST = "drumLost";
      public const string BOOSTER = "booster";
      public const string DRUM_SPIN = "drumSpin";
      public const string DRUM_PRIZE = "drumPrize";
      public const string VIDEO_AD_REWARD = "videoAdReward";
      public const string FREE_RESOURCE = "freeResource";
      public const string UNLOCK_EPISODE = "unlockEpisode";
      public const string PAID = "paid";
      public const string FRIENDS_HELP = "friendsHelp";
      public const string STARS = "stars";
      public const string UNLOCK = "unlock";
      public const string SOCIAL_LOGIN_REWARD = "socialLoginReward";

      /// <summary>
      /// Capitalized values return in the group from SALE to TEXT_INPUT_SHOW.
      /// </summary>
      public const string SALE = "Sale";
      public const string CLICK = "Click";
      public const string SHOW = "Show";
      public const string HIDE = "Hide";
      public const string USER_ACTION = "UserAction";
      public const string ENTER = "Enter";
      public const string BUTTONS_SHOW = "ButtonsShow";
      public const string START = "Start";
      public const string LOADER = "Loader";
      public const string LOBBY = "Lobby";
      public const string TEXT_INPUT_SHOW = "TextInputShow";
    }

    public static class Args
    {
      /// <summary>
      /// SUB_CATEGORY and RESULT are capitalized strings, while DELAYED_ID starts a camelCase
      /// group.
      /// </summary>
      public const string SUB_CATEGORY = "SubCategory";
      public const string RESULT = "Result";
      public const string DELAYED_ID = "delayedId";

      public const string FLOW_TYPE = "flowType";
      public const string RESOURCE_CURRENCY = "resourceCurrency";
      public const string AMOUNT = "amount";

      public const string ITEM_TYPE = "itemType";
      public const string ITEM_ID = "itemId";

      public const string MOD_NAME = "modName";

      /// <summary>
      /// The TRACK_PRICELESS value keeps a capital L (trackPriceLess) and must be matched exactly.
      /// </summary>
      public const string TRACK_PRICELESS = "trackPriceLess";
      public const string TRACK_EMPTY = "trackEmpty";

      public const string QUEST_NAME = "questName";
      public const string QUEST_STATE = "questState";
      public const string PREV_QUEST_STATE = "prevQuestState";
      /// <summary>
      /// PARENT_QUEST_NAME's string is parentQuest, without a Name suffix.
      /// </summary>
      public const string PARENT_QUEST_NAME = "parentQuest";

      /// <summary>
      /// Conversation keys switch back to capitalized strings such as ConversationName.
      /// </summary>
      public const string CONVERSATION_NAME = "ConversationName";
      public const string VARIABLE_NAME = "VariableName";
      public const string ACTOR_NAME = "ActorName";
      public const string CONVERSANT_NAME = "ConversantName";
      public const string BENCH_PARROTS = "BenchParrots";

      public const string BUNDLE_TYPE = "BundleType";

      /// <summary>
      /// Numbered generic keys arg1 through arg5.
      /// </summary>
      public const string ARG_1 = "arg1";
      public const string ARG_2 = "arg2";
      public const string ARG_3 = "arg3";
      public const string ARG_4 = "arg4";
      public const string ARG_5 = "arg5";

      public const string ADVERTISEMENT_ID = "adid";
    }

    public static class TooltipArgs
    {
      /// <summary>
      /// A single tooltip key, Button.
      /// </summary>
      public const string BUTTON = "Button";
    }
  }
}
