/*
 * Rotates the object by rotationsPerSecond turns per axis, through its Rigidbody in FixedUpdate
 * when it has one, otherwise through its Transform in Update.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
	public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);
 
	private Rigidbody mRb;
	private Transform mTrans;
 
	
	void Start ()
	{
		mTrans = transform;
		mRb = GetComponent<Rigidbody>();
	}
	

	void Update ()
	{
		if (mRb == null)
			ApplyDelta(Time.deltaTime);
	}
 
	void FixedUpdate ()
	{
		if (mRb != null)
			ApplyDelta(Time.deltaTime);
	}
 
	public void ApplyDelta (float delta)
	{
		// Converts turns to degrees, so 0.1 turns per second at a delta of 0.02 gives 0.72
		// degrees.
		delta *= 360;
		Quaternion rot = Quaternion.Euler(rotationsPerSecond * delta);
 
		if (mRb == null)
		{
			mTrans.rotation = mTrans.rotation * rot;
		}
		else
		{
			mRb.MoveRotation(mRb.rotation * rot);
		}
	}
}
