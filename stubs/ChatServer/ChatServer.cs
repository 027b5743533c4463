// A small working replacement for the chat server that the client in src/ talks to, not the real server: accounts,
// friends, friend requests, rooms and chat, kept in memory, on 127.0.0.1 only.
// Every message both ways: a 12-byte head (the body's length, big-endian, then 8 zero bytes), then a UTF-8 LitJson body.
// Run: dotnet run --project stubs/ChatServer [port]   (default 8011, the client's Const.server_port)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

public class ChatServer {
    // The values of the client's Const.Act.
    private const int ACT_SIGNUP = 0, ACT_SIGNIN = 1, ACT_CHATF = 2, ACT_ACKSIGNUP = 3, ACT_ACKSIGNIN = 4, ACT_ADDFA = 5,
        ACT_ADDFB = 6, ACT_ACKADDFA = 8, ACT_CHATR = 9, ACT_ADDR = 12;

    private class User {
        public int id;
        public string account, name, password;
        public Socket socket; // null while offline
        public readonly HashSet<int> friends = new HashSet<int>();
        public readonly HashSet<int> rooms = new HashSet<int>();
        public readonly List<JsonData> waiting = new List<JsonData>(); // sent at the next sign-in
    }

    private readonly object gate = new object();
    private readonly TcpListener listener;
    private readonly List<Socket> connections = new List<Socket>();
    private readonly List<User> users = new List<User>(); // user id n at index n - 1
    private readonly List<string> rooms = new List<string>(); // room id n (from 1) at index n - 1
    private readonly HashSet<(int asker, int asked)> requests = new HashSet<(int, int)>();

    public ChatServer(int port) {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Stop() {
        listener.Stop();
        lock (gate) {
            foreach (Socket socket in connections)
                socket.Close();
        }
    }

    public static void Main(string[] args) {
        var server = new ChatServer(args.Length > 0 ? int.Parse(args[0]) : 8011);
        Console.WriteLine("chat server on 127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    private void Accept() {
        try {
            while (true) {
                Socket socket = listener.AcceptSocket();
                lock (gate)
                    connections.Add(socket);
                new Thread(() => Serve(socket)) { IsBackground = true }.Start();
            }
        }
        catch (Exception e) when (e is SocketException || e is InvalidOperationException) { // stopped
        }
    }

    private void Serve(Socket socket) {
        User user = null;
        var head = new byte[12];
        try {
            while (ReadFull(socket, head)) {
                var body = new byte[IPAddress.NetworkToHostOrder(BitConverter.ToInt32(head, 0))];
                if (!ReadFull(socket, body))
                    break;
                JsonData json = JsonMapper.ToObject(Encoding.UTF8.GetString(body));
                lock (gate)
                    user = Handle(socket, user, json);
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is JsonException) {
        }
        lock (gate) {
            if (user != null && user.socket == socket)
                user.socket = null; // signed out
            connections.Remove(socket);
        }
        socket.Close();
    }

    // Fills the buffer; false when the other side closed first.
    public static bool ReadFull(Socket socket, byte[] buffer) {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None)) == 0)
                return false;
        return true;
    }

    // Handles one message on the connection of user (null before sign-in) and returns the connection's user.
    private User Handle(Socket socket, User user, JsonData json) {
        int act = (int)json["act"];
        if (act == ACT_SIGNUP) {
            bool free = Find((string)json["account"]) == null;
            if (free)
                users.Add(new User { id = users.Count + 1, account = (string)json["account"], name = (string)json["name"], password = (string)json["password"] });
            Send(socket, new JsonData { ["act"] = ACT_ACKSIGNUP, ["state"] = free });
            return user;
        }
        if (act == ACT_SIGNIN)
            return SignIn(socket, user, Find((string)json["account"]), (string)json["password"]);
        if (user == null)
            return null;
        switch (act) {
            case ACT_ADDFA:
                User asked = Find((string)json["account"]);
                int state = asked == null ? -1 : asked == user ? -2 : user.friends.Contains(asked.id) ? -3 : 0;
                Send(socket, new JsonData { ["act"] = ACT_ACKADDFA, ["state"] = state });
                if (state == 0) {
                    requests.Add((user.id, asked.id));
                    Deliver(asked, new JsonData { ["act"] = ACT_ADDFA, ["id"] = user.id, ["name"] = user.name });
                }
                break;
            case ACT_ADDFB:
                int askerId = (int)json["id"];
                if (requests.Remove((askerId, user.id))) {
                    user.friends.Add(askerId);
                    users[askerId - 1].friends.Add(user.id);
                    Deliver(users[askerId - 1], new JsonData { ["act"] = ACT_ADDFB, ["id"] = user.id, ["name"] = user.name });
                }
                break;
            case ACT_CHATF:
                int friendId = (int)json["id"];
                if (user.friends.Contains(friendId))
                    Deliver(users[friendId - 1], new JsonData { ["act"] = ACT_CHATF, ["id"] = user.id, ["text"] = json["text"] });
                break;
            case ACT_CHATR:
                int roomId = (int)json["id"];
                var sender = new JsonData();
                sender.Add(user.id);
                sender.Add(user.name);
                var message = new JsonData { ["act"] = ACT_CHATR, ["id"] = roomId, ["sender"] = sender, ["text"] = json["text"], ["sendtime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
                foreach (User member in users.Where(u => u.socket != null && (roomId == 0 || u.rooms.Contains(roomId))))
                    Send(member.socket, message);
                break;
            case ACT_ADDR: // joins the room of that name, made when there is none
                string roomName = (string)json["name"];
                if (!rooms.Contains(roomName))
                    rooms.Add(roomName);
                int joined = rooms.IndexOf(roomName) + 1;
                user.rooms.Add(joined);
                Send(socket, new JsonData { ["act"] = ACT_ADDR, ["id"] = joined, ["name"] = roomName });
                break;
        }
        return user;
    }

    private User SignIn(Socket socket, User user, User account, string password) {
        if (account == null || account.password != password) {
            Send(socket, new JsonData { ["act"] = ACT_ACKSIGNIN, ["state"] = false });
            return user;
        }
        if (user != null && user.socket == socket)
            user.socket = null;
        account.socket = socket;
        Send(socket, new JsonData { ["act"] = ACT_ACKSIGNIN, ["state"] = true, ["id"] = account.id, ["name"] = account.name,
            ["friList"] = Names(account.friends, id => users[id - 1].name), ["roomList"] = Names(account.rooms, id => rooms[id - 1]) });
        foreach (JsonData waiting in account.waiting)
            Send(socket, waiting);
        account.waiting.Clear();
        return account;
    }

    // {"<id>": "<name>", …}
    private static JsonData Names(IEnumerable<int> ids, Func<int, string> name) {
        var names = new JsonData();
        names.SetJsonType(JsonType.Object);
        foreach (int id in ids)
            names[id.ToString()] = name(id);
        return names;
    }

    private User Find(string account) => users.FirstOrDefault(u => u.account == account);

    // Sends now to a user who is online, else at the user's next sign-in.
    private static void Deliver(User user, JsonData message) {
        if (user.socket != null)
            Send(user.socket, message);
        else
            user.waiting.Add(message);
    }

    public static void Send(Socket socket, JsonData message) {
        byte[] body = Encoding.UTF8.GetBytes(message.ToJson());
        var frame = new byte[12 + body.Length];
        BitConverter.GetBytes(IPAddress.HostToNetworkOrder(body.Length)).CopyTo(frame, 0);
        body.CopyTo(frame, 12);
        try {
            socket.Send(frame);
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
        }
    }
}
