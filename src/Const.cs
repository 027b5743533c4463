/*
 * Holds the protocol action codes, limits and PlayerPrefs keys shared by the client, plus helpers
 * that read and write per-user data in PlayerPrefs as JSON. Chat logs and pending requests are
 * keyed by the logged-in user's id, so Client.userData must hold "id" before these calls. Cached
 * names and room last-times are keyed only by the other id, so every account on the device shares
 * them.
 */
using UnityEngine;
using LitJson;

public class Const {
    /// <summary>
    /// Each member's numeric value is what goes out in the "act" field, so members must keep their
    /// order; inserting one would shift every later code.
    /// </summary>
    public enum Act: int {
        ACT_SIGNUP,             // 注册
        ACT_SIGNIN,             // 登录
        ACT_CHATF,              // 好友聊天
        ACT_ACKSIGNUP,          // 确认注册
        ACT_ACKSIGNIN,          // 确认登录
        ACT_ADDFA,              // 添加好友（发送）
        ACT_ADDFB,              // 添加好友（确认）
        ACT_REMOVEF,            // 删除好友
        ACT_ACKADDFA,           // 确认添加（转发）
        ACT_CHATR,              // 房间聊天
        ACT_GETLOG,
        ACT_SENDLOG,
        ACT_ADDR,               // 加入房间
    };

    public const string server_ipAdress = "203.0.113.10";
    public const int server_port = 8011;
    public const int HEAD_SIZE = 12;
    public const int BUFFER_SIZE = 65535;
    public const int ACCOUNT_MAXLEN = 20;
    public const int NICKNAME_MAXLEN = 15;
    public const int PASSWORD_MAXLEN = 20;
    public const int PASSWORD_MINLEN = 8;
    public const int CHAT_MAXLEN = 4000;
    /// <summary>
    /// Seconds: TcpClient turns this into a 3500 ms receive timeout, and Signup uses it as the
    /// delay before re-enabling its button.
    /// </summary>
    public const float recvTimeout = 3.5f;
    public const string regex_numLetterSymbol = @"^[`|~|!|@|#|$|%|^|&|*|(|)|_|\-|=|+|\||\\|/|,|.|?|'| "" |:|;|\{|\[|\]|\}|<|>|a-zA-Z0-9_]*$";
    public const string save_account = "save_account";
    public const string save_password = "save_password";
    public const string save_remember = "save_remember";
    /// <summary>
    /// Logs are stored under user id, then this suffix, then the friend id, e.g. user 5 and friend
    /// 9 give "5_save_chatlog_fri_9"; the value is a JSON array of "sender.text" strings.
    /// </summary>
    public const string save_chatlog_fri_ = "_save_chatlog_fri_";
    public const string save_chatlog_room_ = "_save_chatlog_room_";
    public const string save_chatlog_room_lastTime_ = "_save_chatlog_room_lastTime_";
    public const string save_request = "_save_request";
    public const string save_name = "save_name_";

    /// <summary>
    /// Default color of sidebar entries; the chat currently open is shown gray instead.
    /// </summary>
    public static Color messageColor = new Color32(36, 79, 58, 255);

    public static JsonData GetFriendChatLogByID(int id) {
        // A missing key yields an empty array, so callers can read Count without a null check.
        string json = PlayerPrefs.GetString(Client.userData["id"]?.ToString() + save_chatlog_fri_ + id.ToString(), "[]");
        return JsonMapper.ToObject(json);
    }

    public static void SetFriendChatLogByID(int id, JsonData json) {
        PlayerPrefs.SetString(Client.userData["id"]?.ToString() + save_chatlog_fri_ + id.ToString(), json.ToJson());
    }

    public static JsonData GetRoomChatLogByID(int id) {
        string json = PlayerPrefs.GetString(Client.userData["id"]?.ToString() + save_chatlog_room_ + id.ToString(), "[]");
        return JsonMapper.ToObject(json);
    }

    public static void SetRoomChatLogByID(int id, JsonData json) {
        PlayerPrefs.SetString(Client.userData["id"]?.ToString() + save_chatlog_room_ + id.ToString(), json.ToJson());
    }

    public static JsonData GetRequest() {
        // With no stored requests this returns empty "fri" and "room" maps, so callers can index
        // either key.
        string json = PlayerPrefs.GetString(Client.userData["id"]?.ToString() + save_request, "{\"fri\":{}, \"room\":{}}");
        return JsonMapper.ToObject(json);
    }

    public static void SetRequest(JsonData json) {
        PlayerPrefs.SetString(Client.userData["id"]?.ToString() + save_request, json.ToJson());
    }

    public static string Getname(int id) {
        // Returns an empty string for an id never passed to Setname.
        return PlayerPrefs.GetString(save_name + id.ToString(), "");
    }

    public static void Setname(int id, string name) {
        PlayerPrefs.SetString(save_name + id.ToString(), name);
    }

    public static string GetRoomLastTime(int id) {
        // Returns "0" when the room has no stored time.
        return PlayerPrefs.GetString(save_chatlog_room_lastTime_ + id.ToString(), "0");
    }

    public static void SetRoomLastTime(int id, string time) {
        PlayerPrefs.SetString(save_chatlog_room_lastTime_ + id.ToString(), time);
    }
}
