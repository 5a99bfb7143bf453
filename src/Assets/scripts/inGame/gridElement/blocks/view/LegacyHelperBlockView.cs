/*
 * Animates a helper block that flies across the grid once its model raises CanDoFlyEvent. The
 * animation is a chain of LeanTween moves and Z rotations, and each tween's onComplete starts the
 * next step. When a combo cell is set, the helper carries the combo block to the target cell.
 * Otherwise it flies to the target and then damages it, carries the target block to its
 * alternative-death position, or only applies sub-damage. Every branch ends by flying to
 * somewhereOutside and destroying the model through DestroyHelperBlockProxy. Before each timed
 * step, ConfirmActivity tells the shuffle cycle controller how long the view will stay busy.
 */
using System;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.Sounds;
using UnityEngine;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils.singletone;

namespace Assets.scripts.inGame.gridElement.blocks.view {
    public class LegacyHelperBlockView : BlockView {
        /// <summary>
        /// Beam Animator. Its GameObject is switched on when a block is grabbed or damaged, and
        /// IsAllow drives its "start" and "close" bools.
        /// </summary>
        [Header("Power Object"), Tooltip("Анимашка \"луча\""), SerializeField]
        Animator _power;        //активация анимашки "луча"

        /// <summary>
        /// Model cast in setModel. Every flight decision reads its TargetCell, CellWithComboBlock,
        /// ComboBlock and TargetBlock.
        /// </summary>
        LegacyHelperBlock helperBlock;
        HelperSounds _helperSounds;

        /// <summary>
        /// _src and _dst hold the start and the raised end of the normal flight. Later steps of
        /// that chain reuse them to pick rotation signs and the start of the carry path.
        /// </summary>
        Vector3 _dst;
        Vector3 _src;
        /// <summary>
        /// Where a taken target block is carried: the AlternativeDeathDstPos of that block.
        /// </summary>
        Vector3 _targetVector;
        
        /// <summary>
        /// Fixed point that every branch flies to before the model is destroyed. Exit durations
        /// scale with the distance to it.
        /// </summary>
        Vector3 somewhereOutside = new Vector3(-6.2f, 3.2f);
        /// <summary>
        /// Vertical offset above a cell's position at which the helper hovers; a cell at y = 1.0
        /// gives a hover height of 1.38.
        /// </summary>
        protected float highHelperBlock = 0.38f;

