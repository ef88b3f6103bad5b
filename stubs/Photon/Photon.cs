// Replacement for the Photon PUN classic client: rooms, players, views, RPCs and serialization over TCP to the Photon server.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView => GetComponent<PhotonView>();
	}

	public class PunBehaviour : MonoBehaviour
	{
		public virtual void OnConnectedToMaster() { }
		public virtual void OnCreatedRoom() { }
		public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnLeftRoom() { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
	}
}

public enum PhotonTargets { All }
public class PunRPCAttribute : System.Attribute { }
/// <summary>
/// Always empty here, whereas in PUN it carries the sender, the view and a timestamp.
/// </summary>
public struct PhotonMessageInfo { }
public class PhotonPlayer { public string NickName; }

public class Room
{
	public string Name;
	internal int max;
	public int MaxPlayers { get => max; set { max = value; PhotonNetwork.Send("M\t" + value); } }
	public int PlayerCount => PhotonNetwork.playerList.Length;
}

public class PhotonStream
{
	public bool isWriting;
	internal Queue<object> data = new();
	public void SendNext(object o) => data.Enqueue(o);
	public object ReceiveNext() => data.Dequeue();
}

public class PhotonView : Component
{
	public int viewID;
	internal int owner;
	internal string prefab;
	public bool isMine => owner == PhotonNetwork.actor;

	public void RPC(string method, PhotonTargets target, params object[] args)
	{
		PhotonNetwork.Send("X\t" + viewID + "\t" + method, args);
		Run(method, args);
	}

	internal void Run(string method, object[] args)
	{
		foreach (var c in gameObject.comps.ToList())
		{
			var m = c.GetType().GetMethod(method);
			if (m?.GetCustomAttribute<PunRPCAttribute>() != null) m.Invoke(c, args);
		}
	}

	internal void Observe(PhotonStream s)
	{
		foreach (var o in gameObject.comps.OfType<IPunObservable>().ToList()) o.OnPhotonSerializeView(s, new PhotonMessageInfo());
	}
}

class PhotonHandler : MonoBehaviour
{
	void Update() => PhotonNetwork.Work();
}

public static class PhotonNetwork
{
	public static string playerName = "";
	public static Room room;
	/// <summary>
	/// Players are only ever added, by the P message. Unlike PUN, no one is removed on leaving and
	/// no disconnect callback runs.
	/// </summary>
	public static PhotonPlayer[] playerList = { };
	public static IPunPrefabPool PrefabPool;
	internal static int actor;
	static PhotonPlayer me;
	static int views, frame;
	static StreamWriter w;
	static ConcurrentQueue<string> inbox = new();

	public static bool isMasterClient => room != null && playerList[0] == me;

	public static void ConnectUsingSettings(string version)
	{
		// The version argument is ignored. The address comes from the PHOTON_SERVER variable
		// instead of PUN's server settings.
		var a = (System.Environment.GetEnvironmentVariable("PHOTON_SERVER") ?? "localhost:5055").Split(':');
		var s = new TcpClient(a[0], int.Parse(a[1])).GetStream();
		w = new StreamWriter(s) { AutoFlush = true };
		var r = new StreamReader(s);
		new Thread(() => { try { for (string l; (l = r.ReadLine()) != null;) inbox.Enqueue(l); } catch (IOException) { } }) { IsBackground = true }.Start();
		inbox.Enqueue("K");
		var g = new GameObject("PhotonMono");
		g.AddComponent<PhotonHandler>();
		GameObject.DontDestroyOnLoad(g);
	}

	public static void CreateRoom(string name) => Send("C\t" + name + "\t" + playerName);
	public static void JoinRoom(string name) => Send("J\t" + name + "\t" + playerName);
	public static void JoinRandomRoom() => Send("R\t" + playerName);
	/// <summary>
	/// Unlike PUN, leaving does not destroy this client's networked objects locally, and other
	/// clients do not clean them up either.
	/// </summary>
	public static void LeaveRoom() => inbox.Enqueue("L");
	public static void LoadLevel(string name) => Application.LoadLevel(name);

	public static GameObject Instantiate(string prefab, Vector3 position, Quaternion rotation, byte group)
	{
		// The group argument is ignored.
		var v = Spawn(prefab, actor * 1000 + ++views, actor, position, rotation);
		Announce(v);
		return v.gameObject;
	}

