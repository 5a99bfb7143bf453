/*
 * Sizes, rotates and centres a bear cell's sprite from the model's width and height, and gives
 * horizontal bears a separate death animation. setModel picks a scale from the footprint area,
 * turns bears that are wider than tall by -90 degrees and shifts the view to the centre of the
 * footprint. On destruction a horizontal bear, when its animator supports it, detaches from the
 * cell, rotates its sprite back upright and only then fires the animator's destroy trigger.
 */
using System;
using Assets.Scripts.inGame.grid;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Assets.scripts.inGame.gridElement.cells.view {
	public class BearCellView : CellView {

        [SerializeField]
        private GameObject spriteObject;
        public float alternateDeathRotationDuration;
        public AnimationCurve alternateDeathRotationCurve;
        public float flyingScaleTo;
        public AnimationCurve flyingScaleCurve;
        /// <summary>
        /// Areas that setSprite matches against width * height; a 2 by 4 bear has area 8 and gets
        /// scale 0.5.
        /// </summary>
        public const int SMALL_BEAR_SIZE = 2;
        public const int MID_BEAR_SIZE = 8;
        public const int BIG_BEAR_SIZE = 18;
        public const int VERY_BIG_BEAR_SIZE = 32;

        private float concreteScale;

        public override void setModel( Cell cell ) {
            base.setModel( cell );
            setSprite( cell as BearCell );
            isAlternativeDeath = true;
        }

        public override float fly() {
            float _validDuration = base.fly();
            // The sprite's scale tween runs for the same duration as the base flight, so both
            // finish together.
            LeanTween.scale( spriteObject, new Vector3( flyingScaleTo, flyingScaleTo, 1f ), _validDuration ).setEase( flyingScaleCurve );
            return _validDuration;
        }

        protected override void onDestroy( Cell _cell ) {
            BearCellModel bearModel = cell.cellModel as BearCellModel;
            cachedModel = bearModel;
            // Only bears wider than tall were rotated in setSprite, so only they take the
            // rotate-back path, and only when the animator exposes the isAlternativeDeath
            // parameter.
            if ( bearModel.width > bearModel.height &&
            animator != null && availableAnimatorParams.Contains("isAlternativeDeath")) {
                unsubscribeOnModelEvents();
                // The view moves under the explosions storage, onto layer 0 and the flyingTarget
                // sorting layer, and cell is cleared below, so the animation plays detached from
                // the cell.
                base.transform.parent = CellView.ingameCycleController.ExplosionsStorage;
                GameObjectUtils.MoveToLayer( base.transform, 0 );
                SpriteRendererSet spriteRendererSet = base.GetComponent<SpriteRendererSet>();
                if ( spriteRendererSet != null ) {
                    spriteRendererSet.setSortingLayer( "flyingTarget" );
                }
                LeanTween.rotate( spriteObject, Vector3.zero, alternateDeathRotationDuration ).setEase( alternateDeathRotationCurve ).setOnComplete( OnAlternateDeathRotationCompleted );
                CellView.ingameCycleController.ConfirmActivityFor( alternateDeathRotationDuration );
                if ( SoundsProvider != null && SoundsProvider.SoundOnStartFly != null ) {
                    SoundsProvider.SoundOnStartFly.Play();
                }
                cell = null;
            } else {
                base.onDestroy( _cell );
            }
        }

        private void OnAlternateDeathRotationCompleted() {
            // Runs after the rotation ends: sets the flag, reports another 0.5 s of activity and
            // fires the destroy trigger.
            animator.SetBool( "isAlternativeDeath", isAlternativeDeath );
            CellView.ingameCycleController.ConfirmActivityFor( 0.5f );
            animator.SetTrigger( "destroy" );
        }

        private void setSprite( BearCell cell ) {
            BearCellModel cellModel = cell.cellModel as BearCellModel;
            int width = cellModel.width;
            int height = cellModel.height;
            int cArea = width * height;
            switch ( cArea ) {
                case SMALL_BEAR_SIZE:
                    concreteScale = 0.25f;
                    break;
                case MID_BEAR_SIZE:
                    concreteScale = 0.5f;
                    break;
                case BIG_BEAR_SIZE:
                    concreteScale = 0.75f;
                    break;
                case VERY_BIG_BEAR_SIZE:
                    concreteScale = 1f;
                    break;
                // Any other area logs a warning and falls back to the smallest scale.
                default:
                    concreteScale = 0.25f;
                    Debug.LogWarningFormat( "BearCell with unexpected size: {0}", cArea );
                    break;

            }
            spriteObject.transform.eulerAngles = new Vector3( 0f, 0f, ( width > height ) ? -90f : 0f );
            spriteObject.transform.localScale = new Vector3( concreteScale, concreteScale, concreteScale );
            gameObject.transform.position += calculateCenterPos( width, height );
        }

        private Vector3 calculateCenterPos( int width, int height ) {
            InGameGrid grid = SceneComponentProvider.GetComponent( typeof( InGameGrid ) ) as InGameGrid;
            // Offset from the anchor cell to the footprint centre: width 2, height 4 and cells 1
            // unit wide give (0.5, -1.5); y is negative because later rows lie at lower y.
            float x = (width - 1) * grid.cellWidth / 2f;
            float y = (-(height - 1)) * grid.cellHeight / 2f;
            return new Vector3( x, y );
        }
    }
}
