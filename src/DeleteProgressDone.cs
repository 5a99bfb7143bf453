/*
 * Quits the application when its OK button is clicked.
 */
using UnityEngine;

public class DeleteProgressDone : MonoBehaviour
{
    public void OkButtonClick()
    {
        Application.Quit();
    }
}