        /// <summary>
        /// While flying, sprites on the "blocks" sorting layer are moved to "flyingTarget", and
        /// destroySelf moves them back.
        /// </summary>
        const string IDLE_SPRITE_LAYER = "blocks";
        const string ACTIVE_SPRITE_LAYER = "flyingTarget";
        /// <summary>
        /// Padding added to each duration reported through ConfirmActivity, so the controller's
        /// busy window outlasts the tween.
        /// </summary>
        const float CONFIRM_ACTIVITY_ADD_AMOUNT = 0.2f;
        const float ALT_START_MOVE_DURATION = 0.5f;
        const float POWER_ON_ROTATE_DURATION = 0.7f;
        const float POWER_ON_ROTATE_AMOUNT = 0f;
        const float STOP_NEAR_TARGET_ROTATE_DURATION = 0.2f;
        const float STOP_NEAR_TARGET_ROTATE_AMOUNT = 5f;
        const float STOP_NEAR_TARGET_ROTATE_BACK_DURATION = 0.2f;
        const float STOP_NEAR_TARGET_ROTATE_BACK_AMOUNT = 0f;
        const float POWER_OFF_ROTATE_DURATION = 0.4f;
        const float POWER_OFF_ROTATE_AMOUNT = 0f;
        /// <summary>
        /// Constants ending in _MULT turn a flight distance in world units into seconds, so longer
        /// flights take longer; 3 units times 0.33333334 gives about 1 second.
        /// </summary>
        const float ALT_FLY_TO_TARGET_MOVE_DURATION_MULT = 0.33333334f;
        const float ALT_FLY_TO_TARGET_ROTATE_DURATION_MULT = 0.11111111f;
        const float ALT_FLY_TO_TARGET_ROTATE_AMOUNT = 20f;
        const float ALT_FLY_TO_TARGET_ROTATE_BACK_AMOUNT = 10f;
        const float START_NORMAL_FLY_TO_TARGET_MOVE_MULT = 0.33333334f;
        const float START_NORMAL_FLY_TO_TARGET_ROTATE_DURATION_MULT = 0.11111111f;
        const float START_NORMAL_FLY_TO_TARGET_ROTATE_AMOUNT = 20f;
        const float START_NORMAL_FLY_TO_TARGET_ROTATE_BACK_AMOUNT = 10f;
        const float FLOWN_TO_TARGET_ROTATE_AMOUNT = 5f;
        const float FLOWN_TO_TARGET_ROTATE_DURATION = 0.2f;
        const float STOP_ON_TARGET_ROTATE_AMOUNT = 0f;
        const float STOP_ON_TARGET_ROTATE_DURATION = 0.2f;
        const float TAKE_TARGET_SCALE_AMOUNT = 1.1f;
        const float TAKE_TARGET_SCALE_DURATION = 0.2f;
        const float TAKE_TARGET_SCALE_DELAY = 0.2f;
        const float FLOWN_TO_TARGET_PANEL_ROTATE_AMOUNT = 20f;
        const float FLOWN_TO_TARGET_PANEL_ROTATE_BACK_AMOUNT = -10f;
        const float FLOWN_TO_TARGET_PANEL_ROTATE_DURATION = 0.2f;
        const float FLOWN_TO_TARGET_PANEL_ROTATE_BACK_DURATION = 0.2f;
        const float FLOWN_TO_TARGET_PANEL_ROTATE_BACK_DELAY_MULT = 0.75f;
        const float FLOWN_TO_TARGET_PANEL_MOVE_DURATION_MULT = 0.30f;
        const float STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_AMOUNT = 5f;
        const float STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_DURATION = 0.2f;
        const float STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_BACK_DURATION = 0.2f;
        const float STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_BACK_AMOUNT = 0f;
        const float STAY_NEAR_TARGET_PANEL_SCALE_AMOUNT = 1f;
        const float STAY_NEAR_TARGET_PANEL_SCALE_DURATION = 0.2f;
        const float STAY_NEAR_TARGET_PANEL_SCALE_DELAY = 0.2f;

        const float DAMAGE_TARGET_ROTATE_AMOUNT = 0f;
        const float DAMAGE_TARGET_ROTATE_DURATION = 0.35f;
        const float POWER_ROTATION_AMOUNT = 0f;
        const float POWER_ROTATION_DURATION = 0.2f;
        const float COMPLETE_ALT_FLY_ROTATE_AMOUNT = 20f;
        const float COMPLETE_ALT_FLY_ROTATE_DURATION_MULT = 0.083333336f;
        const float COMPLETE_ALT_FLY_MOVE_DURATION_MULT = 0.125f;
        const float COMPLETE_FLY_DURATION = 0.5f;

        /// <summary>
        /// Looks up the controller on every access. The as-cast yields null when no matching
        /// component is found, and ConfirmActivity then notifies nobody.
        /// </summary>
        private BaseInGameCycleController ingameCycleController {
            get {
                return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as BaseInGameCycleController;
            }
        }

        /// <summary>
        /// Both fields are set before base.setModel, so they are ready if the base class reaches
        /// subscribeOnModelEvents from there. The direct cast of SoundsProvider throws if a
        /// different sounds type is supplied.
        /// </summary>
        public override void setModel(Block block) {
            helperBlock = (LegacyHelperBlock)block;
            _helperSounds = (HelperSounds) SoundsProvider;
            base.setModel(block);
        }

        /// <summary>
        /// Puts sprites back on the idle layer and stops helper sounds. The finally block makes
        /// sure base.destroySelf still runs if stopping the sounds throws.
        /// </summary>
        public override void destroySelf() {
            ChangeSpritesLayers(ACTIVE_SPRITE_LAYER, IDLE_SPRITE_LAYER);
            try {
                if (_helperSounds != null)
                    _helperSounds.StopAllSoundsInGroup();
            }
            finally {
                base.destroySelf();
            }
        }

        protected override void subscribeOnModelEvents() {
            base.subscribeOnModelEvents();
            helperBlock.CanDoFlyEvent += OnCanDoFlyEvent;
        }

