/*
 * Keeps its GameObject across scene loads; its serialization callback sends and reads nothing.
 */
using UnityEngine;

public class Variables : Photon.PunBehaviour, IPunObservable
{

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        { //If sending data

        }
        else
        { //If recieving data

        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update () {
	
	}
}
