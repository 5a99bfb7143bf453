using Assets.Scripts.Lobby;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// EnableCharacter(name, [enable], [movePointX], [movePointY], [duration])
    /// Disable or enable character isoAlive object.
    /// If enable = false then you need to specify only first parameter - character iso name.
    /// Parameters:
    /// 0 - name of character in scene;
    /// 1 - is character enabled or disabled;
    /// 2 - movePointX - point in iso world x coordinate to move to, use MinValue to disable;
    /// 3 - movePointY - point in iso world y coordinate to move to, use MinValue to disable;
    /// 4 - duration of the move in seconds.
    /// </summary>
    public class SequencerCommandEnableCharacter : SequencerCommand {

        public SequencerCommandEnableCharacter() {
        }

        public void Start() {

            string name = GetParameter(0);
            bool enable = GetParameterAsBool(1, true);
            
            if (string.IsNullOrEmpty(name)) {
                SendErrorLog("Character name is null or empty");

                Stop();
                return;
            }

            // MinValue marks an unset value. The move is used only when all three values are
            // given.
            int movePointX = int.MinValue;
            int movePointY = int.MinValue;
            float secondsToMove = float.MinValue;

            // When disabling, the move parameters are never read.
            if (enable) {
                movePointX = GetParameterAsInt(2, int.MinValue);
                movePointY = GetParameterAsInt(3, int.MinValue);
                secondsToMove = GetParameterAsFloat(4, float.MinValue);
            }

            var character = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(name) as IsoAlive;

            if (character == null) {
                SendErrorLog("There is no character " + name);

                Stop();
                return;
            }

            if (enable) {

                if (movePointX == int.MinValue || movePointY == int.MinValue || secondsToMove == float.MinValue) {
                    // Stop is passed as the callback, so the command lasts until enabling or
                    // moving finishes.
                    character.EnableCharacter(Stop);
                } else {
                    character.EnableCharacter(movePointX, movePointY, secondsToMove, Stop);
                }
            } else {
                character.DisableCharacter();

                // Disabling ends the command at once.
                Stop();
            }
        }
    }
}
