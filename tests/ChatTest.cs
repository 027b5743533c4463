using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The client's scenes built as example/ builds them, frames run by the stand-in, input typed and buttons clicked as the
// console does, against the server replacement on a free loopback port.
public abstract class ChatTest : IDisposable {
    protected ChatServer server = new ChatServer(0);
    protected readonly int port;

    protected ChatTest() {
        port = server.Port;
        Engine.Reset();
        PlayerPrefs.path = null;
        PlayerPrefs.DeleteAll();
    }

    public void Dispose() {
        Quit();
        server.Stop();
    }

    // Ends the receive thread of the client that runs, as ending the program does.
    private static void Quit() {
        if (Client.client == null || !Client.isConnect)
            return;
        Client.client.socket.Shutdown(SocketShutdown.Both);
        Until(() => !Client.isConnect);
    }

    // Starts the client as the start does: scene 0 on a new connection.
    protected void Start() {
        Quit();
        Client.client = null;
        Client.isConnect = false;
        Client.userData = null;
        Engine.Reset();
        Scenes.Register("127.0.0.1", port);
        SceneManager.LoadScene(0);
        Until(SigninStarted);
    }

    protected static void SignIn(string account, string password = "password1") {
        Until(SigninStarted);
        Type("signinForm/account", account);
        Type("signinForm/password", password);
        Until(() => Find("signinForm/btn_signin").GetComponent<UnityEngine.UI.Button>().interactable);
        Click("signinForm/btn_signin");
    }

    private static bool SigninStarted() => Shown("signinForm") && !Shown("signinForm/alerta");

    // Starts the client and signs in to the chat scene as alice, signed up when new.
    protected void Enter() {
        new Peer(port, "alice", "Alice").Close();
        Start();
        SignIn("alice");
        Until(() => !string.IsNullOrEmpty(Label("Menu/uname")));
    }

    // Runs frames until the condition holds, failing after ten seconds.
    protected static void Until(Func<bool> condition) {
        var clock = Stopwatch.StartNew();
        while (!condition()) {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            Engine.Frame();
            Thread.Sleep(1);
        }
    }

    // The object at this path of names from a root, or null.
    protected static GameObject Find(string path) {
        string[] names = path.Split('/');
        foreach (GameObject root in Engine.Roots) {
            GameObject go = root.name == names[0] ? root : null;
            for (int n = 1; go != null && n < names.Length; n++)
                go = Child(go, names[n]);
            if (go != null)
                return go;
        }
        return null;
    }

    private static GameObject Child(GameObject go, string name) {
        for (int i = 0; i < go.transform.childCount; i++)
            if (go.transform.GetChild(i).gameObject.name == name)
                return go.transform.GetChild(i).gameObject;
        return null;
    }

    protected static void Type(string path, string text) => Program.Type(Find(path), text);
    protected static void Click(string path) => Program.Click(Find(path));
    protected static string Field(string path) => Find(path).GetComponent<TMP_InputField>().text;
    protected static string Label(string path) => Find(path)?.GetComponent<TextMeshProUGUI>().text;
    protected static bool Shown(string path) => Find(path)?.activeInHierarchy == true;

    // The open chat's bubbles: prefab, name and text of each.
    protected static string Bubbles() {
        Transform field = Find("ChatView/viewPort/viewField").transform;
        return string.Join("|", Enumerable.Range(0, field.childCount).Select(i => field.GetChild(i).GetComponent<OneChat>())
            .Select(chat => $"{chat.name} {chat.uname.text}: {chat.text.text}"));
    }

    // The other side: a second connection that speaks the protocol.
    protected class Peer {
        private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000 };
        public int id;

        // Signs up (when the account is new) and signs in.
        public Peer(int port, string account, string name) {
            socket.Connect(IPAddress.Loopback, port);
            Send(new JsonData { ["act"] = 0, ["account"] = account, ["name"] = name, ["password"] = "password1" });
            Read(3);
            Send(new JsonData { ["act"] = 1, ["account"] = account, ["password"] = "password1" });
            id = (int)Read(4)["id"];
        }

        public void Send(JsonData json) => ChatServer.Send(socket, json);

        // The next message with this act, skipping others.
        public JsonData Read(int act) {
            while (true) {
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Receive(12), 0));
                JsonData json = JsonMapper.ToObject(Encoding.UTF8.GetString(Receive(length)));
                if ((int)json["act"] == act)
                    return json;
            }
        }

        private byte[] Receive(int size) {
            var buffer = new byte[size];
            Assert.True(ChatServer.ReadFull(socket, buffer), "the server closed the connection");
            return buffer;
        }

        // Asks the other to be friends, and the other accepts.
        public void BefriendWith(Peer other, string account) {
            Send(new JsonData { ["act"] = 5, ["account"] = account });
            other.Read(5);
            other.Send(new JsonData { ["act"] = 6, ["id"] = id });
            Read(6);
        }

        public void Close() => socket.Close();
    }
}
