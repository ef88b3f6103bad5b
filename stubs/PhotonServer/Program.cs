// Stand-in for the Photon server: rooms by name on loopback TCP; joins are told to the room, all else is relayed to the others there.
using System.Net;
using System.Net.Sockets;

var rooms = new Dictionary<string, Room>();
var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 5055);
listener.Start();
Console.WriteLine("Photon server stand-in listening on " + listener.LocalEndpoint);
while (true)
{
	var c = new Client(listener.AcceptTcpClient());
	new Thread(() => Serve(c)).Start();
}

void Serve(Client c)
{
	try { for (string l; (l = c.reader.ReadLine()) != null;) lock (rooms) Handle(c, l); }
	catch (IOException) { }
	lock (rooms) Leave(c);
}

void Handle(Client c, string l)
{
	var m = l.Split('\t');
	switch (m[0])
	{
		case "C":
			if (rooms.ContainsKey(m[1])) c.Send("F\tC\t32766\tA game with the specified id already exists.");
			else Enter(c, rooms[m[1]] = new Room { name = m[1] }, "C", m[2]);
			break;
		case "J":
			if (!rooms.TryGetValue(m[1], out var r)) c.Send("F\tJ\t32758\tGame does not exist");
			else if (r.Full) c.Send("F\tJ\t32765\tGame full");
			else Enter(c, r, "J", m[2]);
			break;
		case "R":
			r = rooms.Values.FirstOrDefault(p => !p.Full);
			if (r == null) c.Send("F\tR\t32760\tNo match found");
			else Enter(c, r, "J", m[1]);
			break;
		case "L": Leave(c); break;
		case "M": c.room.max = int.Parse(m[1]); break;
		// Unlike the Photon server, which can keep instantiation events in a room cache for
		// players who join later, this relays each line only to the players present now. Late
		// joiners get existing views only because clients announce them again on P.
		default: foreach (var o in c.room?.players ?? []) if (o != c) o.Send(l); break;
	}
}

void Enter(Client c, Room r, string op, string nick)
{
	Leave(c);
	c.nick = nick;
	foreach (var o in r.players) o.Send("P\t" + c.nick);
	r.players.Add(c);
	c.room = r;
	c.Send($"{op}\t{r.name}\t{r.max}\t{++r.actors}\t" + string.Join("\t", r.players.Select(p => p.nick)));
}

void Leave(Client c)
{
	if (c.room == null) return;
	c.room.players.Remove(c);
	if (c.room.players.Count == 0) rooms.Remove(c.room.name);
	c.room = null;
}

class Room
{
	public string name;
	public int max, actors;
	public List<Client> players = [];
	public bool Full => max > 0 && players.Count >= max;
}

class Client(TcpClient t)
{
	public StreamReader reader = new(t.GetStream());
	StreamWriter writer = new(t.GetStream()) { AutoFlush = true };
	public Room room;
	public string nick;

	public void Send(string l)
	{
		try { writer.WriteLine(l); } catch (IOException) { }
	}
}
