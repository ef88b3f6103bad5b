/*
 * End-to-end tests that start the PhotonServer program and one or more Host processes, drive each
 * Host with text commands on standard input and wait for matching lines on its standard output.
 * The constructor finds a free port and starts the server. Start launches a program with
 * PHOTON_SERVER pointing at that server, in a new temporary working directory unless one is given,
 * so each client begins without a PlayerPrefs.txt. Client.Show sends a 'show' command again every
 * 200 ms until a printed line matches or 30 seconds pass, which absorbs network and frame delays.
 * Dispose kills every process a test started.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

public class GameTests : IDisposable
{
	readonly List<Process> started = [];
	readonly string server;

	public GameTests()
	{
		// Port 0 makes the system choose a free port. Its number is read and the listener released
		// so the server can bind that port.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		var port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		server = "localhost:" + port;
		// Waiting for the 'listening' line means the server accepts connections before any Host
		// starts.
		Start("PhotonServer", port.ToString()).Log("listening");
	}

	public void Dispose() => started.ForEach(p => p.Kill(true));

	Client Start(string program, string arg = "", string dir = null)
	{
		var i = new ProcessStartInfo("dotnet", $"{AppContext.BaseDirectory}{program}.dll {arg}") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir ?? Directory.CreateTempSubdirectory().FullName };
		i.Environment["PHOTON_SERVER"] = server;
		var c = new Client(Process.Start(i));
		started.Add(c.process);
		return c;
	}

	/// <summary>
	/// Saves a user name, types the room name into the given field and clicks the given
	/// LobbyManager method. It then waits until GameNameText shows the room, which happens only
	/// once the room was entered.
	/// </summary>
	Client Enter(string name, string input, string method, string room)
	{
		var c = Start("Host");
		c.Do($"type UserName {name}", "click UserNameManager.SaveUserName", $"type {input} {room}", "click LobbyManager." + method);
		c.Show("GameNameText", $"text='{room}'");
		return c;
	}

	Client Host(string room) => Enter("Ann", "GameNameInputText", "CreateGame", room);

	Client Join(string room) => Enter("Bob", "InputText", "JoinRoom", room);

	(Client, Client) Pair(string room) => (Host(room), Join(room));

	/// <summary>
	/// View 1002 is the host's second instantiated view (actor 1 × 1000 + 2), after the
	/// ScoreKeeper's 1001. Waiting for mine=True shows that the level has loaded and the host's
	/// cube exists.
	/// </summary>
	Client Level()
	{
		var c = Host("Solo");
		c.Do("click LobbyManager.StartGame", "move Cursor 1000 10");
		c.Show("#1002", "mine=True");
		return c;
	}

	[Fact]
	public void PlayerNameIsSavedAndRestoredAfterARestart()
	{
		var dir = Directory.CreateTempSubdirectory().FullName;
		var a = Start("Host", "", dir);
		a.Do("type UserName Zed", "click UserNameManager.SaveUserName");
		a.Show("UserNameLabel", "text='Zed '");
		// Closing standard input makes the Host's command loop return, so the process exits on its
		// own after the name was saved into dir.
		a.process.StandardInput.Close();
		Assert.True(a.process.WaitForExit(20000));
		// The second process shares dir, so it reads the PlayerPrefs.txt written by the first.
		var b = Start("Host", "", dir);
		b.Show("UserName", "text='Zed'");
		b.Do("type GameNameInputText R1", "click LobbyManager.CreateGame");
		b.Show("Slot0Text", "text='Zed'");
	}

	[Fact]
	public void LobbyStartsHiddenAndPanelsShowAndHide()
	{
		var a = Start("Host");
		a.Show("Main", "scale=0");
		a.Show("Lobby", "scale=0");
		a.Do("click LobbyManager.ShowPanel Main");
		a.Show("Main", "scale=1");
		a.Do("click LobbyManager.HidePanel Main");
		a.Show("Main", "scale=0");
	}

	[Fact]
	public void HostingShowsTheLobbyAndANameInUseFails()
	{
		var a = Host("R3");
		a.Show("Lobby", "scale=1");
		a.Show("StartGame", "scale=1");
		a.Show("Slot0Text", "text='Ann '");
		a.Show("ScoreKeeper", "view=1001 mine=True");
		var b = Start("Host");
		b.Do("type GameNameInputText R3", "click LobbyManager.CreateGame");
		// The server already has room R3, so this create fails.
		b.Show("HostStatus", "text='Create Room Failed'");
	}

	[Fact]
	public void JoiningByNameFillsTheSlotsOnBothClientsAndAnUnknownNameFails()
	{
		var (a, b) = Pair("R4");
		b.Show("Slot0Text", "text='Ann '");
		b.Show("Slot1Text", "text='Bob '");
		a.Show("Slot1Text", "text='Bob '");
		var c = Start("Host");
		c.Do("type InputText Nowhere", "click LobbyManager.JoinRoom");
		c.Show("JoinGameConnectingStatus", "text='Game does not exist' color=1,0,0");
	}

	[Fact]
	public void QuickMatchJoinsAnOpenRoom()
	{
		Host("R5");
		var b = Start("Host");
		b.Do("click LobbyManager.MatchMake");
		b.Show("GameNameText", "text='R5'");
		b.Show("Slot0Text", "text='Ann '");
	}

	[Fact]
	public void QuickMatchWithNoRoomShowsTheMessageInRed()
	{
		var a = Start("Host");
		a.Do("click LobbyManager.MatchMake");
		a.Show("ConnectingStatus", "text='No match found' color=1,0,0");
	}

	[Fact]
	public void LeavingDestroysTheScoreKeeperOnEveryClient()
	{
		var (a, b) = Pair("R6");
		b.Show("ScoreKeeper", "view=1001 mine=False");
		a.Do("click LobbyManager.LeaveRoom");
		a.Log("Left Game");
		a.Show("ScoreKeeper", "^no ScoreKeeper");
		b.Show("ScoreKeeper", "^no ScoreKeeper");
	}

	[Fact]
	public void StartGameOnTheMasterLoadsTheLevelEverywhereAndKeepsTheScoreKeeper()
	{
		var (a, b) = Pair("R7");
		a.Do("click LobbyManager.StartGame");
		foreach (var c in new[] { a, b })
		{
			c.Show("RespawnManager", "^RespawnManager ");
			c.Show("ScoreKeeper", "view=1001");
			c.Show("LobbyManager", "^no LobbyManager");
		}
	}

	[Fact]
	public void StartGameOnANonMasterDoesNothing()
	{
		var (_, b) = Pair("R7b");
		b.Do("click LobbyManager.StartGame");
		b.Show("RespawnManager", "^no RespawnManager");
		b.Show("LobbyManager", "^LobbyManager ");
	}

	[Fact]
	public void EveryClientGetsEachPlayersCube()
	{
		var (a, b) = Pair("R8");
		a.Do("click LobbyManager.StartGame");
		// The predicate accepts any line, so this only reads the cube's position for the checks
		// that follow and for comparing with the other client.
		var p = a.Show("#1002", "pos", v => true);
		Assert.InRange(p[0], -10, 9);
		Assert.Equal(10, p[1]);
		// #2001 is the joining client's cube, the first view of actor 2.
		a.Show("#2001", "mine=False");
		b.Show("#2001", "mine=True");
		// Exact equality: the joining client must spawn the cube at the position that was
		// announced.
		b.Show("#1002", "pos", v => v[0] == p[0] && v[1] == p[1]);
	}

	[Fact]
	public void TheOtherClientMirrorsMovesAndJumpsAndABumpPausesTheLerp()
	{
		var (a, b) = Pair("R9");
		a.Do("click LobbyManager.StartGame");
		var p = b.Show("#1002", "pos", v => v[1] == 10);
		a.Do("axis Horizontal 1");
		a.Show("#1002", "vel", v => v[0] > 0);
		b.Show("#1002", "pos", v => v[0] > p[0] + 1);
		a.Do("press Jump");
		b.Log("Disabled Position Syncronization for PlayerCube");
		b.Log("Enabled Position Syncronization for PlayerCube");
		b.Do("collide #1002 #2001");
		// Count 2 needs a second 'Disabled' line, this time caused by the collision rather than
		// the jump.
		b.Log("Disabled Position Syncronization for PlayerCube", 2);
	}

	[Fact]
	public void OneMoreJumpInTheAirUntilLanding()
	{
		var a = Level();
		a.Do("press Fire1", "press Jump");
		a.Show("#1002", "vel", v => v[1] > 5);
		// A jump after 0.8 s in the air must leave the vertical speed below 1. Only after a
		// contact with Ground does a jump lift the speed above 7 again.
		a.Do("wait 0.8", "press Jump");
		a.Show("#1002", "vel", v => v[1] < 1);
		a.Do("collide #1002 Ground", "press Jump");
		a.Show("#1002", "vel", v => v[1] > 7);
	}

	[Fact]
	public void DashAgainOnlyAfterLandingAndTheCooldown()
	{
		var a = Level();
		a.Do("press Fire1");
		a.Show("#1002", "vel", v => v[0] > 20);
		a.Do("wait 0.8", "collide #1002 Ground", "press Fire1");
		a.Show("#1002", "vel", v => v[0] < 5);
		a.Do("wait 0.6", "press Fire1");
		a.Show("#1002", "vel", v => v[0] > 20);
		a.Do("wait 1.3", "press Fire1");
		a.Show("#1002", "vel", v => v[0] < 10);
	}

	[Fact]
	public void UNetPlayerMovesAndJumpsThroughItsCommand()
	{
		var a = Start("Host", "Networking");
		a.Do("axis Horizontal 1");
		a.Show("Player", "vel", v => v[0] > 0);
		a.Do("press Jump");
		a.Show("Player", "vel", v => v[1] > 7);
	}

	[Fact]
	public void QuitEndsTheProgram()
	{
		var a = Start("Host");
		a.Do("click LobbyManager.QuitGame");
		Assert.True(a.process.WaitForExit(20000));
	}
}

public class Client
{
	public readonly Process process;
	readonly List<string> lines = [];

	public Client(Process p)
	{
		process = p;
		// Output arrives on another thread, hence the lock. A null Data marks the end of the
		// stream and is not stored.
		p.OutputDataReceived += (_, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
		p.BeginOutputReadLine();
	}

	public void Do(params string[] commands)
	{
		foreach (var c in commands) process.StandardInput.WriteLine(c);
	}

	/// <summary>
	/// Looks for a line accepted by ok. With a command, only lines printed after the first send
	/// count, and the command is sent again every 200 ms, so an earlier stale line cannot match.
	/// Without one, as in Log, all output counts. count picks the count-th match, so count 2 needs
	/// two matching lines. After 30 s the test fails, showing the last five lines.
	/// </summary>
	string Until(Func<string, bool> ok, string command = null, int count = 1)
	{
		int from;
		lock (lines) from = command == null ? 0 : lines.Count;
		for (var t = Stopwatch.StartNew(); t.Elapsed.TotalSeconds < 30; Thread.Sleep(200))
		{
			if (command != null) Do(command);
			lock (lines) if (lines.Skip(from).Where(ok).Skip(count - 1).FirstOrDefault() is { } l) return l;
		}
		lock (lines) Assert.Fail($"nothing matched after '{command}':\n" + string.Join("\n", lines.TakeLast(5)));
		return null;
	}

	public void Log(string text, int count = 1) => Until(l => l.Contains(text), null, count);

	public void Show(string obj, string pattern) => Until(l => Regex.IsMatch(l, pattern), "show " + obj);

	public float[] Show(string obj, string key, Func<float[], bool> ok)
	{
		float[] v = null;
		// Reads the two numbers after key=, so 'pos=1.5,10' gives [1.5, 10]. v holds the pair of
		// the line that matched when Until returns.
		Until(l => Regex.Match(l, key + @"=(\S+),(\S+)") is { Success: true } m && ok(v = [float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value)]), "show " + obj);
		return v;
	}
}
