/*
 * Moves the object every frame toward the world point under the mouse, placed distanceFromCamera
 * units in front of the main camera, with smoothing that does not depend on frame rate.
 */
namespace BrateLor.ParticleSystems.Demos
{
    using UnityEngine;

    [System.Serializable]
    public class FollowMouse : MonoBehaviour
    {
        public float speed = 8.0f;
        public float distanceFromCamera = 5.0f;

        private void Awake()
        {

        }

        void Start()
        {

        }

        void Update()
        {
            Vector3 mousePos = Input.mousePosition;

            mousePos.z = distanceFromCamera;

            Vector3 temporary = Camera.main.ScreenToWorldPoint(mousePos);
            // At speed 8 and 60 fps the step is 1 - e^(-8/60), about 0.125 of the remaining
            // distance per frame.
            Vector3 target = Vector3.Lerp(transform.position, temporary, 1 - Mathf.Exp(-speed * Time.deltaTime));

            transform.position = target;
        }

        private void LateUpdate()
        {

        }
    }
}
