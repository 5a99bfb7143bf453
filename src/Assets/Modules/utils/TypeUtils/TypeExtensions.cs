using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Modules.utils.TypeUtils
{
    /// <summary>
    /// Helpers for untyped collections: each returns plain objects that callers cast themselves.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// A new list with every element of the sequence, nulls included, in order.
        /// </summary>
        public static List<object> CastTo(this IEnumerable source)
        {
            List<object> result = new List<object>();
            foreach (object element in source)
            {
                result.Add(element);
            }
            return result;
        }

        /// <summary>
        /// A new list with the elements that are of type (or derive from it), in order; nulls are
        /// left out.
        /// </summary>
        public static List<object> CastTo(this IEnumerable source, Type type)
        {
            List<object> result = new List<object>();
            foreach (object element in source)
            {
                if (element != null && type.IsInstanceOfType(element))
                {
                    result.Add(element);
                }
            }
            return result;
        }

        /// <summary>
        /// The first element, or null for an empty sequence.
        /// </summary>
        public static object FirstOrDefaultElement(this IEnumerable source)
        {
            foreach (object element in source)
            {
                return element;
            }
            return null;
        }

        /// <summary>
        /// The last element, or null for an empty sequence.
        /// </summary>
        public static object LastOrDefaultElement(this IEnumerable source)
        {
            IList list = source as IList;
            if (list != null)
            {
                return list.Count > 0 ? list[list.Count - 1] : null;
            }
            object last = null;
            foreach (object element in source)
            {
                last = element;
            }
            return last;
        }
    }
}
