/*
 * Maps a level number to a position along a chain of cubic Bézier segments made from linked
 * LobbyCurveKP points. Awake follows nextPoint from startKP to fill curvesList, which is read four
 * points per segment. GetPointByLevelNum approximates each segment's length by recursive midpoint
 * subdivision into a polyline, then accumulates the lengths. It finds the segment holding the
 * fraction num / levelTotal of the total and evaluates that segment with a parameter proportional
 * to the distance inside it. The lengths are recomputed on every call.
 */
using System.Collections.Generic;
using Assets.scripts.controllers;
using UnityEngine;

namespace LobbyCurves
{
    public class CurveLengthCalculator : MonoBehaviour
    {
        /// <summary>
        /// The point count reached from startKP must be a multiple of four, because the loop reads
        /// points i to i + 3.
        /// </summary>
        [SerializeField]
        private LobbyCurveKP startKP;
        /// <summary>
        /// This is the recursion depth. Depth d yields 2^(d+2) chords per segment, for example 4 at
        /// depth 0 and 16 at depth 2.
        /// </summary>
        [SerializeField]
        private int partitionOrder;

        /// <summary>
        /// num equal to levelTotal maps to the end of the last segment, and 0 maps to the start of
        /// the first.
        /// </summary>
        [SerializeField]
        private int levelTotal = 120;

        private List<LobbyCurveKP> curvesList = new List<LobbyCurveKP>();

        private void Awake()
        {
            BuildList();
        }

        public Vector3 GetPointByLevelNum(int num)
        {
            float length = 0;

            // Entry k holds the length of all segments before segment k, and the last entry is the
            // total.
            List<float> distanceBeforeKp = new List<float> {0}; // Zero distance before first KP

            for (int i = 0; i < curvesList.Count; i += 4)
            {   
                float partLength = CalculateBezierLength(
                        curvesList[i],
                        curvesList[i + 1],
                        curvesList[i + 2],
                        curvesList[i + 3]
                        );
                length += partLength;
                distanceBeforeKp.Add(length);
            }
            // For example, with a total of 200, num 30 and levelTotal 120, the target distance is
            // 50.
            float pointOnCurve = length * ((float)num / levelTotal);
            int curvesPart = 0;

            // Stops at the first entry greater than the target, or at the last entry, and the
            // segment used is curvesPart - 1. With cumulative lengths 0, 80, 200, a target of 50
            // selects segment 0. A target of 200 stops at index 2, selects segment 1 and gives t =
            // (200 - 80) / 120 = 1.
            for (; curvesPart < distanceBeforeKp.Count - 1 && pointOnCurve >= distanceBeforeKp[curvesPart]; ++curvesPart) ;

            // t is linear in distance within the segment but is used as the Bézier parameter, so
            // the spacing is approximate on uneven curves.
            return CalculateBezierPoint(
                    (pointOnCurve - distanceBeforeKp[curvesPart - 1]) / (distanceBeforeKp[curvesPart] - distanceBeforeKp[curvesPart - 1]),
                    curvesList[(curvesPart - 1) * 4].gameObject.transform.position,
                    curvesList[(curvesPart - 1) * 4 + 1].gameObject.transform.position,
                    curvesList[(curvesPart - 1) * 4 + 2].gameObject.transform.position,
                    curvesList[(curvesPart - 1) * 4 + 3].gameObject.transform.position
                    );
        }

        private void BuildList()
        {
            // Each run of four consecutive points forms one segment: start, two controls, end.
            // Neighbouring segments don't share a point.
            for (var point = startKP; point != null; point = point.nextPoint)
            {
                curvesList.Add(point);
            }
        }

        private float CalculateBezierLength(LobbyCurveKP start, LobbyCurveKP second, LobbyCurveKP third, LobbyCurveKP last)
        {
            LinkedList<BezierPointData> pointsList = InitializePointsList(
                start.gameObject.transform.position,
                second.gameObject.transform.position,
                third.gameObject.transform.position,
                last.gameObject.transform.position
                );
            return GetBezierLength(pointsList);
        }

