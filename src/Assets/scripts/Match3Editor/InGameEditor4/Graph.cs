/*
 * Draws an editable curve of 2 to 20 points inside the rectangle spanned by the bottomLeft and
 * topRight anchors, joined by a LineRenderer. Y values travel in and out as fractions of that
 * rectangle's height: Init places points from a 0–1 array, and GenerateYArray reads them back the
 * same way. X positions are never stored. LateUpdate re-spaces every point evenly across the width
 * each frame, so adding or removing points only changes how many there are. The five-argument Init
 * also rebuilds numbered axis labels along the bottom and left edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class Graph : MonoBehaviour
    {
        [SerializeField]
        private GraphPoint pointPrefab;
        [SerializeField]
        private Transform pointRoot;
        [SerializeField]
        private Transform bottomLeft;
        [SerializeField]
        private Transform topRight;
        [SerializeField]
        private LineRenderer line;
        [SerializeField]
        private Transform xPrefab;
        [SerializeField]
        private Transform yPrefab;
        /// <summary>
        /// Points in left-to-right order; RepositionX places index i at fraction i/(Count-1) of the
        /// width.
        /// </summary>
        private List<GraphPoint> points = new List<GraphPoint>();
        /// <summary>
        /// Axis label objects made by the five-argument Init, kept so the next call can destroy
        /// them first.
        /// </summary>
        private List<Transform> labels = new List<Transform>();
        /// <summary>
        /// Applied to points created later, so a point added while the points are hidden starts
        /// hidden.
        /// </summary>
        private bool pointsVisible;
        public void ShowPoints()
        {
            this.points.ForEach(point => point.gameObject.SetActive(true));
            this.pointsVisible = true;
        }
        public void HidePoints()
        {
            this.points.ForEach(point => point.gameObject.SetActive(false));
            this.pointsVisible = false;
        }
        /// <summary>
        /// Caps the graph at 20 points. The new point starts at the top-right corner and gets its
        /// real x from RepositionX in the next LateUpdate.
        /// </summary>
        public void AddPoint()
        {
            if (this.points.Count >= 20)
            {
                return;
            }
            var newPoint = NGUITools.AddChild(pointRoot.gameObject, this.pointPrefab.gameObject).GetComponent<GraphPoint>();
            newPoint.Init();
            newPoint.transform.position = this.topRight.position;
            newPoint.gameObject.SetActive(this.pointsVisible);
            this.points.Add(newPoint);
            newPoint.DeleteRequest += OnPointeDeleteRequest;
        }
        /// <summary>
        /// Drops the first (leftmost) point, never going below two, and unsubscribes it before
        /// destroying it.
        /// </summary>
        public void RemovePoint()
        {
            if (this.points.Count <= 2)
            {
                return;
            }
            var point = this.points[0];
            this.points.RemoveAt(0);
            point.DeleteRequest -= this.OnPointeDeleteRequest;
            Destroy(point.gameObject);
        }
        /// <summary>
        /// Sets the points from yArray, then replaces all axis labels. X labels run from
        /// resourceStep to resourceAmount in resourceStep increments, each at fraction
        /// i/resourceAmount along the bottom edge. Y labels do the same for targets up the left
        /// edge. Example: targetAmount 100 with step 6 gives y labels 6, 12, ..., 96, and 96 sits
        /// 96% of the way up.
        /// </summary>
        public void Init(float[] yArray, int targetAmount, int targetStep, int resourceAmount, int resourceStep)
        {
            this.Init(yArray);

            foreach (var label in this.labels)
            {
                Destroy(label.gameObject);
            }
            this.labels.Clear();
            var bottomLeftPos = bottomLeft.position;
            var bottomRightPos = new Vector3(this.topRight.position.x, bottomLeftPos.y, bottomLeftPos.z);
            for (int i = resourceStep; i <= resourceAmount; i += resourceStep)
            {
                var xLabel = NGUITools.AddChild(this.gameObject, this.xPrefab.gameObject).transform;
                xLabel.transform.position = Vector3.Lerp(bottomLeftPos, bottomRightPos,
                    ((float) i)/((float) resourceAmount));
                var texts = xLabel.GetComponentsInChildren<UILabel>();
                foreach (var text in texts)
                {
                    text.text = i.ToString();
                }
                this.labels.Add(xLabel);
            }

            var bottomLeftPos2 = bottomLeft.position;
            var topLeftPos = new Vector3(bottomLeftPos2.x, this.topRight.position.y, bottomLeftPos.z);
            for (int i = targetStep; i <= targetAmount; i += targetStep)
            {
                var yLabel = NGUITools.AddChild(this.gameObject, this.yPrefab.gameObject).transform;
                yLabel.transform.position = Vector3.Lerp(bottomLeftPos2, topLeftPos,
                    ((float) i)/((float) targetAmount));
                var texts = yLabel.GetComponentsInChildren<UILabel>();
                foreach (var text in texts)
                {
                    text.text = i.ToString();
                }
                this.labels.Add(yLabel);
            }
        }
        /// <summary>
        /// Matches the point count to yArray.Length, within the 2-point floor and the 20-point cap.
        /// It then sets each y to Mathf.Lerp(bottom, top, value), which clamps, so values outside
        /// 0–1 land on an edge. With bottom 0 and top 4, a value of 0.25 gives y 1. Arrays shorter
        /// than two are ignored.
        /// </summary>
        public void Init(float[] yArray)
        {
            var notNormalized = yArray;
            if (yArray.Length < 2)
            {
                return;
            }
            var diff = this.points.Count - yArray.Length;
            if (diff > 0)
            {
                for (int i = this.points.Count - 1; i >= yArray.Length; i--)
                {
                    this.RemovePoint();
                }
            }
            else if (diff < 0)
            {
                for (int i = this.points.Count; i < yArray.Length; i++)
                {
                    this.AddPoint();
                }
            }
            var min = this.bottomLeft.position.y;
            var max = this.topRight.position.y;
            for (int i = 0; i < this.points.Count; i++)
            {
                var pos = this.points[i].transform.position;
                pos = new Vector3(pos.x, Mathf.Lerp(min, max, notNormalized[i]), pos.z);
                this.points[i].transform.position = pos;
            }
        }
        /// <summary>
        /// Inverse of Init's mapping: a point at y 3 between bottom 0 and top 4 gives 0.75.
        /// </summary>
        public float[] GenerateYArray()
        {
            var yArray = new float[this.points.Count];
            var min = this.bottomLeft.position.y;
            var max = this.topRight.position.y;
            for (int i = 0; i < this.points.Count; i++)
            {
                var y = this.points[i].transform.position.y;
                yArray[i] = (y - min)/(max - min);
            }
            return yArray;
        }
        private void Awake()
        {
            this.AddPoint();
            this.AddPoint();
            this.UpdateLine();
        }
        /// <summary>
        /// The line is drawn in Update, before this frame's LateUpdate re-spacing, so it shows each
        /// re-spacing one frame later.
        /// </summary>
        private void Update()
        {
            this.UpdateLine();
        }
        private void LateUpdate()
        {
            this.RepositionX();
        }
        /// <summary>
        /// Pins the first point to the left edge and spreads the rest evenly to the right edge.
        /// With 3 points the fractions are 0, 0.5 and 1.
        /// </summary>
        private void RepositionX()
        {
            if (this.points.Count < 2)
            {
                return;
            }
            var minX = this.bottomLeft.position.x;
            var maxX = this.topRight.position.x;
            var pos = this.points[0].transform.position;
            pos = new Vector3(minX, pos.y, pos.z);
            this.points[0].transform.position = pos;
            for (int i = 1; i < this.points.Count; i++)
            {
                pos = this.points[i].transform.position;
                pos = new Vector3(Mathf.Lerp(minX, maxX, (float)i / (this.points.Count - 1)), pos.y, pos.z);
                this.points[i].transform.position = pos;
            }
        }
        private void UpdateLine()
        {
            if (this.points.Count < 2)
            {
                return;
            }
            this.line.positionCount = this.points.Count;
            for (int i = 0; i < this.points.Count; i++)
            {
                this.line.SetPosition(i, this.points[i].transform.position);
            }
        }

        /// <summary>
        /// Right-click delete from a GraphPoint; unlike RemovePoint, it removes that exact point,
        /// still keeping at least two.
        /// </summary>
        private void OnPointeDeleteRequest(GraphPoint sender)
        {
            if (this.points.Count <= 2)
            {
                return;
            }
            sender.DeleteRequest -= this.OnPointeDeleteRequest;
            this.points.Remove(sender);
            Destroy(sender.gameObject);
        }
    }
}
