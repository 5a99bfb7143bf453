/*
 * Fires a named trigger on the spawned OneShotAnim registered under parameter 0. Parameter 1, the
 * trigger, is required. Parameter 2 is optional and passed through unchecked, possibly as null.
 * The command ends at once on every path.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Scripts.Lobby;

    /// <summary>
    /// OneShotAnim trigger
    /// </summary>
    public class SequencerCommandOneShotAnimTrigger : SequencerCommand
    {
        public SequencerCommandOneShotAnimTrigger()
        {
        }

        private void Start()
        {
            var customName = GetParameter(0);
            if (string.IsNullOrEmpty(customName))
            {
                SendErrorLog("customName is null or empty");
                Stop();
                return;
            }

            object anim;
            var tryGetAnim = OneShotAnim.spawnedObjects.TryGetValue(customName, out anim);
            // One test rejects a missing key, a null value and an entry that is not a OneShotAnim.
            if (!tryGetAnim || (anim == null) || !(anim is OneShotAnim))
            {
                SendErrorLog("There is no active oneShotAnim " + customName);
                Stop();
                return;
            }

            var trigger = GetParameter(1);

            if (string.IsNullOrEmpty(trigger))
            {
                SendErrorLog("Trigger is null or empty");
                Stop();
                return;
            }

            // Unlike the trigger, this value is not validated; a missing parameter reaches
            // SetTrigger as whatever GetParameter returns for it.
            var parameter = GetParameter(2);
            
            (anim as OneShotAnim).SetTrigger(trigger, parameter);
            
            Stop();
        }
    }
}
