/*
 * Keeps one persistent connection to the chat server, sending length-prefixed JSON and turning
 * server replies into UI updates. A background thread reads frames, each a HEAD_SIZE-byte
 * big-endian length followed by that many UTF-8 bytes of JSON, and queues each parsed message
 * under a lock. Update takes one message per frame and dispatches it on its "act" code to the
 * sign-in, sign-up, sidebar, search bar, request and chat view handlers. The static isConnect flag
 * is written by both threads and by ConAlert, and Update restarts the reader whenever the flag is
 * true but the thread has ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Client : MonoBehaviour
{
    /// <summary>
    /// Shared across scenes; the first Client to start creates it, and once it is non-null any
    /// later Client instance destroys itself.
    /// </summary>
    public static TcpClient client = null;
    public static bool isSignin;

    /// <summary>
    /// False stops Update from restarting the receive thread and makes ConAlert show its reconnect
    /// box.
    /// </summary>
    public static bool isConnect;

    public string serverAddress = Const.server_ipAdress;
    public int serverPort = Const.server_port;

    // Start is called before the first frame update
    private void Start()
    {
        if (client == null)
        {
            // Keeps this object alive across scene loads, such as the one Signin.SigninSuccess
            // triggers, so the connection and queue survive.
            DontDestroyOnLoad(this.gameObject);
            // Created before the receive thread starts, because that thread enqueues into it.
            taskpool = new Queue<JsonData>();
            isSignin = false;
            client = new TcpClient(serverAddress, serverPort);
            recvThread = new Thread(new ThreadStart(MainReceive)) { IsBackground = true };
            isConnect = client.Connect();
            // Reading begins only once connected; if this fails, Update starts a thread after
            // isConnect becomes true.
            if (isConnect)
                recvThread.Start();
        }
        else
        {
            // A second Client, for example from reloading the first scene, is removed so that one
            // connection and one reader remain.
            enabled = false;
            Destroy(this.gameObject);
        }
    }


    // Update is called once per frame
    private void Update()
    {
        // MainReceive ends when the server closes the stream, and a finished Thread cannot be
        // started again, so a fresh one is created after a reconnect.
        if (isConnect && !recvThread.IsAlive)
        {
            recvThread = new Thread(new ThreadStart(MainReceive)) { IsBackground = true };
            recvThread.Start();
        }

        // Handles at most one queued message per frame, on the main thread where the UI may be
        // touched.
        DealTask();
    }

    private void DealTask()
    {
        JsonData json = GetTask();
        if (json == null)
            return;
        // The act field is read as an int and cast to Const.Act; ACT_REMOVEF and acts with no case
        // are dropped.
        switch ((Const.Act) (int) json["act"])
        {
            case Const.Act.ACT_CHATF:
                RecvMessageByFriend(ref json);
                break;

            case Const.Act.ACT_CHATR:
                RecvMessageByRoom(ref json);
                break;
            case Const.Act.ACT_ACKSIGNUP:
                ACKSignup(ref json);
                break;
            case Const.Act.ACT_ACKSIGNIN:
                ACKSignin(ref json);
                break;
            case Const.Act.ACT_ADDFA:
                AddFriendA(ref json);
                break;
            case Const.Act.ACT_ADDFB:
                AddFriendB(ref json);
                break;
            case Const.Act.ACT_REMOVEF:
                break;
            case Const.Act.ACT_ACKADDFA:
                AckAddFriendA(ref json);
                break;
            case Const.Act.ACT_ADDR:
                AddRoom(ref json);
                break;
            default:
                break;
        }
    }

    private void ACKSignin(ref JsonData json)
    {
        // On success the whole reply becomes userData, with null friList and roomList replaced by
        // empty objects so AddFriendB and AddRoom can add keys to them; room 0's chat log is reset
        // to an empty array.
        if ((bool) json["state"])
        {
            userData = json;
            if (userData["friList"] == null)
                userData["friList"] = JsonMapper.ToObject("{}");
            if (userData["roomList"] == null)
                userData["roomList"] = JsonMapper.ToObject("{}");

            Const.SetRoomChatLogByID(0, JsonMapper.ToObject("[]"));

            Signin.self.SigninSuccess();
            isSignin = true;
        }
        else
        {
            Signin.self.SigninFailed();
        }
    }

    private void ACKSignup(ref JsonData json)
    {
        if ((bool) json["state"])
        {
            Signup.self.SignupSuccess();
        }
        else
        {
            Signup.self.SignupFailed();
        }
    }

    private void RecvMessageByFriend(ref JsonData json)
    {
        int id = (int) json["id"];
        // Logged before the sidebar check, so history is kept even for ids missing from the
        // sidebar.
        LogMessage(id, id, json["text"].ToString(), false);
        if (!Siderbar.self.friends.ContainsKey(id))
            return;
        // A hint and preview are shown unless the chat view is open on this very friend, in which
        // case the text is appended there.
        if (!ChatView.self.gameObject.activeSelf || ChatView.self.isRoom || ChatView.self.id != id)
        {
            Siderbar.self.friends[id].MessageHint();
            Siderbar.self.friends[id].text.text = json["text"].ToString();
        }
        else
        {
            ChatView.self.FlushOneMessage(json["text"].ToString(), id);
        }
    }

    private void AddFriendA(ref JsonData json)
    {
        RequestArea.self.AddRequest((int) json["id"], (string) json["name"], false);
    }

    private void AckAddFriendA(ref JsonData json)
    {
        // Replies are ignored unless the search bar and its result board are both visible. Codes
        // 0, -1, -2 and -3 mean request sent, no such account, cannot add yourself and already
        // friends; any other code leaves the hint unchanged.
        if (!Searchbar.self.resboard.activeSelf || !Searchbar.self.gameObject.activeSelf)
            return;
        int state = (int) json["state"];
        switch (state)
        {
            case 0:
                Searchbar.self.hint.text = "发送成功";
                break;
            case -1:
                Searchbar.self.hint.text = "账号不存在！";
                break;
            case -2:
                Searchbar.self.hint.text = "不允许添加自己为好友！";
                break;
            case -3:
                Searchbar.self.hint.text = "你们已经是好友了，不必重复添加";
                break;
        }
    }

    private void AddFriendB(ref JsonData json)
    {
        print("AddFriendB");
        // Friends are keyed by their id as a string, matching the object layout received at
        // sign-in.
        userData["friList"][json["id"].ToString()] = json["name"].ToString();
        Siderbar.self.AddFriendItem((int) json["id"], json["name"].ToString());
    }

    private void AddRoom(ref JsonData json)
    {
        int id = (int) json["id"];
        userData["roomList"][id.ToString()] = json["name"].ToString();
        // The sidebar item is added only when missing, so a repeated ACT_ADDR for the same room
        // does not produce a duplicate.
        if (!Siderbar.self.rooms.ContainsKey(id))
            Siderbar.self.AddRoomItem(id, json["name"].ToString());
        Searchbar.self.hint.text = "加入成功";
    }

    private void RecvMessageByRoom(ref JsonData json)
    {
        int id = (int) json["id"];
        // sender is a two-element array of id and display name; the name is cached through
        // Const.Setname.
        int clientId = (int) json["sender"][0];
        Const.Setname(clientId, json["sender"][1].ToString());
        if (id != 0)
            Const.SetRoomLastTime(id, json["sendtime"].ToString());
        LogMessage(id, clientId, json["text"].ToString(), true);
        // As for friends, the text goes straight into the chat view only when it is open on this
        // room, and is drawn under the sender's id.
        if (!ChatView.self.gameObject.activeSelf || !ChatView.self.isRoom || ChatView.self.id != id)
        {
            Siderbar.self.rooms[id].MessageHint();
            Siderbar.self.rooms[id].text.text = json["text"].ToString();
        }
        else
        {
            ChatView.self.FlushOneMessage(json["text"].ToString(), clientId);
        }
    }

    /// <summary>
    /// Copies up to size bytes from the start of source into target at offset, clamped to both
    /// arrays: with target length 8, offset 4, source length 10 and size 10, size becomes min(10,
    /// min(10, 4)) = 4 and bytes 0..3 land in target[4..7].
    /// </summary>
    public static void memcpy(byte[] target, byte[] source, int offset, int size)
    {
        offset = Mathf.Min(offset, target.Length - 1);
        size = Mathf.Min(size, Mathf.Min(source.Length, target.Length - offset));

        int i = 0;
        while (size-- > 0)
        {
            target[offset++] = source[i++];
        }
    }

    public static bool WriteMessage(string json)
    {
        byte[] bytes = new byte[Const.BUFFER_SIZE];

        // Counts bytes, not characters: a two-character Chinese string is 6 UTF-8 bytes.
        int length = System.Text.Encoding.UTF8.GetByteCount(json);
        print("write : " + length + " bytes");
        // The header is the byte count in network (big-endian) order; a 300-byte payload gives
        // header bytes 0 0 1 44 on a little-endian host.
        memcpy(bytes, BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(length)), 0, Const.HEAD_SIZE);
        memcpy(bytes, System.Text.Encoding.UTF8.GetBytes(json), Const.HEAD_SIZE, length);

        // Only header plus payload are sent, not the whole buffer; the result also updates
        // isConnect, which drives ConAlert.
        bool b = client.Write(bytes, length + Const.HEAD_SIZE);

        if (b == false)
        {
            isConnect = false;
            return b;
        }
        else
        {
            isConnect = true;
            return b;
        }
    }

    /// <summary>
    /// Appends "sender.message" to the friend or room log for id, so sender 12 sending hi gives
    /// "12.hi"; RecvMessageByFriend passes the friend's id as both id and sender.
    /// </summary>
    public static void LogMessage(int id, int sender, string message, bool isRoom = false)
    {
        JsonData json;
        if (!isRoom)
        {
            json = Const.GetFriendChatLogByID(id);
            json.Add(sender.ToString() + "." + message);
            Const.SetFriendChatLogByID(id, json);
        }
        else
        {
            json = Const.GetRoomChatLogByID(id);
            json.Add(sender.ToString() + "." + message);
            Const.SetRoomChatLogByID(id, json);
        }
    }

    /// <summary>
    /// Set by ACKSignin and extended by AddFriendB and AddRoom, so those handlers need a successful
    /// sign-in to have run first.
    /// </summary>
    public static JsonData userData;
    private Thread recvThread;

    /// <summary>
    /// Loops until ReadOneMessage reports a closed stream (-1); skipped frames (1) still mark the
    /// connection alive, and parsed ones (0) are queued for DealTask.
    /// </summary>
    private void MainReceive()
    {
        byte[] buffer = new byte[Const.BUFFER_SIZE];
        print("do recv");
        while (true)
        {
            // A new object for each frame, since the queued one is handed to the main thread.
            JsonData json = new JsonData();
            int result = ReadOneMessage(buffer, ref json);
            if (result == -1)
            {
                isConnect = false;
                print("recv thread over!");
                break;
            }

            isConnect = true;
            if (result == 1)
                continue;
            AddTask(json);
        }
    }

    /// <summary>
    /// Returns 0 with json set for a parsed message, 1 when the frame is skipped (a read reporting
    /// -1, a zero or oversized length, or invalid JSON), and -1 when a read returns 0.
    /// </summary>
    private int ReadOneMessage(byte[] buffer, ref JsonData json)
    {
        int bytesRead;

        bytesRead = client.Read(buffer, 0, Const.HEAD_SIZE);
        if (bytesRead == -1)
        {
            return 1;
        }

        if (bytesRead == 0)
            return -1;

        int length = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 0));
        print("len :" + length);
        // Lengths of zero or above BUFFER_SIZE minus HEAD_SIZE are rejected, so the payload read
        // always fits the buffer after the header.
        if (length == 0 || length > buffer.Length - Const.HEAD_SIZE)
        {
            print("len is illegal !");
            return 1;
        }
        printHead(buffer);

        bytesRead = client.Read(buffer, Const.HEAD_SIZE, length);
        if (bytesRead == -1)
            return 1;

        if (bytesRead == 0)
            return -1;

        try
        {
            // Only the length bytes after the header are decoded, so leftover bytes from a longer
            // earlier message do not matter.
            json = JsonMapper.ToObject(System.Text.Encoding.UTF8.GetString(buffer, Const.HEAD_SIZE, length));
        }
        catch (JsonException)
        {
            print("json error!");
            return 1;
        }


        print("recv json : \n" + json.ToJson());

        return 0;
    }

    private void printHead(byte[] buffer)
    {
        string s = "";
        for (int i = 0; i < Const.HEAD_SIZE; i++)
        {
            s += buffer[i] + " ";
        }

        print("head : " + s);
    }


    /// <summary>
    /// Guards taskpool, which the receive thread fills and the main thread drains.
    /// </summary>
    private static object taskpoollock = new object();
    private static Queue<JsonData> taskpool;

    private static void AddTask(JsonData json)
    {
        lock (taskpoollock)
        {
            taskpool.Enqueue(json);
        }
    }

    /// <summary>
    /// Returns null when the queue is empty, which DealTask treats as nothing to do.
    /// </summary>
    private static JsonData GetTask()
    {
        JsonData json = null;
        lock (taskpoollock)
        {
            if (taskpool.Count > 0)
                json = taskpool.Dequeue();
        }

        return json;
    }
}
