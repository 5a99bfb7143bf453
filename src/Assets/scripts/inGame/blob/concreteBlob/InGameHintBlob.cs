/*
 * Runs one tutorial hint popup built from an InGameHintModel. Init copies the model and locks
 * every grid cell and skill the hint does not unlock. It also disables the configured buttons,
 * sets the localized message, subscribes to the event that ends the hint, and hides all children
 * while remembering which were active. Display waits until the scene's cycle controller is idle,
 * restores those children and calls the base display. Each way out (ok, skip, boost activation,
 * finished step) goes through WaitAndClose, which waits for the display to complete, unsubscribes
 * and hides; Destroy releases the locks taken in Init.
 */
using System;
using Assets.scripts.inGame;
using Assets.scripts.inGame.grid;
using Assets.scripts.inGame.InGameCycleController;
using GEM;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using Assets.scripts.inGame.blob;
using Assets.scripts.inGame.blob.BlobComponents;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using ResourceModel = Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;

namespace Assets.scripts.inGame.blob.concreteBlob
{
    [AddComponentMenu("Blobs/InGameHint")]
    public class InGameHintBlob : Blob {
        [SerializeField] protected UILabel _hintMessageLabel;
        [SerializeField] private UILabel _hintMessageLabelLandscape;
        [SerializeField] private UIButton skipBtn;
        [SerializeField] protected UIButton okBtn;
        [SerializeField] private UIButton[] buttonsToDisable;
        private bool _lockGrid;
        /// <summary>
        /// Copies of the model's unlocked cell lists; index i of the two arrays forms one (column,
        /// row) pair.
        /// </summary>
        protected int[] _unlockedCellPosColumns;
        protected int[] _unlockedCellPosRows;
        private bool _lockSkills;
        protected string[] _unlockedSkillNames;
        private string _hintMessage;

        private CommonGEModelManager mManager;
        /// <summary>
        /// The same set instances are passed to the lock calls in Init and to the unlock calls in
        /// Destroy.
        /// </summary>
        private HashSet<CellPosition> lockedCellPositions;
        private HashSet<ResourceModel> lockedSkills;

        public InGameHintModel inGameHintModel { get; private set; }

        /// <summary>
        /// Makes Hide run its cleanup once, even when several close paths reach it.
        /// </summary>
        private bool isHidden;
        public bool IsSkipTutorial { get; private set; }

        /// <summary>
        /// Children that were active before Init hid them; WaitAndDisplay reactivates only these.
        /// </summary>
        protected HashSet<GameObject> prevActive;

        public object ArrowHintpointer { get; private set; }

        public virtual void Init(InGameHintModel hintModel)
        {
            inGameHintModel = hintModel;
            _lockGrid = inGameHintModel.LockGrid;
            // ToArray takes a snapshot, so later edits to the model's lists do not change which
            // cells or skills this blob locks or unlocks.
            _unlockedCellPosColumns = inGameHintModel.UnlockedCellPosColumns.ToArray();
            _unlockedCellPosRows = inGameHintModel.UnlockedCellPosRows.ToArray();
            _lockSkills = inGameHintModel.LockSkills;
            _unlockedSkillNames = inGameHintModel.UnlockedSkillNames.ToArray();
            _hintMessage = inGameHintModel.HintMessage;

            if (_lockGrid)
            {
                lockCellPositions();
            }

            if (_lockSkills)
            {
                lockSkills();
            }

            if (buttonsToDisable != null)
            {
                DisableButton(buttonsToDisable);
            }

            if (_hintMessageLabel != null && !string.IsNullOrEmpty(_hintMessage))
            {
                // Falls back to the raw message key when Localization.Get returns null.
                _hintMessageLabel.text = Localization.Get(_hintMessage) ?? _hintMessage;
            }

            if (_hintMessageLabelLandscape != null && !string.IsNullOrEmpty(_hintMessage))
            {
                _hintMessageLabelLandscape.text = Localization.Get(_hintMessage) ?? _hintMessage;
            }

            // A hint that unlocks skills but no cells ends when a boost is activated; any other
            // hint ends on the controller's next finished step.
            if (_unlockedSkillNames.Length > 0 && _unlockedCellPosColumns.Length == 0)
            {
                inGameCycleController.BoostController.activateBoostEventHandler += OnBoostActivate;
            }
            else
            {
                ((BaseInGameCycleController)inGameCycleController).FinishStepEvent += OnFinishStep;
            }

            if (okBtn != null)
            {
                okBtn.onClick.Add(new EventDelegate(OnOkBtnClick));
            }

            if (skipBtn != null)
            {
                skipBtn.onClick.Add(new EventDelegate(OnSkipBtnClick));
            }

            // The skip button is turned on only after more than one hint has been shown and when
            // the level number is above 1; otherwise its active state is left as it is.
            if (BlobManager.HintsShow > 1 && inGameCycleController.CurrentLvl.calcLvlNumber() > 1)
            {
                SetSkipable(true);
            }

            // prevActive is cleared so a repeated Init keeps no children from an earlier run.
            // Every child is then hidden until WaitAndDisplay brings the remembered ones back.
            if(prevActive == null)
            {
                prevActive = new HashSet<GameObject>();
            }
            prevActive.Clear();

            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject child = transform.GetChild(i).gameObject;
                if (child.activeSelf)
                {
                    prevActive.Add(child);
                }
                child.SetActive(false);
            }
            // Only the hint with this message key gets extra arrows on the mask's visible cells.
            if(hintModel.HintMessage == "gs_hint11_1")
                ShowExtraArrows();

