/*
 * Turns troll trigger contacts into outcomes: ice blocks, fire or spike kill; the axe adds one to
 * the saved count and moves up 50.
 */
using UnityEngine;

public class TrollScr : MonoBehaviour {
	public GameObject levelObj;
	
	void OnTriggerEnter(Collider other){
		LevelManagerScr level = levelObj.GetComponent<LevelManagerScr>();
		if(other.tag == "Respawn" || other.gameObject == level.fireObj || other.gameObject == level.snowSpikeFab.GetComponent<SpikeTrapScr>().spikeObj){
			level.DieNow();
		}else if(other.gameObject == level.axeObj){
			PlayerPrefs.SetInt("axe", PlayerPrefs.GetInt("axe") + 1);
			other.transform.Translate(0, 50, 0);
		}
	}
}
