/*
 * Plays the movie at the serialized path full screen, with the controls hidden.
 */
using UnityEngine;

public class TestVideoRunner : MonoBehaviour
{
	[SerializeField] string path;
	public void Run()
	{
		Handheld.PlayFullScreenMovie(path, new Color(0, 0, 0, 0), FullScreenMovieControlMode.Hidden);	
	}
}
