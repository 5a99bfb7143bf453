/*
 * An edit-mode tool that lays a chain of iso objects along a smooth curve through a linked list of
 * key points. Each LobbyCurveKP links to its previous and next point. BuildCurve walks to the last
 * point, collects the points back to the first, builds a LobbyCurveSpline, then clones
 * originalChain at each sampled point and turns each link toward the next. The spline, the clones
 * and their plane types are held in static fields, so all key points share a single chain.
 * LobbyCurveSpline joins cubic Bézier segments and samples them by recursive bisection, keeping
 * samples about one unit apart.
 */
using IsoTools;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace LobbyCurves
{
    [SelectionBase]
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class LobbyCurveKP : IsoObject
    {
        public static LTSpline biezerPath;
        public static List<IsoObject> chainPoints;
        public static List<PlaneType> chainType;
        public LobbyCurveKP prevPoint;
        public LobbyCurveKP nextPoint;
        public IsoObject originalChain;
        public bool stillShowInPlayMode = false;
        public PlaneType planeChange;

        /// <summary>
        /// Static, so whichever key point built the curve last defines the spline that ShowCurve
        /// uses.
        /// </summary>
        static LobbyCurveSpline spl = null;

        public void PlaceCat(float ratio)
        {
        }

        /// <summary>
        /// Inserts a clone between this point and its next point, at the same position and under
        /// the same parent. The clone's copied links are then rewired.
        /// </summary>
        public void CreateNewKeyPoint()
        {
            var newOne = Instantiate<LobbyCurveKP>(this);
            if (nextPoint != null)
                nextPoint.prevPoint = newOne;
            newOne.nextPoint = nextPoint;
            nextPoint = newOne;
            newOne.prevPoint = this;
            newOne.transform.SetParent(transform.parent);
            newOne.transform.position = transform.position;
        }

        public void BuildCurve()
        {
            // Building always starts from the last point of the list.
            if(nextPoint != null)
            {
                nextPoint.BuildCurve();
                return;
            }

            List<LobbyCurveKP> points = new List<LobbyCurveKP>();
            // The list runs from the last key point back to the first, so the spline and the
            // planeChange markers are applied in that reversed order.
            for (LobbyCurveKP pt = this; pt != null; pt = pt.prevPoint)
                points.Add(pt);
            spl = new LobbyCurveSpline(points);
            // Links from an earlier build are destroyed before new ones are made.
            if(chainPoints != null)
                HideCurve();
            for (LobbyCurveKP pt = this; pt != null; pt = pt.prevPoint)
            {
                // Key points are hidden unless stillShowInPlayMode is set.
                pt.gameObject.SetActive(pt.stillShowInPlayMode);
            }
            ShowCurve();
        }

        public void HideCurve()
        {
            // DestroyImmediate is used so the clones are also removed in edit mode.
            if(chainPoints != null)
                foreach (var x in chainPoints)
                    if (x != null && x.gameObject != null)
                        DestroyImmediate(x.gameObject);
            chainPoints = null;

            // Key points are reactivated in both directions from this point, so the whole list
            // becomes visible again.
            for (LobbyCurveKP pt = this; pt != null; pt = pt.prevPoint)
            {
                pt.gameObject.SetActive(true);
            }
            for (LobbyCurveKP pt = this; pt != null; pt = pt.nextPoint)
            {
                pt.gameObject.SetActive(true);
            }
        }

        public void ShowCurve()
        {
            if (spl == null || originalChain == null)
                return;

            chainType = new List<PlaneType>();
            chainPoints = new List<IsoObject>();
            for(int i = 0; i < spl.allPoints.Count; i++)
            {
                Vector3 pt = spl.allPoints[i];
                // Clones share originalChain's parent and are activated even if the original is
                // inactive.
                chainPoints.Add(Instantiate<IsoObject>(originalChain));
                chainPoints[i].transform.SetParent(originalChain.transform.parent);
                chainPoints[i].gameObject.SetActive(true);
                chainPoints[i].position = pt;
                chainType.Add(spl.pointPlaneType[i]);

                if( i > 0 )
                {
                    var posDif = chainPoints[i].positionXY - chainPoints[i-1].positionXY;
                    // A link is turned once the next link exists, using the direction toward it.
                    // Radians become degrees through 180 / 3.14159, plus 45. For a step of (1, 1),
                    // atan2 is π/4, which is 45°, so the link turns by 90°. The turn is relative
                    // to the rotation copied from the original.
                    chainPoints[i-1].transform.Rotate(Vector3.forward, 45 + 180 * Mathf.Atan2(posDif.y, posDif.x) / 3.14159f);
                }
            }
            int last = chainPoints.Count - 1;
            // With fewer than two links there is no direction, so the last link is left unturned.
            if (last < 1)
                return;
            // Min clamps the index to last, so this is the direction from the second-to-last link
            // to the last one.
            var lastDif = chainPoints[Mathf.Min(last+1, chainPoints.Count-1)].positionXY - chainPoints[last-1].positionXY;
            // Same as the other links: degrees from atan2, plus a 45 degree offset.
            chainPoints[last].transform.Rotate(Vector3.forward, 45 + 180 * Mathf.Atan2(lastDif.y, lastDif.x) / 3.14159f);
        }
    }

    public class LobbyCurveSpline
    {
        /// <summary>
        /// Bisection stops once a sub-segment's endpoints are closer than this.
        /// </summary>
        private const float eps = 0.01f;
        List<Vector3> helpPoints;
        float step;
        PlaneType currentPlaneType;

        public List<Vector3> allPoints;
        public List<PlaneType> pointPlaneType;

        /// <summary>
        /// For segment i, the first control point is pts[i] pushed along its tangent by half the
        /// chord length, and the second is pts[i+1] pulled back along its tangent. At the two ends
        /// of the list the control point equals the key point itself. helpPoints holds two control
        /// points per segment, at 2i and 2i+1.
        /// </summary>
        public LobbyCurveSpline(List<LobbyCurveKP> pts)
        {
            helpPoints = new List<Vector3>();
            allPoints = new List<Vector3>();
            pointPlaneType = new List<PlaneType>();
            // create helpPoints
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                // point1 
                if (i == 0)
                {
                    Vector3 point1 = pts[i].position;
                    helpPoints.Add(point1);
                }
                else
                {
                    Vector3 dir = GetDir(i, pts);
                    dir *= 0.5f * (pts[i + 1].position - pts[i].position).magnitude;
                    Vector3 point1 = pts[i].position + dir;
                    helpPoints.Add(point1);
                }
                // point 2
                if (i + 2 == pts.Count)
                {
                    Vector3 point2 = pts[i + 1].position;
                    helpPoints.Add(point2);
                }
                else
                {
                    Vector3 dir = GetDir(i + 1, pts);
                    dir *= -0.5f * (pts[i + 1].position - pts[i].position).magnitude;
                    Vector3 point2 = pts[i + 1].position + dir;
                    helpPoints.Add(point2);
                }
                // Minimum spacing between kept samples.
                step = 1.0f;
            }
            // build | compute step

            float par = 0;

            // Samples start as WATER. A key point whose planeChange is not NONE switches the type
            // from its segment onward.
            currentPlaneType = PlaneType.WATER;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                if( pts[i].planeChange != PlaneType.NONE )
                {
                    currentPlaneType = pts[i].planeChange;
                }
                par += BuildSteps(i, par, 0.0f, 1.0f, pts);
            }
        }

        Vector3 GetDir(int i, List<LobbyCurveKP> pts)
        {
            // Zero at both ends. At an inner point it is the mean of the unit directions to the
            // neighbours: length 1 on a straight line, about 0.707 at a right angle.
            if (i == 0 || i == pts.Count - 1)
                return Vector3.zero;
            Vector3 nextDir = pts[i + 1].position - pts[i].position,
                prevDir = pts[i].position - pts[i - 1].position;
            return 0.5f * (nextDir.normalized + prevDir.normalized);
        }

        /// <summary>
        /// Halves the parameter range [l, r] until its endpoints are closer than eps. It then keeps
        /// the left endpoint if no sample exists yet or the last kept one is at least step away.
        /// The result is samples spaced roughly one unit along the curve, in order.
        /// </summary>
        float BuildSteps(int i, float part, float l, float r, List<LobbyCurveKP> pts)
        {
            Vector3 p1 = ValAt(i, l, pts),
                    p2 = ValAt(i, r, pts);
            float  cs = (p2 - p1).magnitude;
            if (cs < eps)
            {
                if (allPoints.Count == 0 || (allPoints[allPoints.Count - 1] - p1).magnitude >= step)
                {
                    allPoints.Add(p1);
                    pointPlaneType.Add(currentPlaneType);
                }
                return part + cs;
            }
            cs = BuildSteps(i, part, l, (l + r) / 2.0f, pts);
            return BuildSteps(i, cs, (l + r) / 2.0f, r, pts);
        }

        /// <summary>
        /// Cubic Bézier: (1-t)³·P0 + 3(1-t)²t·C1 + 3t²(1-t)·C2 + t³·P1. It gives pts[i] at t = 0
        /// and pts[i+1] at t = 1. An exception, such as a bad index, is logged and zero is
        /// returned.
        /// </summary>
        Vector3 ValAt(int i, double t, List<LobbyCurveKP> pts)
        {
            Vector3 ans = Vector3.zero;
            try
            {
                ans = pts[i].position * Mathf.Pow((float)(1.0f - t), 3) + 3.0f * helpPoints[2 * i] * Mathf.Pow((float)(1.0 - t), 2) * (float)(t)
                    + 3.0f * helpPoints[2 * i + 1] * Mathf.Pow((float)(t), 2) * (float)(1.0 - t) + pts[i + 1].position * Mathf.Pow((float)(t), 3);
            }catch (Exception e)
            {
                Debug.LogException(e);
            }
            return ans;
        }
    }
}
