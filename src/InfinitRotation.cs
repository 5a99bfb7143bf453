/*
 * Spins its object around its own z axis at _rotationSpeed degrees per second, independent of
 * frame rate.
 */
using UnityEngine;

public class InfinitRotation : MonoBehaviour
{
    [SerializeField]
    int _rotationSpeed = 5;
    Vector3 _rotationVector = new Vector3(0, 0, 1);

    void Update()
    {
        Rotate();
    }

    void Rotate()
    {
        transform.Rotate(_rotationVector * _rotationSpeed * Time.deltaTime);
    }

}
