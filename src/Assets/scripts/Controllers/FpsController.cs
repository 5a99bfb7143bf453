/*
 * Applies the serialized ApplicationFrameRate as Unity's target frame rate once, when the
 * component awakes.
 */
using UnityEngine;
namespace Assets.scripts.Controllers
{
    public class FpsController : MonoBehaviour
    {
        public int ApplicationFrameRate = 30;

        void Awake()
        {
            Application.targetFrameRate = ApplicationFrameRate;
        }
    }
}
