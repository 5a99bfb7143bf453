/*
 * Spawns components from one prefab through LeanPool and returns each one to the pool when it
 * raises its destroyed event. When _isNguiScoreStar is set, the spawned object is also parented
 * under the given transform, its local transform is reset and its layer is copied from the parent;
 * otherwise parent is ignored.
 */
using Lean;
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame
{
    public class JBDestroyableBehaviourFactory : MonoBehaviour
    {
        public JBDestroyableBehaviour _destroyableBehaviourPrefab;
        public bool _isNguiScoreStar;

        public JBDestroyableBehaviour CreateBehaviour(Transform parent)
        {
            JBDestroyableBehaviour destroyable =
                LeanPool.Spawn(_destroyableBehaviourPrefab);

            if (_isNguiScoreStar)
            {
                Transform tr = destroyable.transform;
                tr.parent = parent.transform;
                tr.localPosition = Vector3.zero;
                tr.localRotation = Quaternion.identity;
                tr.localScale = Vector3.one;
                destroyable.gameObject.layer = parent.gameObject.layer;
            }

            destroyable.DestroyedEvent += OnBehaviourDestroyedEvent;
            return destroyable;
        }

        private void OnBehaviourDestroyedEvent(JBDestroyableBehaviour sender)
        {
            // The handler is removed before despawning, so an instance that is spawned again does
            // not carry two copies of this handler.
            sender.DestroyedEvent -= OnBehaviourDestroyedEvent;
            LeanPool.Despawn(sender);
        }
    }
}
