/*
 * Destroys the spawned OneShotAnim registered under the name in parameter 0. The timer in
 * parameter 1 defaults to 0 and goes to DestroyAnim. The command ends at once, whether it succeeds
 * or fails.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using Assets.Scripts.Lobby;
    using UnityEngine;

    /// <summary>
    /// OneShotAnim destroy
    /// </summary>
    public class SequencerCommandOneShotAnimDestroy : SequencerCommand
    {
        public SequencerCommandOneShotAnimDestroy()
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
            // spawnedObjects maps custom names to objects.
            var tryGetAnim = OneShotAnim.spawnedObjects.TryGetValue(customName,out anim);
            // The "is" test also rejects null, so one check covers a missing key, a null value and
            // an entry of the wrong type.
            if (!tryGetAnim || (anim == null) || !(anim is OneShotAnim))
            {
                SendErrorLog("There is no active oneShotAnim " + customName);
                Stop();
                return;
            }
            
            // A missing timer gives 0 and is passed as is; the command does not wait for it.
            var timer = GetParameterAsFloat(1, 0);
            
            (anim as OneShotAnim).DestroyAnim(timer);

            Stop();
        }
    }
}
