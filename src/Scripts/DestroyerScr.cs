using UnityEngine;

public class DestroyerScr : MonoBehaviour
{
	// These are the Unity's built-in methods

	// OnTriggerEnter is called when a collider enters this trigger.
	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Respawn")
		{
			Destroy (other.gameObject);
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