        /// <summary>
        /// Detaches from the model's event before the base teardown, mirroring the order used in
        /// subscribeOnModelEvents.
        /// </summary>
        protected override void unsubscribeOnModelEvents() {
            helperBlock.CanDoFlyEvent -= OnCanDoFlyEvent;
            base.unsubscribeOnModelEvents();
        }

        #region Audited

        /// <summary>
        /// Entry point of every flight; the argument is ignored and the cached helperBlock is read
        /// instead. A missing target cell or transform destroys the helper at once, with no
        /// animation. Otherwise sprites move to the active layer, and the combo chain runs when
        /// CellWithComboBlock is set, else the normal flight.
        /// </summary>
        protected void OnCanDoFlyEvent(LegacyHelperBlock whatever)
        {
            if ((helperBlock.TargetCell != null) && (helperBlock.TargetCell.transform != null))
            {
                ChangeSpritesLayers(IDLE_SPRITE_LAYER, ACTIVE_SPRITE_LAYER);
                if (_helperSounds != null)
                    SendSoundEvent(_helperSounds.SoundOnStartFlying);
                if (helperBlock.CellWithComboBlock != null)
                {
                    AltAnimationStart();
                    return;
                }
                StartNormalFlyToTarget();
            }
            else
            {
                DestroyHelperBlockProxy();
            }
        }

        /// <summary>
        /// Last step of every chain: deinitialises the model, then destroys it with false passed to
        /// destroySelf.
        /// </summary>
        protected void DestroyHelperBlockProxy() {
            helperBlock.Deinit();
            helperBlock.destroySelf(false);
        }

        /// <summary>
        /// First step of the combo chain: rises to highHelperBlock above the combo cell in 0.5 s,
        /// then continues with OnPowerOn.
        /// </summary>
        void AltAnimationStart() {
            if (_helperSounds != null)
                SendSoundEvent(_helperSounds.SoundWhileFlying);

            ConfirmActivity(ALT_START_MOVE_DURATION);
            Vector3 dst = new Vector3(helperBlock.CellWithComboBlock.transform.position.x, helperBlock.CellWithComboBlock.transform.position.y + highHelperBlock);
            LeanTween.move(gameObject, dst, ALT_START_MOVE_DURATION).onComplete = OnPowerOn;
        }

        /// <summary>
        /// Over the combo cell: stops the flight sounds, switches the beam on and starts it, then
        /// rotates to 0 degrees over 0.7 s before carrying the combo block.
        /// </summary>
        void OnPowerOn() {
            if (_helperSounds != null) {
                _helperSounds.StopAllSoundsInGroup();
                SendSoundEvent(_helperSounds.SoundOnGrab);
            }

            ConfirmActivity(POWER_ON_ROTATE_DURATION);
            _power.gameObject.SetActive(true); //старт анимации "луча"
            IsAllow(true);
            LeanTween.rotateZ(gameObject, POWER_ON_ROTATE_AMOUNT, POWER_ON_ROTATE_DURATION).onComplete = AltFlyToTarget;
        }

        /// <summary>
        /// After arriving above the target, wobbles to 5 degrees and back to 0. The second tween is
        /// delayed by the first one's duration, and its completion turns the beam off.
        /// </summary>
        void OnStopRotateNearTarget() {
            if (_helperSounds != null) {
                _helperSounds.StopAllSoundsInGroup();
            }

            ConfirmActivity(POWER_OFF_ROTATE_DURATION);
            LeanTween.rotateZ(gameObject, STOP_NEAR_TARGET_ROTATE_AMOUNT, STOP_NEAR_TARGET_ROTATE_DURATION);
            LeanTween.rotateZ(gameObject, STOP_NEAR_TARGET_ROTATE_BACK_AMOUNT, STOP_NEAR_TARGET_ROTATE_BACK_DURATION).
                setDelay(STOP_NEAR_TARGET_ROTATE_DURATION).onComplete = OnPowerOff;
        }