	public static void Destroy(GameObject g)
	{
		if (g == null) { Debug.Log("PhotonNetwork.Destroy: no object"); return; }
		// There is no ownership check, so any client can destroy any view. PUN refuses unless the
		// view is its own or it is the master client.
		Send("D\t" + g.GetComponent<PhotonView>().viewID);
		PrefabPool.Destroy(g);
	}

	internal static void Send(string head, params object[] values) => w.WriteLine(head + string.Concat(values.Select(v => "\t" + Encode(v))));

	static PhotonView Spawn(string prefab, int id, int owner, Vector3 position, Quaternion rotation)
	{
		var v = PrefabPool.Instantiate(prefab, position, rotation).GetComponent<PhotonView>();
		v.viewID = id;
		v.owner = owner;
		v.prefab = prefab;
		return v;
	}

	static void Announce(PhotonView v) => Send("I\t" + v.prefab + "\t" + v.viewID + "\t" + v.owner, v.transform.position, v.transform.rotation);

	static PhotonView Find(string id) => GameObject.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == int.Parse(id));

	static string Encode(object o) => o switch
	{
		Vector2 v => "v" + v.x + "," + v.y,
		Vector3 v => "V" + v.x + "," + v.y + "," + v.z,
		Quaternion q => "q" + q.x + "," + q.y + "," + q.z + "," + q.w,
		float f => "f" + f,
		bool b => "b" + b,
		int i => "i" + i,
		_ => "s" + o
	};

	static object Decode(string s)
	{
		var t = s.Substring(1);
		float f(int i) => float.Parse(t.Split(',')[i]);
		return s[0] switch
		{
			'v' => new Vector2(f(0), f(1)),
			'V' => new Vector3(f(0), f(1), f(2)),
			'q' => new Quaternion(f(0), f(1), f(2), f(3)),
			'f' => f(0),
			'b' => bool.Parse(t),
			'i' => int.Parse(t),
			_ => t
		};
	}

	static void Callback(string name, params object[] args)
	{
		foreach (var b in GameObject.FindObjectsOfType<UnityEngine.MonoBehaviour>()) b.Call(name, args);
	}

	internal static void Work()
	{
		while (inbox.TryDequeue(out var l))
		{
			var m = l.Split('\t');
			switch (m[0])
			{
				case "K": Callback("OnConnectedToMaster"); break;
				case "L": Callback("OnLeftRoom"); Send("L"); room = null; break;
				case "C":
				case "J":
					room = new Room { Name = m[1], max = int.Parse(m[2]) };
					actor = int.Parse(m[3]);
					playerList = m.Skip(4).Select(n => new PhotonPlayer { NickName = n }).ToArray();
					me = playerList.Last();
					if (m[0] == "C") Callback("OnCreatedRoom");
					Callback("OnJoinedRoom");
					break;
				case "P":
					var p = new PhotonPlayer { NickName = m[1] };
					playerList = playerList.Append(p).ToArray();
					Callback("OnPhotonPlayerConnected", p);
					foreach (var v in GameObject.FindObjectsOfType<PhotonView>()) if (v.isMine && v.prefab != null) Announce(v);
					break;
				case "F": Callback(m[1] == "C" ? "OnPhotonCreateRoomFailed" : m[1] == "J" ? "OnPhotonJoinRoomFailed" : "OnPhotonRandomJoinFailed", (object)new object[] { short.Parse(m[2]), m[3] }); break;
				case "I": if (Find(m[2]) == null) Spawn(m[1], int.Parse(m[2]), int.Parse(m[3]), (Vector3)Decode(m[4]), (Quaternion)Decode(m[5])); break;
				case "D": var d = Find(m[1]); if (d != null) PrefabPool.Destroy(d.gameObject); break;
				case "X": Find(m[1])?.Run(m[2], m.Skip(3).Select(Decode).ToArray()); break;
				case "S": Find(m[1])?.Observe(new PhotonStream { data = new(m.Skip(2).Select(Decode)) }); break;
			}
		}
		if (++frame % 5 == 0 && room != null)
			foreach (var v in GameObject.FindObjectsOfType<PhotonView>().Where(v => v.isMine))
			{
				var s = new PhotonStream { isWriting = true };
				v.Observe(s);
				if (s.data.Count > 0) Send("S\t" + v.viewID, s.data.ToArray());
			}
	}
}
