/*
 * Moves the object, when it starts, to the y coordinate of _startPosition and keeps its current
 * world x and z.
 */
using UnityEngine;

namespace Assets.scripts.JewelBay.inGame.Boosts
{
    public class CannonBoostView : MonoBehaviour
    {
        public Vector3 _startPosition;

        void Start()
        {
            Vector3 curPosition = this.gameObject.transform.position;
            this.gameObject.transform.position = new Vector3(curPosition.x, _startPosition.y, curPosition.z);
        }
    }
}
