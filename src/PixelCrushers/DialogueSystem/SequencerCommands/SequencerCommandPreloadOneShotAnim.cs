/*
 * Preloads the OneShotAnim named in parameter 0 through OneShotAnimSpawn's static loader and ends
 * when the load callback arrives. A null result only logs an error.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandPreloadOneShotAnim : SequencerCommand
    {
        public SequencerCommandPreloadOneShotAnim()
        {
        }

        public void Start()
        {
            SequencerCommandOneShotAnimSpawn.LoadAnimObject(GetParameter(0),OnObjectLoaded);
        }

        private void OnObjectLoaded(object loaded)
        {
            if (loaded == null)
            {
                SendErrorLog("Failed to preload oneShotAnim: " + GetParameter(0));
            }
            
            // Stop runs whether or not the load succeeded, so a failed preload does not block the
            // sequence.
            Stop();
        }
    }
}
