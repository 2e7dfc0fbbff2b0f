using UnityEngine;

public class SpikeTrapScr : MonoBehaviour {
	public GameObject spikeObj;
	
	void OnTriggerEnter(Collider other){
		if(other.tag == "Player"){
			spikeObj.transform.Translate(0, 1.7f, 0);
		}
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
