/*
 * Switches a named iso static object to a new state with a building effect, then keeps the
 * sequencer waiting until the build watch finishes. Start checks both names and the object lookup,
 * and logs and stops on any failure. Otherwise it asks the field controller to build and posts a
 * "BuildObject" game event carrying the object and state names. The controller calls back
 * OnBuildStarted, which either ends the command or starts a per-frame coroutine that ends it once
 * the building object reference compares equal to null.
 */
using System.Collections;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using UnityUtils.GameEventModule;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// BuildObject(isoName, stateName, [duration])
    /// Set iso object new state with building effect.
    /// Parameters:
    /// 0 - iso object name to build;
    /// 1 - iso object state name;
    /// 2 - optional custom build duration in seconds, use static if no parameter.
    /// </summary>
    public class SequencerCommandBuildObject : SequencerCommand {

        public SequencerCommandBuildObject() {
        }

        private void Start() {

            string isoObjectName = GetParameter(0);
            string isoState = GetParameter(1);
            // When parameter 2 is absent, -1 is passed on; per the summary this means the static
            // build duration is used.
            float customDuration = GetParameterAsFloat(2, -1f);

            if (string.IsNullOrEmpty(isoObjectName)) {
                SendErrorLog("isoObjectName is null or empty");

                Stop();
                return;
            }

            if (string.IsNullOrEmpty(isoState)) {
                SendErrorLog("isoState is null or empty");

                Stop();
                return;
            }

            // Because of the `as` cast, an object found by name but of another type takes the same
            // failure path as a missing one.
            var isoObject = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(isoObjectName) as AbstractIsoStaticObject;

            if (isoObject == null) {
                SendErrorLog("Failed to get isoObject: " + isoObjectName);

                Stop();
                return;
            }

            IsoFieldController.BuildIsoStaticState(isoObject, isoState, customDuration, OnBuildStarted);

            // Sent whenever the lookup succeeded, regardless of when the build callback ends the
            // command.
            SendBuildObjectEvent(isoObjectName, isoState);
        }

        private void OnBuildStarted(AbstractIsoStaticObject o) {

            // waiting until building is finished
            if (o.BuildingObject != null && o.BuildingObject.BuildDuration == 0) {
                StartCoroutine(BuildWatchCoroutine(o.BuildingObject));
            }
            else {
                Stop();
            }
        }

        /// <summary>
        /// Yields one frame per loop, so Stop fires on the first frame the reference compares equal
        /// to null.
        /// </summary>
        private IEnumerator BuildWatchCoroutine(IsoStaticBuildingObject buildingObject) {
            while (buildingObject != null) {
                yield return null;
            }

            Stop();
        }

        private void SendBuildObjectEvent(string objectName, string stateName) {
            GameEventManager gem = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            GameEventsArgs args = new GameEventsArgs(null);
            args.SetArg("Type", "IsoActionEvent");
            args.SetArg("IsoActionEventType", "BuildObject");
            args.SetArg("IsoObjectName", objectName);
            args.SetArg("IsoObjectStateName", stateName);
            gem.Notify(gem.RegisterGameEvent("BuildObject"), args, false);
        }
    }
}
