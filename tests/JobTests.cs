/*
 * Drives the whole client through its scenes against the test's ChatServer. Each fact starts the
 * client or signs in as alice through ChatTest, then types and clicks on objects found by path,
 * while Peer connections play the other users. Server replies arrive through the client's
 * connection and show only after frames run, so checks on replies sit inside Until. UI changes
 * made by a click alone are asserted right after it. Saved chat logs are seeded in PlayerPrefs
 * under a key made of the signed-in id and the friend's id, with each entry led by a number and a
 * dot.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a chat job of shared/JOBS.md, two sides where the job has two.
public class JobTests : ChatTest {
    [Fact]
    public void ConAlertCoversTheFormsUntilReconnectReachesTheServer() {
        // With the server stopped before Start, the first connection fails, which makes the
        // sign-in form non-interactive under the alert box.
        server.Stop();
        Start();
        Until(() => !Find("signinForm").GetComponent<CanvasGroup>().interactable);
        Assert.True(Shown("ConAlert/box"));
        // The new server reuses the same port, so reconnect reaches it; it is asserted right after
        // the click, with no frames run, so reconnecting finishes within the click.
        server = new ChatServer(port);
        Click("ConAlert/box/reconnect");
        Assert.True(Client.isConnect && !Shown("ConAlert/box") && Find("signinForm").GetComponent<CanvasGroup>().interactable);
        // A working register button shows the forms took input again.
        Click("signinForm/register");
        Until(() => Shown("signupForm/btn_signup"));
    }

    [Fact]
    public void MenuShowsConAlertWhenTheConnectionDrops() {
        Enter();
        Assert.False(Shown("Menu/conAlert"));
        server.Stop();
        // The alert shows up only once the dropped connection is noticed, hence the wait.
        Until(() => Shown("Menu/conAlert"));
    }

    [Fact]
    public void SignupFillsTheSigninFormAndATakenAccountOpensItsAlert() {
        Start();
        Click("signinForm/register");
        Type("signupForm/account", "alice");
        Type("signupForm/nickname", "Alice");
        Type("signupForm/password", "password1");
        Until(() => Find("signupForm/btn_signup").GetComponent<Button>().interactable);
        Click("signupForm/btn_signup");
        // A successful sign-up returns to the sign-in form with the new account and password
        // already filled in.
        Until(() => Shown("signinForm"));
        Assert.Equal(("alice", "password1"), (Field("signinForm/account"), Field("signinForm/password")));
        // The sign-up fields still hold the same values, so this second attempt asks for the
        // now-taken account.
        Click("signinForm/register");
        Until(() => Find("signupForm/btn_signup").GetComponent<Button>().interactable);
        Click("signupForm/btn_signup");
        Until(() => Shown("Alert_Signup"));
        // The sign-up button stays disabled while the alert is open.
        Assert.False(Find("signupForm/btn_signup").GetComponent<Button>().interactable);
        Click("Alert_Signup/ok");
        Assert.False(Shown("Alert_Signup"));
        Click("signupForm/backSignin");
        Assert.True(Shown("signinForm") && !Shown("signupForm"));
    }

    [Fact]
    public void SigninLoadsTheChatSceneAndAWrongPasswordOpensItsAlert() {
        // The peer signs alice up and disconnects, leaving only the account for the client to sign
        // in to.
        new Peer(port, "alice", "Alice").Close();
        Start();
        SignIn("alice", "wrongpass");
        Until(() => Shown("Alert_Singin"));
        Assert.False(Find("signinForm/btn_signin").GetComponent<Button>().interactable);
        Click("Alert_Singin/ok");
        Assert.False(Shown("Alert_Singin"));
        SignIn("alice");
        Until(() => Label("Menu/uname") == "Alice");
        // Without remember, only the account is saved; the password reads back as the empty
        // default.
        Assert.Equal(("alice", ""), (PlayerPrefs.GetString("save_account", ""), PlayerPrefs.GetString("save_password", "")));
    }

    [Fact]
    public void RememberedPasswordFillsTheNextStart() {
        new Peer(port, "alice", "Alice").Close();
        Start();
        // Remember is switched on before signing in, so the password is saved too.
        Click("signinForm/remember");
        SignIn("alice");
        Until(() => Shown("Menu"));
        // Start reloads scene 0 on a new connection, which fills the fields from PlayerPrefs.
        Start();
        Until(() => Field("signinForm/password") == "password1");
        Assert.Equal("alice", Field("signinForm/account"));
        Click("signinForm/remember");
        // Switching remember off clears the saved password, and the 0 read against a default of 1
        // shows the flag was written.
        Assert.Equal(("", 0), (PlayerPrefs.GetString("save_password", ""), PlayerPrefs.GetInt("save_remember", 1)));
    }

    [Fact]
    public void SidebarListsFriendsWithTheirLastLoggedMessageAndSwitchesTabs() {
        var alice = new Peer(port, "alice", "Alice");
        var bob = new Peer(port, "bob", "Bob");
        alice.BefriendWith(bob, "bob");
        // Alice's peer must disconnect before the client signs in as her.
        alice.Close();
        // The sidebar shows the last log entry with the number and dot stripped.
        PlayerPrefs.SetString(alice.id + "_save_chatlog_fri_" + bob.id, "[\"1.hi\",\"2.see you at 5.30\"]");
        Enter();
        Assert.True(Shown("Siderbar/roomList/roomListContent/worldRoom") && !Shown("Siderbar/friList"));
        Click("Siderbar/switch_friend");
        Assert.Equal(("Bob", "see you at 5.30"), (Label("Siderbar/friList/friListContent/message/uname"), Label("Siderbar/friList/friListContent/message/text")));
        Assert.False(Shown("Siderbar/roomList"));
        Click("Siderbar/switch_room");
        Assert.True(Shown("Siderbar/roomList") && !Shown("Siderbar/friList"));
    }

    [Fact]
    public void AddFriendShowsEachAnswerOfTheServer() {
        var bob = new Peer(port, "bob", "Bob");
        Enter();
        Click("Menu/search");
        Click("Searchbar/addFriend");
        // Clicking add with an empty field opens no result board.
        Assert.False(Shown("Searchbar/resboard"));
        // The order matters: an unknown account, her own account, bob's first request, then bob
        // again once they are friends.
        foreach (var (account, hint) in new[] { ("nobody", "账号不存在！"), ("alice", "不允许添加自己为好友！"), ("bob", "发送成功"), ("bob", "你们已经是好友了，不必重复添加") }) {
            Type("Searchbar/inputField", account);
            Click("Searchbar/addFriend");
            // The pending hint shows at the click itself, before any reply.
            Assert.Equal("请求发送中 ..", Label("Searchbar/resboard/hint"));
            Until(() => Label("Searchbar/resboard/hint") == hint);
            if (hint == "发送成功") {
                // Bob reads the request and accepts it with the requester's id, which makes them
                // friends and lists Bob in the client.
                bob.Send(new JsonData { ["act"] = 6, ["id"] = bob.Read(5)["id"] });
                Until(() => Label("Siderbar/friList/friListContent/message/uname") == "Bob");
            }
        }
        Click("Searchbar/resboard/ok");
        Assert.False(Shown("Searchbar/resboard"));
        Click("Searchbar/close");
        Assert.False(Shown("Searchbar"));
    }

    [Fact]
    public void RequestIsKeptUntilAcceptedAndAcceptingMakesFriends() {
        new Peer(port, "alice", "Alice").Close();
        var bob = new Peer(port, "bob", "Bob");
        // Bob asks while alice is offline, and the server delivers the request when she signs in.
        bob.Send(new JsonData { ["act"] = 5, ["account"] = "alice" });
        Start();
        SignIn("alice");
        Until(() => Label("RequestArea/content/request/uname") == "Bob");
        Assert.Equal("交个朋友吧！", Label("RequestArea/content/request/text"));
        // An arriving request sets the area's isMouseIn flag.
        Assert.True(Find("RequestArea").GetComponent<Animator>().GetBool("isMouseIn"));
        // Signing out and back in without answering brings the same request again.
        Click("Menu/exit");
        SignIn("alice");
        Until(() => Label("RequestArea/content/request/uname") == "Bob");
        Click("RequestArea/content/request/accept");
        // Accepting tells bob with alice's name in the message.
        Assert.Equal("Alice", (string)bob.Read(6)["name"]);
        Until(() => !Shown("RequestArea/content/request"));
        Assert.Equal("Bob", Label("Siderbar/friList/friListContent/message/uname"));
    }

    [Fact]
    public void RefusedRequestIsDroppedAndTheMouseDrivesTheAnimator() {
        var bob = new Peer(port, "bob", "Bob");
        Enter();
        bob.Send(new JsonData { ["act"] = 5, ["account"] = "alice" });
        Until(() => Shown("RequestArea/content/request"));
        Click("RequestArea/content/request/refuse");
        Until(() => !Shown("RequestArea/content/request"));
        // Refusing also removes the request from the stored requests, leaving an empty object.
        Assert.Equal("{}", Const.GetRequest()["fri"].ToJson());
        GameObject area = Find("RequestArea");
        // SendMessage calls the mouse handlers by name, as pointer events would.
        area.SendMessage("OnMouseExit");
        Assert.False(area.GetComponent<Animator>().GetBool("isMouseIn"));
        area.SendMessage("OnMouseEnter");
        Click("RequestArea");
        Assert.Equal("click=trigger isMouseIn=True", area.GetComponent<Animator>().ToString());
    }

    [Fact]
    public void FriendChatShowsTheHistorySendsAndReceives() {
        var alice = new Peer(port, "alice", "Alice");
        var bob = new Peer(port, "bob", "Bob");
        alice.BefriendWith(bob, "bob");
        alice.Close();
        PlayerPrefs.SetString(alice.id + "_save_chatlog_fri_" + bob.id, "[\"2.1.5 km\",\"0.ok\"]");
        Enter();
        Click("Siderbar/switch_friend");
        Click("Siderbar/friList/friListContent/message");
        // Only the first dot ends the prefix, so "2.1.5 km" shows "1.5 km" on Bob's side, while
        // "0.ok" is alice's own.
        Until(() => Bubbles() == "chatLeft Bob: 1.5 km|chatRight Alice: ok");
        Type("ChatView/inputField", "hi");
        Click("ChatView/send");
        // The JSON bob reads is compared as text, so key order counts.
        Assert.Equal("{\"act\":2,\"id\":1,\"text\":\"hi\"}", bob.Read(2).ToJson());
        bob.Send(new JsonData { ["act"] = 2, ["id"] = alice.id, ["text"] = "yo" });
        Until(() => Bubbles() == "chatLeft Bob: 1.5 km|chatRight Alice: ok|chatRight Alice: hi|chatLeft Bob: yo");
        Click("ChatView/close");
        bob.Send(new JsonData { ["act"] = 2, ["id"] = alice.id, ["text"] = "later" });
        // With the view closed, a new message marks the friend's sidebar entry and becomes its
        // shown text.
        Until(() => Shown("Siderbar/friList/friListContent/message/hint"));
        Assert.Equal("later", Label("Siderbar/friList/friListContent/message/text"));
        // Friend logs get 0 for alice's messages and 2 for received ones, in arrival order.
        Assert.Equal("[\"2.1.5 km\",\"0.ok\",\"0.hi\",\"2.yo\",\"2.later\"]", Const.GetFriendChatLogByID(bob.id).ToJson());
    }

    [Fact]
    public void WorldRoomChatReachesEveryMember() {
        var bob = new Peer(port, "bob", "Bob");
        Enter();
        Click("Siderbar/roomList/roomListContent/worldRoom");
        Type("ChatView/inputField", "hello all");
        Click("ChatView/send");
        // A room message goes out with act 9 and reaches every member, bob included.
        Assert.Equal("hello all", (string)bob.Read(9)["text"]);
        Until(() => Bubbles() == "chatRight Alice: hello all");
        bob.Send(new JsonData { ["act"] = 9, ["id"] = 0, ["text"] = "hi alice", ["name"] = "Bob" });
        Until(() => Bubbles() == "chatRight Alice: hello all|chatLeft Bob: hi alice");
        Click("ChatView/close");
        bob.Send(new JsonData { ["act"] = 9, ["id"] = 0, ["text"] = "later", ["name"] = "Bob" });
        Until(() => Shown("Siderbar/roomList/roomListContent/worldRoom/hint"));
        Assert.Equal("later", Label("Siderbar/roomList/roomListContent/worldRoom/text"));
        // Room logs use 2 for alice's own messages and 1 for others'.
        Assert.Equal("[\"2.hello all\",\"1.hi alice\",\"1.later\"]", Const.GetRoomChatLogByID(0).ToJson());
    }

    [Fact]
    public void JoinedRoomIsListedAndItsMembersChatInIt() {
        var bob = new Peer(port, "bob", "Bob");
        bob.Send(new JsonData { ["act"] = 12, ["name"] = "study" });
        // Bob creates the room, and the reply carries its id for later room messages.
        int room = (int)bob.Read(12)["id"];
        Enter();
        Click("Menu/search");
        Type("Searchbar/inputField", "study");
        Click("Searchbar/addRoom");
        Assert.Equal("请求发送中 ..", Label("Searchbar/resboard/hint"));
        Until(() => Label("Searchbar/resboard/hint") == "加入成功");
        // After joining, the room appears as an entry in the room list.
        Click("Siderbar/roomList/roomListContent/message");
        bob.Send(new JsonData { ["act"] = 9, ["id"] = room, ["text"] = "welcome", ["name"] = "Bob" });
        Until(() => Bubbles() == "chatLeft Bob: welcome");
        Click("Menu/exit");
        SignIn("alice");
        // After signing in again, the joined room comes back in the list.
        Until(() => Label("Siderbar/roomList/roomListContent/message/uname") == "study");
    }

    [Fact]
    public void SignOutReturnsToSigninOnANewConnection() {
        Enter();
        System.Net.Sockets.Socket before = Client.client.socket;
        Click("Menu/exit");
        Until(() => Shown("signinForm"));
        // Signing out drops the old connection and opens a new socket before the sign-in form
        // shows.
        Assert.True(Client.isConnect && Client.client.socket != before);
        SignIn("alice");
        Until(() => Label("Menu/uname") == "Alice");
    }

    [Fact]
    public void BubblesFitTheChatWidthAndTheViewScrollsToTheNewest() {
        Enter();
        Click("Siderbar/roomList/roomListContent/worldRoom");
        ((RectTransform)Find("ChatView/viewPort/viewField").transform).sizeDelta = new Vector2(350, 1000);
        Type("ChatView/inputField", "hello");
        Click("ChatView/send");
        // The view field's local y reaching 600 is taken as the view having scrolled to the newest
        // bubble.
        Until(() => Find("ChatView/viewPort/viewField").transform.localPosition.y == 600);
        var bubble = (RectTransform)Find("ChatView/viewPort/viewField/chatRight/bubble").transform;
        // The bubble is sized to 250 wide with its horizontal fit unconstrained, and its row is
        // 100 high.
        Assert.Equal((250f, ContentSizeFitter.FitMode.Unconstrained), (bubble.sizeDelta.x, bubble.GetComponent<ContentSizeFitter>().horizontalFit));
        Assert.Equal(100f, ((RectTransform)bubble.parent).sizeDelta.y);
    }
}