            isHidden = false;
            DebugConsole.Log("Hint init");
        }

        /// <summary>
        /// Clones the hintArrow child once per visible cell in the mask model, at a tenth of its
        /// scale, pointing at that grid cell. cellPosRows must be at least as long as
        /// cellPosColumns. The template is activated before each Instantiate so the copies start
        /// active; Hide destroys the copies.
        /// </summary>
        private void ShowExtraArrows()
        {
            GameObject arrow = transform.Find("hintArrow").gameObject;
            InGameGrid grid = inGameCycleController.Grid;
            extraArrows = new List<GameObject>();
            for (int i = 0 ; i < inGameHintModel.InGameUIMaskModel.cellPosColumns.Length; i++)
            {
                int column = inGameHintModel.InGameUIMaskModel.cellPosColumns[i];
                int row = inGameHintModel.InGameUIMaskModel.cellPosRows[i];
                arrow.SetActive(true);
                extraArrows.Add(GameObject.Instantiate(arrow));
                ArrowHintPointer p = extraArrows[extraArrows.Count - 1].GetComponent<ArrowHintPointer>();
                p.gameObject.SetActive(true);
                p.transform.localScale = Vector3.one * 0.1f;
                p.isUi = true;
                p.RightArrow = true;
                p.ShowClick(grid[column, row].transform.position, false);
            }
        }

        private void OnBoostActivate(Boost obj)
        {
            // Unsubscribing first keeps a second activation from starting another close.
            inGameCycleController.BoostController.activateBoostEventHandler -= OnBoostActivate;
            StartCoroutine(WaitAndClose());
        }

        public override void Hide()
        {
            if (isHidden) return;

            isHidden = true;

            if (buttonsToDisable != null)
            {
                EnableButton(buttonsToDisable);
            }

            // Only the clones are destroyed; the hintArrow template stays under this blob.
            if (extraArrows != null)
            {
                for (int i = 0; i < extraArrows.Count; i++)
                {
                    Destroy(extraArrows[i]);
                }
                extraArrows = null;
            }

            base.Hide();
        }

        public override void Destroy()
        {
            // Releases only what Init locked, using the same flags.
            if (_lockGrid)
            {
                unlockCellPostions();
            }

            if (_lockSkills)
            {
                unlockSkills();
            }

            base.Destroy();
        }

        protected override void Awake()
        {
            base.Awake();
            AbstractGEManager mgr = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            // mManager supplies the ResourceModel list that lockSkills reads.
            mManager = (CommonGEModelManager) mgr.getModelManager();
        }
        private void OnFinishStep(AbstractInGameCycleController.UserIntervention intervention)
        {
            StartCoroutine(WaitAndClose());
        }

        public override void Close()
        {
            // Closing a hint that unlocked any cells also marks it as skipped, the same as the
            // skip button does.
            if (_unlockedCellPosRows.Length > 0)
            {
                IsSkipTutorial = true;
            }

            StartCoroutine(WaitAndClose());
        }

        private IEnumerator WaitAndClose()
        {
            // Waits for WaitAndDisplay to finish, so a close requested during that wait does not
            // hide the popup before it was shown. Both handlers are then removed whichever one was
            // added; removing a delegate that was never added changes nothing.
            while (!isDisplayComplete)
            {
                yield return null;
            }
            ((BaseInGameCycleController)inGameCycleController).FinishStepEvent -= OnFinishStep;
            if (inGameCycleController.BoostController != null)
            {
                inGameCycleController.BoostController.activateBoostEventHandler -= OnBoostActivate;
            }
            Hide();
            // Turns hints back on after lockCellPositions turned them off.
            inGameCycleController.showHints = true;
        }

