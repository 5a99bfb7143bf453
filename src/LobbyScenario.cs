/*
 * A Unity component whose Start and Update methods are empty and do nothing.
 */
using UnityEngine;

public class LobbyScenario : MonoBehaviour
{

    void Start ()
    {
	
	}
	
	void Update ()
    {
	
	}
}
