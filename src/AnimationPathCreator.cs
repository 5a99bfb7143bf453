/*
 * Moves a tween object along a chain of cubic Bezier segments in play mode, and in the editor
 * keeps each named path variant in two forms: scene objects whose transforms are dragged as points
 * and handles, and baked world-space vectors. PlayAnimation copies a variant's curve, time and
 * lists into the creator's own fields. Init then restarts the clock, and CalculateFullDistance
 * builds one LTBezierPath per pair of neighbouring points. Each Update calls Tween, which maps
 * elapsed time to a distance, finds the segment holding it, places the object there and turns the
 * rotation body toward its motion. ObjectsToVectors and VectorsToObjects convert between the two
 * forms by destroying and rebuilding the point objects.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start and Update also run in edit mode, so both check Application.isPlaying before animating.
/// </summary>
[ExecuteInEditMode]
public class AnimationPathCreator : MonoBehaviour
{

    #region AbstractDataType
    [System.Serializable]
    public class AnimationPathObject
    {
        [Header("Точка перемещения")]
        public GameObject GameObject;
        [Header("Точки кривой Безье")]
        public Transform BezierCpk1;
        public Transform BezierCpk2;
        [Header("Построение кривой автоматически")]
        public bool Auto = true;
    }

    [System.Serializable]
    public class AnimationPathVector
    {
        [Header("Точка перемещения")]
        public Vector3 PointObject;
        [Header("Точки кривой Безье")]
        public Vector3 BezierCpk1;
        public Vector3 BezierCpk2;
    }
    #endregion

    #region PublicVars

    [Header("Анимируемый объект")]
    [SerializeField]
    GameObject tweenObject;

    [Header("Тело вращения")]
    [SerializeField]
    GameObject rotationBody;

    [Header("Объект к которому цепляются партикли")]
    [SerializeField]
    Transform particles;
    [SerializeField]
    Transform particlesAnchor;
    [Header("Шаблон точки")]
    [SerializeField]
    GameObject pointTemplate;
    [Header("Текущий рассматриваемый маршрут")]
    [SerializeField]
    public string currentVariant;
    [Header("Варианты путей")]
    [SerializeField]
    public List<AnimationPathVariant> pathVariants = new List<AnimationPathVariant>();

    /// <summary>
    /// These hidden fields are filled from the played variant by PlayAnimation. The two lists are
    /// the variant's own list instances, so in-place edits to either side show on both.
    /// </summary>
    [HideInInspector]
    public AnimationCurve mainAnimationCurve;
    [HideInInspector]
    public float animationTime = 10;
    [HideInInspector]
    public List<AnimationPathObject> pathObjects = new List<AnimationPathObject>();
    [HideInInspector]
    public List<AnimationPathVector> pathVectors = new List<AnimationPathVector>();
    [HideInInspector]
    public bool IsTween;


    #endregion

    #region ProtectedVars

    #endregion 
    #region PrivateVars

    /// <summary>
    /// Sum of bezierLength; a curve value of 1 maps to this distance.
    /// </summary>
    float fullDistance;

    float fullTime;
    float curTime;
    float passedRatio;
    float fullRatio;
    float curDist;
    /// <summary>
    /// Time.time at the last Init; Tween measures elapsed time from here.
    /// </summary>
    float startTime;

    /// <summary>
    /// Position at the last rotation update; RotateObject turns the body along the move away from
    /// it.
    /// </summary>
    protected Vector3 prevPoint;
    /// <summary>
    /// Parallel lists built by CalculateFullDistance. Entry i is the segment from point i to point
    /// i+1 together with its length, so each list has one entry fewer than pathVectors.
    /// </summary>
    List<LTBezierPath> bezierPaths = new List<LTBezierPath>();
    List<float> bezierLength = new List<float>();

    protected Transform tweenTransform;
    protected Transform rotationBodyTransform;
    #endregion
    #region CycleMethods
    void Start()
    {
        if (Application.isPlaying)
            PlayAnimation();
    }

    void Update()
    {
        if (Application.isPlaying)
            Tween();
    }

    #endregion

    #region PublicMethods

    /// <summary>
    /// Bakes each variant's handles into vectors, which destroys its point objects, then rebuilds
    /// fresh point objects from those vectors. A variant with no objects keeps its old vectors and
    /// is rebuilt from them.
    /// </summary>
    public void SaveAll()
    {
        ObjectsToVectors();
        VectorsToObjects();
    }

    public virtual void Stop()
    {
        // Puts the object back on the first point and keeps its Z. This needs a non-empty
        // pathVectors, so a variant must already have been loaded by PlayAnimation.
        IsTween = false;
        tweenTransform.position = new Vector3(pathVectors[0].PointObject.x, pathVectors[0].PointObject.y, tweenTransform.position.z);
        Init();
        CalculateFullDistance();
    }

    public void ValidateClick()
    {
        foreach (AnimationPathVariant p in pathVariants)
        {
            p.ValidateClick();
        }
    }

    public void BezierCheck()
    {
        foreach (AnimationPathVariant p in pathVariants)
        {
            p.BezierCheck();
        }
    }

    /// <summary>
    /// name must match some variant's pathName; otherwise Find returns null and the next line
    /// throws. IsTween is set only after Init and CalculateFullDistance have filled the state that
    /// Tween reads.
    /// </summary>
    public void PlayAnimation(string name)
    {
        var variant = pathVariants.Find(p => p.pathName == name);
        mainAnimationCurve = variant.mainAnimationCurve;
        animationTime = variant.animationTime;
        pathVectors = variant.pathVectors;
        pathObjects = variant.pathObjects;

        IsTween = false;
        Init();
        CalculateFullDistance();
        IsTween = true;
    }

    public void PlayAnimation()
    {
        PlayAnimation("default");
    }

    #endregion

    #region ProtectedMethods

    /// <summary>
    /// Resets progress, restarts the clock at the current Time.time, caches both transforms and
    /// seeds prevPoint with the first point at the object's current Z. Requires tweenObject,
    /// rotationBody and at least one path vector.
    /// </summary>
    protected virtual void Init()
    {
        fullRatio = 0;
        curDist = 0;
        passedRatio = 0;
        curTime = 0;
        startTime = Time.time;
        tweenTransform = tweenObject.transform;
        rotationBodyTransform = rotationBody.transform;
        prevPoint = new Vector3(pathVectors[0].PointObject.x, pathVectors[0].PointObject.y, tweenTransform.position.z);
    }

    #endregion


    #region PrivateMethods

    void CalculateFullDistance()
    {
        bezierPaths.Clear();
        bezierLength.Clear();
        fullDistance = 0;

        // Segment i-1 runs from point i-1 to point i using point i-1's handles. With fewer than
        // two points no segment is built and fullDistance stays 0.
        for (var i = 1; i < pathVectors.Count; i++)
        {
            var p0 = pathVectors[i - 1].PointObject;
            var p1 = pathVectors[i - 1].BezierCpk1;
            var p2 = pathVectors[i - 1].BezierCpk2;
            var p3 = pathVectors[i].PointObject;


            // The array order is start, Cpk2, Cpk1, end, which matches LTBezierPath's order of
            // start, end control, start control, end.
            var ltBezierPath = new LTBezierPath(new[] { p0, p2, p1, p3 });
            bezierPaths.Add(ltBezierPath);


            var length = ltBezierPath.length;
            bezierLength.Add(length);
            fullDistance += length;
        }
    }

    public virtual void Tween()
    {
        if (!IsTween)
            return;

        curTime = Time.time - startTime;
        // The curve turns elapsed time over animationTime into the fraction of fullDistance
        // covered.
        fullRatio = mainAnimationCurve.Evaluate(curTime / animationTime);
        curDist = fullDistance * fullRatio;
        // Walks the segments, subtracting the lengths of whole ones. Example: lengths 3 and 5 with
        // a curve value of 0.5 give 4; 4 exceeds 3, so 1 is left in segment 1 and passedRatio
        // becomes 1/5.
        int i = 0;
        for (; i < pathVectors.Count - 1; i++)
        {
            if (curDist <= bezierLength[i])
                break;
            curDist -= bezierLength[i];
        }

        // Reached when the distance exceeds every segment, as when the curve goes above 1, or when
        // there is only one point. The object then stays where it was last placed.
        if (i == pathVectors.Count - 1)
        {
            return;
        }
        passedRatio = curDist / bezierLength[i];
        Vector3 nextPos = bezierPaths[i].point(passedRatio);

        // Only X and Y come from the path; Z keeps its current value.
        tweenTransform.position = new Vector3(nextPos.x, nextPos.y, tweenTransform.position.z);
        // Particles are snapped to their anchor on each frame the object is moved.
        particles.position = particlesAnchor.position;
        RotateObject();

    }

    /// <summary>
    /// Sets every point object to the opposite of the first one's active state, so a mixed set
    /// becomes uniform. Needs at least one entry.
    /// </summary>
    public void OnOffPathPoints()
    {
        bool v = !pathObjects[0].GameObject.activeSelf;
        for (int i = pathObjects.Count - 1; i >= 0; i--)
        {
            pathObjects[i].GameObject.SetActive(v);
        }
    }


    void RotateObject()
    {
        Vector3 currentPos = tweenTransform.position;
        Vector3 p1 = prevPoint;
        // Moves under 0.00001 squared length are ignored and leave prevPoint in place. Small steps
        // therefore add up until the move is long enough to give a direction.
        if ((currentPos - p1).sqrMagnitude > 0.00001f)
        {
            Vector3 delta = currentPos - p1;
            // The screen-space move is converted with ScreenToIso and its angle is taken with
            // Atan2. The body then yaws to 90 minus that angle: a move along +X gives 90 degrees
            // and one along +Y gives 0.
            var dest = IsoTools.IsoWorld.Instance.ScreenToIso(delta);
            var y = Mathf.Atan2(dest.y, dest.x) * Mathf.Rad2Deg;

            rotationBodyTransform.localEulerAngles = new Vector3(0, 90 - y, 0);
            prevPoint = tweenTransform.position;
        }
    }


    /// <summary>
    /// Vectors To Objects
    /// </summary>
    public void VectorsToObjects()
    {
        // Variants change their lists in place, so the creator sees the change when it shares
        // those lists from PlayAnimation.
        foreach (AnimationPathVariant p in pathVariants)
        {
            p.VectorsToObjects();
        }
    }

    /// <summary>
    /// Objects To Vectors
    /// </summary>
    public void ObjectsToVectors()
    {
        foreach (AnimationPathVariant p in pathVariants)
        {
            p.ObjectsToVectors();
        }
    }



    #endregion

    #region Editor
    /// <summary>
    /// Gives each variant the back-reference through which ValidateClick and CreatePathObject read
    /// pointTemplate.
    /// </summary>
    void OnValidate()
    {
        foreach (AnimationPathVariant p in pathVariants)
        {
            p.pathCreator = this;
        }
    }

    /// <summary>
    /// One named path with its own timing curve, duration, parent for point objects, and both forms
    /// of its points.
    /// </summary>
    [System.Serializable]
    public class AnimationPathVariant
    {
        [SerializeField]
        public string pathName = "default";
        [SerializeField]
        [Header("Кривая Анимации")]
        public AnimationCurve mainAnimationCurve;
        [SerializeField]
        [Header("Время Анимации")]
        public float animationTime = 10f;
        [Header("Родитель объектов кривой")]
        [SerializeField]
        public Transform pathPointParent;
        [SerializeField]
        [Header("Путь анимации в виде объектов")]
        public List<AnimationPathObject> pathObjects = new List<AnimationPathObject>();
        [SerializeField]
        [Header("Путь анимации в виде вектров")]
        public List<AnimationPathVector> pathVectors = new List<AnimationPathVector>();

        [HideInInspector]
        public AnimationPathCreator pathCreator;

        /// <summary>
        /// For each neighbouring pair whose earlier point has Auto set, keeps the earlier point's
        /// Cpk2 and the later point's Cpk1 mirrored through the later point, using
        /// Transform.hasChanged to see which one was dragged. Example: a point at (2,0) with one
        /// handle at (1,1) puts the other handle at (3,-1).
        /// </summary>
        public void BezierCheck()
        {

            for (int i = 1; i < pathObjects.Count; i++)
            {
                if (!pathObjects[i - 1].Auto)
                    continue;
                var prevCpk2 = pathObjects[i - 1].BezierCpk2;

                var pos = pathObjects[i].GameObject.transform.position;
                var cpk1 = pathObjects[i].BezierCpk1;

                if (prevCpk2.hasChanged)
                {
                    cpk1.position = 2 * pos - prevCpk2.position;
                    prevCpk2.hasChanged = false;
                }
                // Moving cpk1 above sets its hasChanged, so this branch then runs too; it
                // recomputes the same position and clears both flags.
                if (cpk1.hasChanged)
                {
                    prevCpk2.position = 2 * pos - cpk1.position;
                    cpk1.hasChanged = false;
                    prevCpk2.hasChanged = false;
                }
            }
        }

        /// <summary>
        /// Objects To Vectors
        /// </summary>
        public void ObjectsToVectors()
        {
            // An empty object list leaves the existing vectors as they are.
            if (pathObjects.Count == 0)
            {
                Debug.Log("Одумайся, у тебя нет объектов");
                return;
            }
            pathVectors.Clear();
            for (int i = 0; i < pathObjects.Count; i++)
            {
                var o = pathObjects[i];
                var v = new AnimationPathVector
                {
                    PointObject = o.GameObject.transform.position,
                    BezierCpk1 = o.BezierCpk1.transform.position,
                    BezierCpk2 = o.BezierCpk2.transform.position,
                };
                pathVectors.Add(v);
            }

            // After baking, the entries are dropped and every child of pathPointParent is
            // destroyed, so the vectors remain the only form until VectorsToObjects runs.
            pathObjects.Clear();
            DestroyUnUsedPathObjects();
        }

        /// <summary>
        /// Vectors To Objects
        /// </summary>
        public void VectorsToObjects()
        {

            // An empty vector list leaves the existing objects alone.
            if (pathVectors.Count == 0)
            {
                Debug.Log("Одумайся, у тебя нет векторов");
                return;
            }
            pathObjects.Clear();
            DestroyUnUsedPathObjects();
            // Creates one template instance per vector, named by its index, then moves the point
            // and both handles to the stored positions.
            for (int i = 0; i < pathVectors.Count; i++)
            {
                var o = pathVectors[i];
                var apo = new AnimationPathObject();
                CreatePathObject(apo, i);
                apo.GameObject.transform.position = o.PointObject;
                apo.BezierCpk1.position = o.BezierCpk1;
                apo.BezierCpk2.position = o.BezierCpk2;
                pathObjects.Add(apo);

            }
        }

        /// <summary>
        /// Requires pointTemplate and pathPointParent. An entry is kept when its point object sits
        /// under a template named for its own index; otherwise a new template is created and the
        /// entry is rebound to it. Example: entry 2 whose point lies under PathTemplate1 gets a
        /// fresh PathTemplate2.
        /// </summary>
        public void ValidateClick()
        {

            if (pathCreator.pointTemplate == null || pathPointParent == null)
            {
                Debug.LogError("AnimationTweenPointer TEMPLATE ERROR");
                return;
            }
            for (int i = 0; i < pathObjects.Count; i++)
            {
                AnimationPathObject obj = pathObjects[i];
                if (obj.GameObject != null && obj.GameObject.transform.parent.name == "PathTemplate" + i)
                {
                    continue;
                }
                CreatePathObject(obj, i);
            }
        }

        void DestroyUnUsedPathObjects()
        {
            var objs = new List<GameObject>();
            // Children are gathered first because destroying them while enumerating the parent
            // would change the set being walked. DestroyImmediate removes them at once, before any
            // rebuild adds new ones.
            foreach (var child in pathPointParent)
            {
                Transform childTransform = child as Transform;
                objs.Add(childTransform.gameObject);
            }

            foreach (var g in objs)
            {
                DestroyImmediate(g);
            }
        }

        /// <summary>
        /// Places a template copy under pathPointParent with an identity local transform and the
        /// parent's layer. It then binds the entry to the children named PathPoint, BezierCpk1 and
        /// BezierCpk2; if a child is missing, that field keeps its old value.
        /// </summary>
        public void CreatePathObject(AnimationPathObject p, int pos)
        {
            var newObject = Instantiate(pathCreator.pointTemplate);
            newObject.name = "PathTemplate" + pos;
            var tr = newObject.transform;
            tr.parent = pathPointParent;
            tr.localPosition = Vector3.zero;
            tr.localRotation = Quaternion.identity;
            tr.localScale = Vector3.one;
            newObject.layer = pathPointParent.gameObject.layer;

            foreach (var child in newObject.transform)
            {
                Transform childTransform = child as Transform;
                if (childTransform.name == "PathPoint")
                    p.GameObject = childTransform.gameObject;
                if (childTransform.name == "BezierCpk1")
                    p.BezierCpk1 = childTransform;
                if (childTransform.name == "BezierCpk2")
                    p.BezierCpk2 = childTransform;
            }


            // Every TextMesh in the copy shows the index as its label.
            var textMeshes = newObject.GetComponentsInChildren<TextMesh>();
            foreach (var textMesh in textMeshes)
            {
                textMesh.text = pos.ToString();
            }
        }
    }
    #endregion
}
