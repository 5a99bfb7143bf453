using UnityEngine;

namespace Assets.Modules.utils
{
    /// <summary>
    /// Yielded from a coroutine, resumes it after the given number of frames.
    /// </summary>
    public class WaitForFrames : CustomYieldInstruction
    {
        private int framesLeft;

        public WaitForFrames(int frames)
        {
            framesLeft = frames;
        }

        public override bool keepWaiting
        {
            get { return framesLeft-- > 0; }
        }
    }
}
