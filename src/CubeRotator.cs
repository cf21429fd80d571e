/*
 * Spins the transform about its local forward axis at speed degrees per second each frame, until
 * togglePauseRotation flips the pause flag.
 */
using UnityEngine;

public class CubeRotator : MonoBehaviour
{
	public float speed = 15f;
	bool shouldRotate = true;
	Transform cube;
	
	void Start()
	{
		cube = GetComponent<Transform>();
	}
	
	
	void Update()
	{
		if( shouldRotate )
			cube.Rotate( Vector3.forward, Time.deltaTime * speed );
	}
	
	
	// pauses or resumes the rotation
	public void togglePauseRotation()
	{
		print( "toggle pause" );
		shouldRotate = !shouldRotate;
	}

}