        private void lockCellPositions()
        {
            // Starts from every cell in the current sector and removes the unlocked ones, so the
            // locked set is the complement. Pairs are read up to the shorter array, and a pair
            // with no cell only logs a warning. Example: a 9-cell sector with one valid unlocked
            // pair locks 8 cells.
            lockedCellPositions = new HashSet<CellPosition>();
            List<CellPosition> allCellPositions = inGameCycleController.Grid.currentSector.allCellPositionList;
            inGameCycleController.showHints = false;
            for (int i = allCellPositions.Count - 1; i >= 0; i--)
            {
                lockedCellPositions.Add(allCellPositions[i]);
            }

            for (int i = 0;
                i < Mathf.Min(_unlockedCellPosColumns.Length, _unlockedCellPosRows.Length);
                i++)
            {
                int column   = _unlockedCellPosColumns[i];
                int row      = _unlockedCellPosRows[i];

                CellPosition cellPos = inGameCycleController.Grid.GlobalGetCellPositionForced(column, row);
                
                if (cellPos != null)
                {
                    lockedCellPositions.Remove(cellPos);
                }
                else
                {
                    Debug.LogWarning(string.Format("cellPos c:{0} r:{1} is null!", column, row));
                }
            }

            inGameCycleController.GridInputController.lockConcreteCellPositions(lockedCellPositions);
        }

        IEnumerator WaitForHint(){
            while(inGameCycleController.IsSomethingHappening())
                yield return null;
        }

        private void unlockCellPostions()
        {
            // Skips unlocking when the controller or its GridInputController is null.
            if (inGameCycleController != null && inGameCycleController.GridInputController != null)
            {
                inGameCycleController.GridInputController.unlockConcreteCellPositions(lockedCellPositions);
            }
        }

        private void lockSkills()
        {
            // Same pattern as lockCellPositions: every ResourceModel is locked, then each named
            // unlocked skill is removed; an unknown name only logs a warning.
            lockedSkills = new HashSet<ResourceModel>();
            List<GEModel> boostModels = new List<GEModel>(mManager.getModels(typeof(ResourceModel)));
            for (int i = 0; i < boostModels.Count; i++)
            {
                lockedSkills.Add((ResourceModel) boostModels[i]);
            }

            for (int i = 0; i < _unlockedSkillNames.Length; i++)
            {
                string skillName = _unlockedSkillNames[i];
                GEModel skillModel = mManager.getModelByName(typeof(ResourceModel), skillName);
                if (skillModel != null)
                {
                    lockedSkills.Remove(skillModel as ResourceModel);
                }
                else
                {
                    Debug.LogWarning(string.Format("skill name:{0} is null!", skillName));
                }
            }

            inGameCycleController.BoostController.lockSkill(lockedSkills);
        }

        public void SetSkipable(bool value){
            if (skipBtn != null)
            {
                skipBtn.gameObject.SetActive(value);
            }
        }

        private void unlockSkills()
        {
            if (inGameCycleController != null && inGameCycleController.BoostController != null)
            {
                inGameCycleController.BoostController.unlockSkill(lockedSkills);
            }
        }

        private void DisableButton(UIButton[] buttons)
        {
            // Null entries in the array are skipped; EnableButton undoes this in Hide.
            foreach (UIButton button in buttons)
            {
                if (button == null)
                {
                    continue;
                }

                button.isEnabled = false;
            }
        }

        private void EnableButton(UIButton[] buttons)
        {
            foreach (UIButton button in buttons)
            {
                if (button == null)
                {
                    continue;
                }

                button.isEnabled = true;
            }
        }

        private void OnOkBtnClick()
        {
            Close();
        }

        private void OnSkipBtnClick(){
            // Set before Close so IsSkipTutorial reads true whatever cells the hint unlocked.
            IsSkipTutorial = true;
            Close();
        }

        public override void Display()
        {
            // Reset before the coroutine starts so any WaitAndClose already waiting keeps waiting
            // until this display finishes.
            isDisplayComplete = false;
            StartCoroutine(WaitAndDisplay());
        }

        protected bool isDisplayComplete = false;
        private List<GameObject> extraArrows;

        protected virtual IEnumerator WaitAndDisplay()
        {
            // Checks the controller every frame and shows nothing while something is still
            // happening on the board.
            BaseInGameCycleController ingame = (BaseInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
            while (ingame.IsSomethingHappening())
                yield return null;
            // Set before the children return and base.Display runs; a pending WaitAndClose checks
            // it on its next frame.
            isDisplayComplete = true;
            for (int i = 0; i < transform.childCount; i++){
                if (prevActive != null && prevActive.Contains(transform.GetChild(i).gameObject))
                {
                    transform.GetChild(i).gameObject.SetActive(true);
                }
            }
            if (okBtn != null)
            {
                // The ok button is visible only when the model asks for ShowNextButton.
                okBtn.gameObject.SetActive(inGameHintModel.ShowNextButton);
            }
            AfterDisplay();
        }

        /// <summary>
        /// Subclasses can override this to delay or replace the final base.Display call.
        /// </summary>
        protected virtual void AfterDisplay()
        {
            base.Display();
        }
    }
}
