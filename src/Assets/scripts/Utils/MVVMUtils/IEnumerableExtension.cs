using System.Collections;

namespace Assets.Scripts.Utils.MVVMUtils
{
    public static class IEnumerableExtension
    {
        /// <summary>
        /// A hash of the elements in order, so sequences with equal elements hash alike (for
        /// models compared by the contents of their lists); null gives 0.
        /// </summary>
        public static int GetElementsHashCode(this IEnumerable source)
        {
            if (source == null)
            {
                return 0;
            }
            int hash = 17;
            foreach (object element in source)
            {
                hash = hash * 31 + (element == null ? 0 : element.GetHashCode());
            }
            return hash;
        }
    }
}
