/*
 * Lets the player drag an iso object with the mouse and then confirm or cancel the new spot with a
 * pair of UI buttons. OnMouseDown forbids camera control and calls MoveObject, which records the
 * old position, shows the buttons, tints the sprite green and rebinds the button handlers.
 * OnMouseDrag makes the object follow the mouse. OnMouseUp snaps it to whole cells, tints it green
 * if the field is free and red if not, and gives camera control back. A static flag lets only one
 * object of this class be in move mode at a time; ButtonClick clears it.
 */
using IsoTools;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
    /// <summary>
	/// Класс Перемещаемый объект тоже расширяет Статический
	/// т.е. у перемещаемого объекта наследуется весь
	/// функционал и поведение статического
    /// </summary>
	[RequireComponent(typeof(IsoObject))]
    public class IsoMovableObject : IsoStaticObject
    {
		[Header("Камера")]
		public CameraController cameraController;

		[Header("Interaction buttons")]
		public UIButton ButtonsNo;
        public UIButton ButtonsYes;

        private SpriteRenderer currentSprite;

        private IsoWorld isoWorld;
        private Vector3 oldPosition;

        private bool isMove;
        /// <summary>
        /// Shared by every instance. MoveObject sets it and only ButtonClick clears it, so while
        /// one object waits for Yes or No, MoveObject on any other instance does nothing.
        /// </summary>
        private static bool isAdditionalObjectMove = false;

        protected override void OnAwake()
        {
            base.OnAwake();
            isoWorld = isoObject.isoWorld;
            // The renderer is cached once here from the state that is current at awake, and all
            // tinting goes to it.
            currentSprite = CurrentState.view.mainRenderer;
        }

        private void OnMouseUp()
        {
            if (!isMove)
                return;

            // Rounding snaps the object to whole cells before the free check; for example, 3.6,
            // 2.4 becomes 4, 2.
            isoObject.positionX = Mathf.Round(isoObject.positionX);
            isoObject.positionY = Mathf.Round(isoObject.positionY);

            currentSprite.color = (isoFieldController.IsFree(isoObject)) ? Color.green : Color.red;
            //Allow camera control
            cameraController.AllowCameraControl(this);
        }

        private void OnMouseDrag()
        {
            if (!isMove)
                return;

            Vector3 mousePosition = isoWorld.MouseIsoPosition(1f);
            isoObject.position = mousePosition;
        }

        /// <summary>
        /// Camera control is forbidden even when MoveObject refuses because another object is
        /// moving. In that case OnMouseUp returns early, so control is given back here.
        /// </summary>
        private void OnMouseDown()
        {
            //Forbid camera control
            cameraController.ForbidCameraControl(this);
            MoveObject();
            if (!isMove)
                cameraController.AllowCameraControl(this);
        }

        private void SwitchButtons(bool active)
        {
            ButtonsNo.gameObject.SetActive(active);
            ButtonsYes.gameObject.SetActive(active);
        }

        private void OnButtonNo()
        {
            // Cancelling puts back the position saved in MoveObject. It then still goes through
            // ButtonClick, so the object is placed again at its original spot.
            isoObject.position = oldPosition;
            ButtonClick();
        }

        private void OnButtonYes()
        {
            // While the target cells are occupied, Yes is ignored: the buttons stay visible and
            // move mode stays on.
            if (!isoFieldController.IsFree(isoObject))
                return;

            ButtonClick();
        }

        private void ButtonClick()
        {
            // Placement comes first. After it, the buttons are hidden, the tint is reset, the
            // shared lock is released and this object leaves move mode.
            isoFieldController.PlaceIsoObject(this);

            SwitchButtons(false);
            currentSprite.color = Color.white;
            isAdditionalObjectMove = false;
            isMove = false;
        }

        /// <summary>
        /// Двигать объект мышкой
        /// </summary>
        public void MoveObject()
        {
            if (isAdditionalObjectMove)
            {
                return;
            }

            isMove = true;
            isAdditionalObjectMove = true;

            oldPosition = isoObject.position;
            SwitchButtons(true);

            currentSprite.color = Color.green;

            // Each button's handler list is cleared and replaced, so a click calls only this
            // instance's handler even if the same buttons were earlier bound by another object.
            ButtonsYes.onClick.Clear();
            List<EventDelegate> evDelegateListYes =
                    new List<EventDelegate>
                    {
                        new EventDelegate(OnButtonYes)
                    };
            ButtonsYes.onClick = evDelegateListYes;

            ButtonsNo.onClick.Clear();
            List<EventDelegate> evDelegateListNo =
                    new List<EventDelegate>
                    {
                        new EventDelegate(OnButtonNo)
                    };
            ButtonsNo.onClick = evDelegateListNo;
        }
    }
}
