/*
 * Plays the drop sound the first time a falling snow block hits anything tagged Floor or Respawn;
 * firstCol then stays set, so later collisions are silent.
 */
using UnityEngine;

public class SnowBlockScr : MonoBehaviour
{
    bool firstCol;
    public GameObject soundDrop;

    void OnCollisionEnter(Collision collision)
    {
        if (!firstCol)
        {          
            if (collision.collider.tag == "Floor" || collision.collider.tag == "Respawn")
            {
                soundDrop.audio.Play();
                firstCol = true;
            }
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
