/*
 * Switches the scene to day or night through FXController and ends when the matching started event
 * fires. Parameter 0 equal to 0, the default, selects day; any other integer selects night.
 * Parameter 1, 0 by default, is passed to SetDay or SetNight.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandSwitchDayTime : SequencerCommand
    {
        public SequencerCommandSwitchDayTime()
        {
        }

        private void Start()
        {
            if (GetParameterAsInt(0, 0) == 0)
            {
                // The handler is attached before SetDay is called, so it also catches the event if
                // SetDay raises it during the call.
                FXController.Instance.DayStarted += OnDayStarted;
                FXController.Instance.SetDay(GetParameterAsFloat(1, 0));
            }
            else
            {
                FXController.Instance.NightStarted += OnNightStarted;
                FXController.Instance.SetNight(GetParameterAsFloat(1, 0));
            }
        }

        private void OnDayStarted()
        {
            // The handler detaches itself before Stop, so later day switches do not reach this
            // finished command.
            FXController.Instance.DayStarted -= OnDayStarted;

            Stop();
        }
        
        private void OnNightStarted()
        {
            FXController.Instance.NightStarted -= OnNightStarted;

            Stop();
        }
    }
}
