/*
 * Hands out pooled trails by name, choosing the first pool whose GameObject name matches. An
 * unknown name throws instead of returning null.
 */
using System;
using Assets.modules.utils.pool;
using UnityEngine;

namespace InGame
{
    public class BlockTrailProvider : MonoBehaviour
    {
        public ObjectPoolWrapper[] pools;

        public BlockTrail GetBlockTrail(string trailName)
        {
            var pool = GetPool(trailName);
            if (pool == null)
            {
                throw new Exception("BlockTrailProvider " + name + " doesnt have BlockTrail " + trailName);
            }

            return pool.getObject<BlockTrail>();
        }

        private ObjectPoolWrapper GetPool(string trailName)
        {
            // Linear search on every request, so duplicate names resolve to the earliest entry in
            // the array.
            for (var i = 0; i < pools.Length; i++)
            {
                if (pools[i].name == trailName)
                {
                    return pools[i];
                }
            }

            return null;
        }
    }
}
