// Stand-in for the Vexe framework's runtime extension methods that the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vexe.Runtime.Extensions
{
    public static class VexeExtensions
    {
        /// <summary>Equal within 0.0001 on every axis.</summary>
        public static bool ApproxEqual(this Vector3 left, Vector3 right)
        {
            const float epsilon = 1e-4f;
            return Mathf.Abs(left.x - right.x) < epsilon
                && Mathf.Abs(left.y - right.y) < epsilon
                && Mathf.Abs(left.z - right.z) < epsilon;
        }

        public static void Foreach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
