using UnityEngine;


public class RespawnManager : Photon.PunBehaviour, IPunObservable
{

	// Use this for initialization
	void Start () {
        // Each client spawns its own networked cube. The integer Range gives x from -10 to 9, at
        // height 10.
        PhotonNetwork.Instantiate("PlayerCube", new Vector2(Random.Range(-10,10),10), transform.rotation, 0);
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        { //If sending data

        }
        else
        { //If recieving data

        }
    }
}