        private LinkedList<BezierPointData> InitializePointsList(Vector3 sourcePosition, Vector3 midPos1, Vector3 midPos2, Vector3 destinationPosition)
        {
            LinkedList<BezierPointData> pointsList = new LinkedList<BezierPointData>();
            Vector3 point1 = sourcePosition;
            Vector3 point4 = destinationPosition;
            // The end point takes the start point's z. Subdivision uses only x and y, and inserted
            // points get z 0.
            point4.Set(point4.x, point4.y, point1.z);
            Vector3 point2 = midPos1;
            Vector3 point3 = midPos2;

            BezierPointData bp = new BezierPointData();
            bp.position.x = point4.x;
            bp.position.y = point4.y;
            bp.position.z = point4.z;

            BezierPointData bp2 = new BezierPointData();
            bp2.position.x = point1.x;
            bp2.position.y = point1.y;
            bp2.position.z = point1.z;

            // The endpoints go in first. The recursion inserts midpoints before a right-hand node,
            // which keeps the list ordered along the curve.
            pointsList.AddFirst(bp2);
            pointsList.AddLast(bp);

            recursive_bezier(point1.x, point1.y,
                point2.x, point2.y,
                point3.x, point3.y,
                point4.x, point4.y,
                this.partitionOrder,
                pointsList.Last);

            return pointsList;
        }

        private void recursive_bezier(float x1, float y1,
                                float x2, float y2,
                                float x3, float y3,
                                float x4, float y4,
                                int depth, LinkedListNode<BezierPointData> rightPoint)
        {
            // de Casteljau split at t = 0.5: (x1234, y1234) is the curve point. The left half uses
            // 1, 12, 123, 1234 and the right half uses 1234, 234, 34, 4.
            float x12 = (x1 + x2) / 2;
            float y12 = (y1 + y2) / 2;
            float x23 = (x2 + x3) / 2;
            float y23 = (y2 + y3) / 2;
            float x34 = (x3 + x4) / 2;
            float y34 = (y3 + y4) / 2;
            float x123 = (x12 + x23) / 2;
            float y123 = (y12 + y23) / 2;
            float x234 = (x23 + x34) / 2;
            float y234 = (y23 + y34) / 2;
            float x1234 = (x123 + x234) / 2;
            float y1234 = (y123 + y234) / 2;

            BezierPointData bp = new BezierPointData();
            bp.position.x = x1234;
            bp.position.y = y1234;
            bp.position.z = 0;

            rightPoint.List.AddBefore(rightPoint, bp);
            
            // The new node becomes the right bound for the left half, and rightPoint stays the
            // right bound for the right half.
            LinkedListNode<BezierPointData> middlePoint = rightPoint.Previous;

            // A call at depth -1 still inserts its midpoint but stops recursing.
            if (depth >= 0)
            {
                recursive_bezier(x1, y1, x12, y12, x123, y123, x1234, y1234, depth - 1, middlePoint);
                recursive_bezier(x1234, y1234, x234, y234, x34, y34, x4, y4, depth - 1, rightPoint);

            }
        }

        private float GetBezierLength(LinkedList<BezierPointData> pointsList)
        {
            float result = 0;

            // Sums the chord lengths between neighbours. The list always holds at least the two
            // endpoints plus one midpoint.
            for (LinkedListNode<BezierPointData> node = pointsList.First.Next; node != null; node = node.Next)
            {
                float distanceToNextPoint = Vector3.Distance(node.Previous.Value.position, node.Value.position);
                result += distanceToNextPoint;
            }

            return result;
        }

        /// <summary>
        /// Bernstein form of a cubic Bézier: (1-t)^3 p0 + 3(1-t)^2 t p1 + 3(1-t) t^2 p2 + t^3 p3.
        /// </summary>
        private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector3 p = uuu * p0;
            p += 3 * uu * t * p1;
            p += 3 * u * tt * p2;
            p += ttt * p3;

            return p;
        }
    }
}
