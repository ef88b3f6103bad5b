// Entry point: plays the Unity player's part. Builds the scenes and prefabs, runs frames in real time and reads typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Host
{
	/// <summary>
	/// Builds the object used for both player kinds: tagged Player, with a Rigidbody2D and a single
	/// child named Pointer, so transform.GetChild(0) returns that child.
	/// </summary>
	static GameObject Cube(string name)
	{
		var g = new GameObject(name) { tag = "Player" };
		g.AddComponent<Rigidbody2D>();
		g.transform.children.Add(new GameObject("Pointer").transform);
		return g;
	}

	/// <summary>
	/// Prefab pool that PhotonNetwork.Spawn calls for each instantiated view. The id PlayerCube
	/// gets a cube with PlayerMovement, and any other id gets a plain object of that name with
	/// Variables. Each result also gets the PhotonView that Spawn reads back to set its ID and
	/// owner.
	/// </summary>
	class Pool : IPunPrefabPool
	{
		public GameObject Instantiate(string id, Vector3 position, Quaternion rotation)
		{
			var g = id == "PlayerCube" ? Cube(id) : new GameObject(id);
			g.transform.position = position;
			g.transform.rotation = rotation;
			g.AddComponent<PhotonView>();
			if (id == "PlayerCube") g.AddComponent<PlayerMovement>(); else g.AddComponent<Variables>();
			return g;
		}

		public void Destroy(GameObject g) => GameObject.Destroy(g);
	}

	/// <summary>
	/// A name starting with # is a view ID, so '#1002' finds the object whose PhotonView has viewID
	/// 1002. Any other name finds the first live object with that name. Both give null when nothing
	/// matches.
	/// </summary>
	static GameObject Get(string n) => n[0] == '#' ? GameObject.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == int.Parse(n[1..]))?.gameObject : GameObject.Find(n);

	/// <summary>
	/// Prints one line per object, adding a key=value piece for each component it has, with numbers
	/// to at most two decimals, such as 'pos=1.5,10'. The tests match these pieces with regular
	/// expressions, so a changed label or format breaks them.
	/// </summary>
	static void Show(GameObject g)
	{
		var p = g.transform.position;
		var s = $"{g.name} pos={p.x:0.##},{p.y:0.##}";
		if (g.GetComponent<RectTransform>() is { } r) s += " scale=" + r.localScale.x;
		if (g.GetComponent<Text>() is { } t) s += $" text='{t.text}' color={t.color.r},{t.color.g},{t.color.b}";
		if (g.GetComponent<InputField>() is { } f) s += $" text='{f.text}'";
		if (g.GetComponent<Rigidbody2D>() is { } b) s += $" vel={b.velocity.x:0.##},{b.velocity.y:0.##}";
		if (g.GetComponent<PhotonView>() is { } v) s += $" view={v.viewID} mine={v.isMine}";
		Console.WriteLine(s);
	}

	/// <summary>
	/// Runs one parsed command. An unknown verb is ignored. A missing object or a command with too
	/// few words throws, and nothing catches that exception in Main.
	/// </summary>
	static void Run(string[] c)
	{
		switch (c[0])
		{
			case "type":
				var g = Get(c[1]);
				// Writes to the object's Text if it has one, otherwise to its InputField.
				if (g.GetComponent<Text>() is { } t) t.text = c[2]; else g.GetComponent<InputField>().text = c[2];
				break;
			case "click":
				var m = c[1].Split('.');
				// 'click LobbyManager.StartGame' calls StartGame on the first live component whose
				// type is named LobbyManager. A third word is passed as the only argument, as in
				// 'click LobbyManager.ShowPanel Main'.
				GameObject.FindObjectsOfType<Component>().First(x => x.GetType().Name == m[0]).Call(m[1], c.Length > 2 ? c[2] : null);
				break;
			// The axis keeps this value until it is set again. A pressed button is added after
			// this frame's Frame has run, so GetButtonDown sees it during the next frame, and then
			// Frame clears it.
			case "axis": Input.axes[c[1]] = float.Parse(c[2]); break;
			case "press": Input.down.Add(c[1]); break;
			// Only x and y are given, so z becomes 0 through the Vector2 to Vector3 conversion.
			case "move": Get(c[1]).transform.position = new Vector2(float.Parse(c[2]), float.Parse(c[3])); break;
			case "collide":
			case "part":
				var a = Get(c[1]); var o = Get(c[2]);
				// Nothing detects contacts, so the message goes to both objects, each given the
				// other as Collision2D.gameObject.
				var e = c[0] == "collide" ? "OnCollisionEnter2D" : "OnCollisionExit2D";
				a.SendMessage(e, new Collision2D { gameObject = o });
				o.SendMessage(e, new Collision2D { gameObject = a });
				break;
			case "show":
				// With no name, every live object is printed. With a name that finds nothing, 'no
				// <name>' is printed, which the tests wait for.
				foreach (var x in c.Length > 1 ? new[] { Get(c[1]) } : GameObject.live.ToArray()) if (x == null) Console.WriteLine("no " + c[1]); else Show(x);
				break;
		}
	}

	static void Main(string[] args)
	{
		// Scenes are built in code under the names LoadLevel takes. Their object names are the
		// ones the tests address with 'show', 'type' and 'move'.
		Application.scenes["Lobby"] = () =>
		{
			var m = new GameObject("LobbyManager");
			m.AddComponent<PhotonView>().viewID = 1;
			m.AddComponent<LobbyManager>();
			m.AddComponent<UserNameManager>();
			foreach (var n in new[] { "Main", "Lobby", "StartGame" }) new GameObject(n).AddComponent<RectTransform>();
			GameObject.Find("StartGame").GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
			foreach (var n in "ConnectingStatus GameNameInputText GameNameText HostStatus JoinGameConnectingStatus InputText Slot0Text Slot1Text Slot2Text Slot3Text UserNameLabel".Split(' ')) new GameObject(n).AddComponent<Text>();
			new GameObject("UserName").AddComponent<InputField>();
		};
		Application.scenes["Level"] = () =>
		{
			new GameObject("RespawnManager").AddComponent<RespawnManager>();
			new GameObject("Cursor");
			new GameObject("Ground");
			new GameObject("MainCamera").AddComponent<MainCamera>();
		};
		Application.scenes["Networking"] = () =>
		{
			new GameObject("Cursor");
			new GameObject("Ground");
			Cube("Player").AddComponent<PlayerControl>().isLocalPlayer = true;
		};
		// Must be set before any PhotonNetwork.Instantiate, because Spawn uses the pool without a
		// null check.
		PhotonNetwork.PrefabPool = new Pool();
		// The first argument names the starting scene, such as 'Networking'. Without one the Lobby
		// scene is loaded.
		Application.LoadLevel(args.Length > 0 ? args[0] : "Lobby");
		var lines = new ConcurrentQueue<string>();
		// Console input is read on a background thread so that a blocked ReadLine never stalls
		// frames. The null queued at end of input makes Main return.
		new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) lines.Enqueue(l); lines.Enqueue(null); }) { IsBackground = true }.Start();
		var clock = Stopwatch.StartNew();
		float until = 0;
		// Frames are paced in real time: frame n starts no earlier than n × deltaTime seconds
		// after start, 0.02 s apart by default. A late frame is made up by running the following
		// ones without sleeping.
		for (double next = 0; ; next += Time.deltaTime)
		{
			while (clock.Elapsed.TotalSeconds < next) Thread.Sleep(1);
			Application.Frame();
			// Takes at most one command per frame, and none before the time set by 'wait'. For
			// example, 'wait 0.8' read at Time.time 3.0 holds back the next command until
			// Time.time reaches 3.8.
			if (Time.time >= until && lines.TryDequeue(out var l))
			{
				if (l == null) return;
				// 'type' splits into at most three parts so that the typed text keeps its spaces:
				// 'type UserName Zed Jr' writes 'Zed Jr'. Other commands split into at most four
				// parts.
				var c = l.Split(' ', l.StartsWith("type") ? 3 : 4);
				if (c[0] == "wait") until = Time.time + float.Parse(c[1]); else Run(c);
			}
		}
	}
}