        /// <summary>
        /// Sets the beam to close and levels the rotation; OnCompleteSAltFly then releases the
        /// combo block.
        /// </summary>
        void OnPowerOff() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundOnDrop);
            }

            ConfirmActivity(POWER_OFF_ROTATE_DURATION);
            IsAllow(false);
            LeanTween.rotateZ(gameObject, POWER_OFF_ROTATE_AMOUNT, POWER_OFF_ROTATE_DURATION).onComplete = OnCompleteSAltFly;
        }

        /// <summary>
        /// Pops the combo block out of its cell and parents it to the helper so it moves along. If
        /// popping leaves no ComboBlock, the chain skips straight to OnCompleteFly.
        /// </summary>
        void AltFlyToTarget() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundWhileFlying);
            }

            helperBlock.PopComboBlockOutOfCell();
            if (helperBlock.ComboBlock == null) {
                OnCompleteFly();
                return;
            }
            Vector3 src = helperBlock.CellWithComboBlock.transform.position;
            Vector3 srcAbove = new Vector3(src.x, src.y + highHelperBlock);
            Vector3 dst = helperBlock.TargetCell.transform.position;
            Vector3 dstAbove = new Vector3(dst.x, dst.y + highHelperBlock);

            helperBlock.ComboBlock.transform.parent = transform;

            // The path runs from above the combo cell to above the target cell, through the two
            // control points from BezierVectors.
            Vector3 cp1, cp2;
            BezierVectors(srcAbove, dstAbove, out cp1, out cp2);

            // Move and tilt times scale with distance. For dist = 3 the move takes 1 s and each
            // tilt about 0.33 s, with the second tilt starting when the first ends.
            float dist = Vector3.Distance(srcAbove, dstAbove);
            ConfirmActivity(dist * ALT_FLY_TO_TARGET_MOVE_DURATION_MULT);
            LeanTween.move(gameObject, new Vector3[] { srcAbove, cp2, cp1, dstAbove }, dist * ALT_FLY_TO_TARGET_MOVE_DURATION_MULT).setOrientToPath(false).setEase(LeanTweenType.easeInOutCirc).onComplete = OnStopRotateNearTarget;

            // Tilt direction depends on whether the flight goes left (srcAbove.x > dstAbove.x).
            // Going left tilts to 20 then -10 degrees; going right tilts to -20 then 10.
            var rotateStep1 = srcAbove.x > dstAbove.x ? ALT_FLY_TO_TARGET_ROTATE_AMOUNT : -ALT_FLY_TO_TARGET_ROTATE_AMOUNT;
            var rotateStep2 = srcAbove.x > dstAbove.x ? FLOWN_TO_TARGET_PANEL_ROTATE_BACK_AMOUNT : ALT_FLY_TO_TARGET_ROTATE_BACK_AMOUNT;

            LeanTween.rotateZ(gameObject, rotateStep1, dist * ALT_FLY_TO_TARGET_ROTATE_DURATION_MULT);
            LeanTween.rotateZ(gameObject, rotateStep2, dist * ALT_FLY_TO_TARGET_ROTATE_DURATION_MULT).
                setDelay(dist * ALT_FLY_TO_TARGET_ROTATE_DURATION_MULT);
        }

        /// <summary>
        /// Start of the normal chain: flies from the current position to highHelperBlock above the
        /// target cell, keeping the current z. Both ends are stored in _src and _dst for later
        /// steps.
        /// </summary>
        void StartNormalFlyToTarget() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundWhileFlying);
            }

            _src = transform.position;
            _dst = helperBlock.TargetCell.transform.position;
            _dst.Set(_dst.x, _dst.y + highHelperBlock, _src.z);

            Vector3 cp1, cp2;
            BezierVectors(_src, _dst, out cp1, out cp2);

            float dist = Vector3.Distance(_src, _dst);
            ConfirmActivity(dist * START_NORMAL_FLY_TO_TARGET_MOVE_MULT);
            LeanTween.move(gameObject, new Vector3[] { _src, cp2, cp1, _dst }, dist * START_NORMAL_FLY_TO_TARGET_MOVE_MULT).setOrientToPath(false).setEase(LeanTweenType.easeInOutCirc).onComplete = OnFlownToTarget;

            // Tilt signs in this chain: flying left gives -20 then 10 degrees, flying right gives
            // 20 then -10.
            var rotateStep1 = _src.x > _dst.x ? -ALT_FLY_TO_TARGET_ROTATE_AMOUNT : ALT_FLY_TO_TARGET_ROTATE_AMOUNT;
            var rotateStep2 = _src.x > _dst.x ? ALT_FLY_TO_TARGET_ROTATE_BACK_AMOUNT : FLOWN_TO_TARGET_PANEL_ROTATE_BACK_AMOUNT;

            LeanTween.rotateZ(gameObject, rotateStep1, dist * START_NORMAL_FLY_TO_TARGET_ROTATE_DURATION_MULT);
            LeanTween.rotateZ(gameObject, rotateStep2, dist * START_NORMAL_FLY_TO_TARGET_ROTATE_DURATION_MULT).
                setDelay(dist * START_NORMAL_FLY_TO_TARGET_ROTATE_DURATION_MULT);
        }

        /// <summary>
        /// Stops the flight sounds and tilts 5 degrees, negative when the flight went left, then
        /// StopOnTarget levels it out.
        /// </summary>
        void OnFlownToTarget() {
            if (_helperSounds != null) {
                _helperSounds.StopAllSoundsInGroup();
            }

            ConfirmActivity(FLOWN_TO_TARGET_ROTATE_DURATION);
            var rotateStep1 = _src.x > _dst.x ? -FLOWN_TO_TARGET_ROTATE_AMOUNT : FLOWN_TO_TARGET_ROTATE_AMOUNT;
            LeanTween.rotateZ(gameObject, rotateStep1, FLOWN_TO_TARGET_ROTATE_DURATION).onComplete = StopOnTarget;
        }

        void StopOnTarget() {
            ConfirmActivity(STOP_ON_TARGET_ROTATE_DURATION);
            LeanTween.rotateZ(gameObject, STOP_ON_TARGET_ROTATE_AMOUNT, STOP_ON_TARGET_ROTATE_DURATION).onComplete = TakeTarget;
        }

        void TakeTarget() {
            if (_helperSounds != null)
                SendSoundEvent(_helperSounds.SoundOnGrab);

            // With no dynamic block in the target cell there is nothing to grab, so the helper
            // finishes through OnCompleteFly.
            if ((helperBlock.TargetCell == null) || (helperBlock.TargetCell.cell == null) || 
                (helperBlock.TargetCell.cell.block == null) || (!helperBlock.TargetCell.cell.block.@dynamic)) {
                _targetVector = _dst;
                OnCompleteFly();
                return;
            }
            // Blocks without alternative death are damaged in place instead of carried.
            if (!helperBlock.TargetCell.cell.block.view.IsAlternativeDeath) {
                OnDamageTarget();
                return;
            }
            // Otherwise the target block is taken out of its cell and parented to the helper. It
            // is drawn one depth step higher and scaled to 1.1 after a 0.2 s delay before being
            // carried.
            _targetVector = helperBlock.TargetCell.cell.block.view.AlternativeDeathDstPos;
            helperBlock.PopTargetBlockOutOfCell();
            helperBlock.TargetBlock.transform.parent = transform;

            _power.gameObject.SetActive(true);  //старт анимации "луча"

            helperBlock.TargetBlock.view.ChangeViewDepth(1);
            ConfirmActivity(POWER_OFF_ROTATE_DURATION);
            LeanTween.scale(helperBlock.TargetBlock.gameObject, new Vector3(TAKE_TARGET_SCALE_AMOUNT, TAKE_TARGET_SCALE_AMOUNT), TAKE_TARGET_SCALE_DURATION).
                setDelay(TAKE_TARGET_SCALE_DELAY).onComplete = OnFlownToTargetPanel;
        }

        /// <summary>
        /// Carries the taken block from _dst to highHelperBlock above _targetVector along a curve.
        /// </summary>
        void OnFlownToTargetPanel() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundWhileFlying);
            }
            
            Vector3 src = new Vector3(_dst.x, _dst.y - highHelperBlock);
            Vector3 srcA = new Vector3(_targetVector.x, _targetVector.y + highHelperBlock);

            Vector3 src_cp1, src_cp2, dst_cp1, dst_cp2;
            BezierVectors(src, _targetVector, out src_cp1, out src_cp2);
            BezierVectors(_dst, srcA, out dst_cp1, out dst_cp2);

            // Duration is 0.3 s per unit. For dist = 5 the move takes 1.5 s, and the back tilt to
            // -10 degrees starts at 75% of that, 1.125 s.
            float dist = Vector3.Distance(_targetVector, _dst);
            float moveDuration = dist * FLOWN_TO_TARGET_PANEL_MOVE_DURATION_MULT;

            LeanTween.rotateZ(gameObject, FLOWN_TO_TARGET_PANEL_ROTATE_AMOUNT, FLOWN_TO_TARGET_PANEL_ROTATE_DURATION);
            LeanTween.rotateZ(gameObject, FLOWN_TO_TARGET_PANEL_ROTATE_BACK_AMOUNT, FLOWN_TO_TARGET_PANEL_ROTATE_BACK_DURATION).
                setDelay(moveDuration * FLOWN_TO_TARGET_PANEL_ROTATE_BACK_DELAY_MULT);

            helperBlock.TargetBlock.transform.parent = transform;

            ConfirmActivity(moveDuration);
            LeanTween.move(gameObject, new Vector3[] { _dst, dst_cp2, dst_cp1, srcA }, moveDuration).onComplete = OnStopRotateNearTargetPanel;
        }

        /// <summary>
        /// On arrival near the destination, wobbles to 5 degrees and back to 0, then continues with
        /// OnStayNearTargetPanel.
        /// </summary>
        void OnStopRotateNearTargetPanel() {
            ConfirmActivity(POWER_OFF_ROTATE_DURATION);
            LeanTween.rotateZ(gameObject, STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_AMOUNT, STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_DURATION);
            LeanTween.rotateZ(gameObject, STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_BACK_AMOUNT, STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_BACK_DURATION).
                setDelay(STOP_ROTATE_NEAR_TARGET_PANEL_ROTATE_DURATION).onComplete = OnStayNearTargetPanel;
        }

        /// <summary>
        /// Sets the beam to close and scales the carried block back to 1 after 0.2 s. OnCompleteFly
        /// then returns the block to the target cell's hierarchy.
        /// </summary>
        void OnStayNearTargetPanel() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundOnDrop);
            }

            IsAllow(false);
            ConfirmActivity(POWER_OFF_ROTATE_DURATION);
            LeanTween.scale(helperBlock.TargetBlock.gameObject, new Vector3(1, 1, 1f), STAY_NEAR_TARGET_PANEL_SCALE_DURATION).
                setDelay(STAY_NEAR_TARGET_PANEL_SCALE_DELAY).onComplete = OnCompleteFly;
        }

        /// <summary>
        /// Damage branch: the beam is switched on and started, DoSubDamage is applied at once, and
        /// OnPower follows a 0.35 s rotation.
        /// </summary>
        void OnDamageTarget() {
            _power.gameObject.SetActive(true);  //старт анимации "луча"
            IsAllow(true);
            ConfirmActivity(DAMAGE_TARGET_ROTATE_DURATION);
            helperBlock.DoSubDamage();
            LeanTween.rotateZ(gameObject, DAMAGE_TARGET_ROTATE_AMOUNT, DAMAGE_TARGET_ROTATE_DURATION).onComplete = OnPower;
        }

        /// <summary>
        /// Sets the beam to close, and after a 0.2 s rotation leaves through OnCompleteAltFly.
        /// </summary>
        void OnPower() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundOnStartFlying);
            }

            IsAllow(false);
            ConfirmActivity(POWER_ROTATION_DURATION);
            LeanTween.rotateZ(gameObject, POWER_ROTATION_AMOUNT, POWER_ROTATION_DURATION).onComplete = OnCompleteAltFly;
        }

        /// <summary>
        /// End of the combo chain: the combo block is reparented to the target cell so it stays
        /// behind. The helper tilts 20 degrees and applies DoSubDamage when that tilt ends, while
        /// it flies to somewhereOutside and is destroyed.
        /// </summary>
        void OnCompleteSAltFly() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundWhileFlying);
            }

            if (helperBlock.ComboBlock != null) {
                helperBlock.ComboBlock.transform.parent = helperBlock.TargetCell.transform;
            }
            // Both durations scale with the distance to somewhereOutside; 8 units gives a 1 s move
            // and a tilt of about 0.67 s.
            var dist = Vector3.Distance(somewhereOutside, gameObject.transform.position);
            ConfirmActivity(dist * COMPLETE_ALT_FLY_MOVE_DURATION_MULT);
            LeanTween.rotateZ(gameObject, COMPLETE_ALT_FLY_ROTATE_AMOUNT, dist * COMPLETE_ALT_FLY_ROTATE_DURATION_MULT).onComplete = helperBlock.DoSubDamage;
            LeanTween.move(gameObject, somewhereOutside, dist * COMPLETE_ALT_FLY_MOVE_DURATION_MULT).onComplete = DestroyHelperBlockProxy;
        }

        /// <summary>
        /// Exit after damaging. ConfirmActivity uses the longer of the move and the tilt, which
        /// with these multipliers is the move.
        /// </summary>
        void OnCompleteAltFly() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundWhileFlying);
            }
            Vector3 dst = somewhereOutside;
            float dist = Vector3.Distance(dst, gameObject.transform.position);

            float moveDuration = dist * COMPLETE_ALT_FLY_MOVE_DURATION_MULT;
            float rotateDuration = dist * COMPLETE_ALT_FLY_ROTATE_DURATION_MULT;

            ConfirmActivity(Math.Max(moveDuration, rotateDuration));
            LeanTween.rotateZ(gameObject, COMPLETE_ALT_FLY_ROTATE_AMOUNT, rotateDuration);
            LeanTween.move(gameObject, dst, moveDuration).onComplete = DestroyHelperBlockProxy;
        }

        /// <summary>
        /// Shared ending: a carried target block is handed back to the target cell's transform and
        /// sub-damage is applied. The helper then flies out in a fixed 0.5 s, whatever the
        /// distance.
        /// </summary>
        void OnCompleteFly() {
            if (_helperSounds != null) {
                SendSoundEvent(_helperSounds.SoundWhileFlying);
            }
            if (helperBlock.TargetBlock != null) {
                helperBlock.TargetBlock.transform.parent = helperBlock.TargetCell.transform;
            }
            ConfirmActivity(COMPLETE_FLY_DURATION);
            helperBlock.DoSubDamage();
            LeanTween.move(gameObject, somewhereOutside, COMPLETE_FLY_DURATION).onComplete = DestroyHelperBlockProxy;
        }
        #endregion        


        /// <summary>
        /// Drives the beam Animator: true sets "start" and clears "close", and false does the
        /// reverse.
        /// </summary>
        void IsAllow(bool allow) {
            _power.SetBool("start", allow);
            _power.SetBool("close", !allow);
        }

        /// <summary>
        /// Builds two control points for a curved path. cp1 sits 20% of dx and 60% of dy from src,
        /// and cp2 sits 70% of dx and 20% of dy back from dst. For src (0,0) and dst (2,1), cp1 =
        /// (0.4, 0.6) and cp2 = (0.6, 0.8) in x and y; callers pass them in the order src, cp2,
        /// cp1, dst.
        /// </summary>
        void BezierVectors(Vector3 src, Vector3 dst, out Vector3 cp1, out Vector3 cp2) {
            var v1 = new Vector3(0.2f, 0.6f, 1f);
            var v2 = new Vector3(0.7f, 0.2f, 1f);

            var tmp = dst - src;
            cp1 = new Vector3(tmp.x * v1.x, tmp.y * v1.y, src.z) + src;

            tmp = src - dst;
            cp2 = new Vector3(tmp.x * v2.x, tmp.y * v2.y, src.z) + dst;
        }

        /// <summary>
        /// Reports how long the view stays busy, padded by 0.2 s, so t = 0.5 reports 0.7. Nothing
        /// is reported when no controller is found.
        /// </summary>
        void ConfirmActivity(float t) {
            if (ingameCycleController == null)
                return;
            
            ingameCycleController.ConfirmActivityFor(t + CONFIRM_ACTIVITY_ADD_AMOUNT);
        }

        /// <summary>
        /// Moves only the sprites currently on fromStr to toStr. Sprites on other layers keep
        /// theirs, so repeating the call changes nothing further.
        /// </summary>
        void ChangeSpritesLayers(string fromStr, string toStr) {
            var sprites = GetComponentsInChildren(typeof(SpriteRenderer));
            if (sprites == null)
                return;
            for (int i = 0; i < sprites.Length; i++) {
                SpriteRenderer sprite = (SpriteRenderer)sprites[i];
                if (sprite.sortingLayerName != fromStr) continue;
                sprite.sortingLayerName = toStr;
            }
        }
    }
}
