/*
 * Shows a quest notification from a direction and description parameters, then ends at once. At
 * least two parameters are required. Parameter 0 must be exactly "left" or "right". Every
 * parameter after it is copied into the description array for the panel's ShowNotification.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.Scripts.Lobby;
    using UnityEngine;

    /// <summary>
    /// ShowQuestNotification(direction, language_key)
    /// </summary>
    public class SequencerCommandShowQuestNotification : SequencerCommand
    {
        public SequencerCommandShowQuestNotification()
        {
        }

        public void Start()
        {
            if (Parameters.Length < 2)
            {
                SendErrorLog("Bad amount of params for SequencerCommandQuestNotification");
                Stop();
                return;
            }

            var direction = GetParameter(0);
            // The exact comparison means "Left" or "up" both log an error and stop.
            if (string.IsNullOrEmpty(direction) || direction != "left" && direction != "right")
            {
                SendErrorLog(direction + " is not a direction for QuestNotification");
                Stop();
                return;
            }

            // The array drops the direction. For example, ("right", "key", "x") gives ["key", "x"]
            // and a true right-side flag.
            var questDescriptionParams = new string[Parameters.Length - 1];
            for (var i = 1; i < Parameters.Length; i++)
            {
                questDescriptionParams[i - 1] = GetParameter(i);
            }

            var questPanel = ComponentProvider.GetProviderComponent(typeof(QuestNotificationPanel)) as QuestNotificationPanel;
            
            // The last argument is passed as 0.
            questPanel.ShowNotification(questDescriptionParams, direction == "right", 0);

            Stop();
        }
    }
}
