/*
 * Checks the form rules by typing into the sign-in and sign-up forms after Start and running one
 * frame, then comparing the button's interactable flag and the alert texts with each row. Alert
 * turns a hidden alert into null, so a null column means that alert must be hidden. The last fact
 * checks the chat length limit against a peer in the world room.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the jobs rest on: the forms' checks and their alerts, and the chat's length limit.
public class RuleTests : ChatTest {
    [Theory]
    [InlineData("alice", "password1", true, null, null)]
    [InlineData("", "password1", false, null, null)]
    [InlineData("a23456789012345678901", "password1", false, "账号过长！", null)]
    [InlineData("张三", "password1", false, "账号含有非法字符", null)]
    [InlineData("alice", "密码", false, null, "密码含有非法字符")]
    public void SigninChecks(string account, string password, bool enabled, string alerta, string alertb) {
        Start();
        Type("signinForm/account", account);
        Type("signinForm/password", password);
        // One frame lets the form run its checks on the typed text.
        Engine.Frame();
        Assert.Equal((enabled, alerta, alertb), (Find("signinForm/btn_signin").GetComponent<Button>().interactable, Alert("signinForm/alerta"), Alert("signinForm/alertb")));
    }

    [Theory]
    [InlineData("alice", "Alice", "password1", null, null, null)]
    [InlineData("a23456789012345678901", "Alice", "password1", "账号不能超过20个字符", null, null)]
    [InlineData("张三", "Alice", "password1", "账号含有非法字符", null, null)]
    [InlineData("alice", "A234567890123456", "password1", null, "昵称过长！", null)]
    [InlineData("alice", "Alice", "a23456789012345678901", null, null, "密码过长")]
    [InlineData("alice", "Alice", "pass", null, null, "密码过短")]
    [InlineData("alice", "Alice", "密码密码密码密码", null, null, "密码含有非法字符")]
    public void SignupChecks(string account, string nickname, string password, string alerta, string alertb, string alertc) {
        Start();
        Click("signinForm/register");
        // The form's alerts are waited out before typing so that none is left over from opening
        // the form.
        Until(() => !Shown("signupForm/alerta"));
        Type("signupForm/account", account);
        Type("signupForm/nickname", nickname);
        Type("signupForm/password", password);
        Engine.Frame();
        // Sign-up is enabled only when no alert shows.
        bool enabled = alerta == null && alertb == null && alertc == null;
        Assert.Equal((enabled, alerta, alertb, alertc), (Find("signupForm/btn_signup").GetComponent<Button>().interactable,
            Alert("signupForm/alerta"), Alert("signupForm/alertb"), Alert("signupForm/alertc")));
    }

    [Fact]
    public void ChatOverTheLimitIsNotSent() {
        var bob = new Peer(port, "bob", "Bob");
        Enter();
        Click("Siderbar/roomList/roomListContent/worldRoom");
        Type("ChatView/inputField", new string('a', 4001));
        Click("ChatView/send");
        // A message over the limit stays in the field and is not sent.
        Assert.Equal(4001, Field("ChatView/inputField").Length);
        Type("ChatView/inputField", new string('b', 4000));
        Click("ChatView/send");
        // Bob reads the first room message, so getting the 4000 b's proves the 4001 a's never
        // reached him.
        Assert.Equal(new string('b', 4000), (string)bob.Read(9)["text"]);
    }

    /// <summary>
    /// A hidden alert counts as null even if its label still holds text.
    /// </summary>
    private static string Alert(string path) => Shown(path) ? Label(path) : null;
}
