/*
 * Maps link-bit values to explosion pools and hands out pooled BlockExplosionView instances. The
 * map is built lazily from _linkBits and _explPools through CollectionUtils.CreateMap.
 */
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.pool;
using UnityEngine;

public class BlockExplosionViewFactoyController : MonoBehaviour
{
    public List<ObjectPoolWrapper> _explPools;
    public List<int> _linkBits;
    private Dictionary<int, ObjectPoolWrapper> _explPoolMap;

    private Dictionary<int, ObjectPoolWrapper> explPoolMap
    {
        get
        {
            // Built only on first access; later changes to _linkBits or _explPools are not seen.
            // Dictionary.Add throws if the source map yields the same key twice.
            if (_explPoolMap == null)
            {
                var map = CollectionUtils.CreateMap(_linkBits, _explPools);
                _explPoolMap = new Dictionary<int, ObjectPoolWrapper>();
                
                foreach (KeyValuePair<object, object> keyValuePair in map)
                {
                    _explPoolMap.Add((int)keyValuePair.Key, keyValuePair.Value as ObjectPoolWrapper);
                }
            }

            return _explPoolMap;
        }
    }

    public BlockExplosionView createExplosion(int linkBit)
    {
        ObjectPoolWrapper explosionPool;
        // An unknown link bit logs a warning and returns null, so callers must handle a null
        // explosion.
        if (!explPoolMap.TryGetValue(linkBit, out explosionPool))
        {
            Debug.LogWarning(string.Format("map can not contain {0}!", linkBit));
            return null;
        }
        

        var blockExplosionView = explosionPool.getObject<BlockExplosionView>();

        return blockExplosionView;
    }
}
