/*
 * Runs a line explosion. Each configured object is lined up with the explosion centre and tweened
 * outward along its direction until it is off screen, with its trail effects enabled for the
 * flight. Setup runs in a coroutine started from onBusy. Each trail reports its fade through
 * FadeCompleted, and each report disables that trail. Once no trail in any object is still
 * enabled, the view calls onReadyToRelease.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// View для взрыва линии
/// </summary>
public class LineExplosionView : BlockExplosionView {
    [Header("Line animation fields")]
    public TrailAnimationObject[] _trailObjects;                        // массив анимированных объектов
    public float _tweenTime;                                            // время перемещения объектов
    public AnimationCurve _tweenCurve;                                  // кривая движения

    public enum Direction { up, down, left, right };                    // направления движения

    [System.Serializable]
    public struct TrailAnimationObject {
        public GameObject targetObject;                                 // объект для перемещения
        public TrailReusable[] trails;                                  // массив эффектов трейла, связанного с объектом
        public float delay;                                             // задержка перед перемещением
        public Direction direction;                                     // направление движения объекта
    }

    protected Camera _camera;

    /// <summary>
    /// Caches the main camera on the first enable, and later enables reuse it. The camera maps
    /// screen edges into world space during setup.
    /// </summary>
    protected void OnEnable() {
        if (_camera == null) {
            _camera = Camera.main;
        }
    }

    /// <summary>
    /// Метод вызывается при запуске View.
    /// </summary>
    protected override void onBusy() {
        base.onBusy();
        StartCoroutine(SetUpTweenParams());
    }

    /// <summary>
    /// Метод устанавливает параметры анимации для каждого трейла и его объекта
    /// </summary>
    protected IEnumerator SetUpTweenParams() {
        // Setup waits one frame after onBusy before touching positions.
        yield return null;

        // устанавливаем позицию элементов и добавляем методы и подготовку к запуску
        for (int i = 0; i < _trailObjects.Length; i++) {
            // Up/down movers take the explosion's y and left/right movers take its x; their other
            // coordinates are left unchanged.
            if (_trailObjects[i].direction == Direction.up || _trailObjects[i].direction == Direction.down) {
                _trailObjects[i].targetObject.transform.position = new Vector3(_trailObjects[i].targetObject.transform.position.x, transform.position.y, _trailObjects[i].targetObject.transform.position.z);
            } else {
                _trailObjects[i].targetObject.transform.position = new Vector3(transform.position.x, _trailObjects[i].targetObject.transform.position.y, _trailObjects[i].targetObject.transform.position.z);
            }

            // активируем объекты трейлов
            for (int j = 0; j < _trailObjects[i].trails.Length; j++) {
                _trailObjects[i].trails[j].enabled = true;
            }

            // инициализируем трейлы, прикрепляя реакцию по их окончанию в View
            for (int j = 0; j < _trailObjects[i].trails.Length; j++) {
                _trailObjects[i].trails[j].Init();
                _trailObjects[i].trails[j].FadeCompleted += OnTrailFadeCompleted;
            }
        }

        Vector2[] tweenPoints = new Vector2[_trailObjects.Length];                  // создаем массив точек для передвижения объектов  

        // вычисляем координаты крайних точек для объектов соотвественно направлению их движения 
        for (int i = 0; i < _trailObjects.Length; i++) {
            // The end point is the matching screen edge in world space, pushed out by the sprite's
            // half size so the sprite clears the edge. It is aligned to the explosion's x for
            // vertical movers or y for horizontal ones. Down and left both start from screen point
            // (0,0) and use only its y or x.
            SpriteRenderer sprite = _trailObjects[i].targetObject.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            switch (_trailObjects[i].direction) {
                case Direction.up:
                    tweenPoints[i] = _camera.ScreenToWorldPointForPerspectiveCamera(new Vector2(0, Screen.height));
                    tweenPoints[i].y += sprite.bounds.extents.y;
                    tweenPoints[i].x = transform.position.x;
                    break;
                case Direction.down:
                    tweenPoints[i] = _camera.ScreenToWorldPointForPerspectiveCamera(new Vector2(0, 0));
                    tweenPoints[i].y -= sprite.bounds.extents.y;
                    tweenPoints[i].x = transform.position.x;
                    break;
                case Direction.right:
                    tweenPoints[i] = _camera.ScreenToWorldPointForPerspectiveCamera(new Vector2(Screen.width, 0));
                    tweenPoints[i].x += sprite.bounds.extents.x;
                    tweenPoints[i].y = transform.position.y;
                    break;
                case Direction.left:
                    tweenPoints[i] = _camera.ScreenToWorldPointForPerspectiveCamera(new Vector2(0, 0));
                    tweenPoints[i].x -= sprite.bounds.extents.x;
                    tweenPoints[i].y = transform.position.y;
                    break;
            }
        }

        float maxDist = 0;                                                          // начальная максимальная дистанции для объекта            
        float[] dists = new float[_trailObjects.Length];                            // массив дистанций до стартовых точек при перемещении объектов

        // находим максимальную дистанцию из всех объектов
        for (int i = 0; i < _trailObjects.Length; i++) {
            if (_trailObjects[i].direction == Direction.up || _trailObjects[i].direction == Direction.down) {
                dists[i] = Mathf.Abs(tweenPoints[i].y - _trailObjects[i].targetObject.transform.position.y);
            } else {
                dists[i] = Mathf.Abs(tweenPoints[i].x - _trailObjects[i].targetObject.transform.position.x);
            }
            if (dists[i] > maxDist) {
                maxDist = dists[i];
            }
        }

        // смещаем конечные точки для каждого объекта
        for (int i = 0; i < _trailObjects.Length; i++) {
            switch (_trailObjects[i].direction) {
                case Direction.up:
                    tweenPoints[i].y += 2 * maxDist;
                    break;
                case Direction.down:
                    tweenPoints[i].y -= 2 * maxDist;
                    break;
                case Direction.right:
                    tweenPoints[i].x += 2 * maxDist;
                    break;
                case Direction.left:
                    tweenPoints[i].x -= 2 * maxDist;
                    break;
            }
        }

        // запускаем перемещение объектов
        for (int i = 0; i < _trailObjects.Length; i++) {
            LeanTween.move(_trailObjects[i].targetObject, tweenPoints[i], _tweenTime)
                .setOnComplete(OnTweenCompleted, i)
                .setDelay(_trailObjects[i].delay)
                .animationCurve = _tweenCurve;
        }
    }

    protected void OnTweenCompleted(object trailIndex) {
    }

    #region Audited

    /// <summary>
    /// Метод вызывается окончания затухания трейла и отключает его
    /// </summary>
    /// <param name="trailComponent">текущий трейл, который закончил анимацию</param>
    protected void OnTrailFadeCompleted(TrailReusable trailComponent) {
        // Unsubscribes first, so a trail is handled at most once. The matching entry is disabled
        // and the search stops. A trail not found in _trailObjects is logged as an error and does
        // not trigger the release check.
        bool trailFound = false;
        trailComponent.FadeCompleted -= OnTrailFadeCompleted;
        for (int trailObjectIndex = 0; trailObjectIndex < _trailObjects.Length; trailObjectIndex++) {
            for (int trailIndex = 0; trailIndex < _trailObjects[trailObjectIndex].trails.Length; trailIndex++) {
                if (_trailObjects[trailObjectIndex].trails[trailIndex] == trailComponent) {
                    _trailObjects[trailObjectIndex].trails[trailIndex].enabled = false;
                    trailFound = true;
                    break;
                }
            }
            if (trailFound) {
                break;
            }
        }
        if (!trailFound) {
            Debug.LogError("Received unknown trail component");
            return;
        }
        CheckForRelease();
    }

    /// <summary>
    /// Releases the view only when every trail in every object is disabled, and the scan stops at
    /// the first enabled trail. With no trails at all, a call releases at once.
    /// </summary>
    protected void CheckForRelease() {
        bool allTrailsDisabled = true;
        for (int trailObjectIndex = 0; trailObjectIndex < _trailObjects.Length; trailObjectIndex++) {
            for (int trailIndex = 0; trailIndex < _trailObjects[trailObjectIndex].trails.Length; trailIndex++) {
                if (_trailObjects[trailObjectIndex].trails[trailIndex].enabled) {
                    allTrailsDisabled = false;
                    break;
                }
            }
            if (!allTrailsDisabled) {
                break;
            }
        }
        if (allTrailsDisabled) {
            onReadyToRelease();
        }
    }
    #endregion

}
