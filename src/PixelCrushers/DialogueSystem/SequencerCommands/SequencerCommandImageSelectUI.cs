/*
 * Opens the image selector for the iso object named in parameter 0 and ends when the selector is
 * hidden. The selector is always flagged as a sequence build, and a true parameter 1 adds the
 * tutorial flag. On close, OnSelectorHidden looks the object up again. If its building object has
 * a build duration of zero, the command waits for that building object before it stops.
 */
namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    using System.Collections;
    using Assets.Modules.utils;
    using Assets.Scripts.Lobby;
    using Lobby;
    using UnityEngine;

    public class SequencerCommandImageSelectUI : SequencerCommand
    {
        /// <summary>
        /// Holds parameter 0 between Start and the selector callback, which needs the name for the
        /// lookup.
        /// </summary>
        private string isoObjectName;

        public SequencerCommandImageSelectUI()
        {
        }

        public void Start()
        {
            isoObjectName = GetParameter(0);

            var flags = ImageSelectUI.ImageSelectionFlags.isSequence |
                        ImageSelectUI.ImageSelectionFlags.build;

            if (GetParameterAsBool(1))
            {
                flags |= ImageSelectUI.ImageSelectionFlags.showTutorial;
            }

            ImageSelectUI.instance.Show(isoObjectName, flags, OnSelectorHidden);
        }

        private void OnSelectorHidden()
        {
            // The lookup returns null if no object has the name or if the object is not an
            // AbstractIsoStaticObject.
            var eObject = IsoFieldController.Instance.GetIsoFieldObjectByName(isoObjectName) as AbstractIsoStaticObject;
            if (eObject == null)
            {
                SendErrorLog("There is no staticObject " + isoObjectName);
            }
            else if (eObject.BuildingObject != null && eObject.BuildingObject.BuildDuration == 0)
            {
                StartCoroutine(WaitCoroutine(eObject.BuildingObject));
                return;
            }

            Stop();
        }

        /// <summary>
        /// Polls once per frame until buildingObject compares equal to null, and only then ends the
        /// command.
        /// </summary>
        private IEnumerator WaitCoroutine(IsoStaticBuildingObject buildingObject)
        {
            while (buildingObject != null)
            {
                yield return null;
            }
            Stop();
        }
    }
}
