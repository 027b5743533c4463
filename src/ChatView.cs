/*
 * Shows one conversation, either with a friend or in a room, chosen by isRoom and id, which other
 * classes set before calling FlushAllView. Messages are rebuilt from the locally stored log, where
 * each entry reads sender id, a dot, then the text, with sender 0 meaning the local user. New ones
 * are appended one bubble at a time through FlushOneMessage, which also updates the sidebar
 * preview. Each appended bubble sets a flag that Update turns into one delayed scroll to the
 * bottom, so several bubbles in the same frame cause a single scroll.
 */
using UnityEngine;
using TMPro;
using LitJson;

public class ChatView : MonoBehaviour {
    public static ChatView self;
    public GameObject chatLeft;
    public GameObject chatRight;
    public GameObject viewField;
    public GameObject viewPort;
    public TMP_InputField inputField;
    public bool isRoom;
    public int id;
    private RectTransform rectViewField;
    private RectTransform rectViewPort;
    private bool toBottomTrigger;

    // Start is called before the first frame update
    void Start() {
        // The static self is set before the panel hides itself, so sidebar entries can reach it
        // while it is inactive.
        self = this;
        toBottomTrigger = false;
        rectViewField = viewField.GetComponent<RectTransform>();
        rectViewPort = viewPort.GetComponent<RectTransform>();
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update() {
        if (toBottomTrigger) {
            toBottomTrigger = false;
            // The 0.1 s delay gives the layout time to include the new bubble before ViewToBottom
            // reads the content height.
            Invoke("ViewToBottom", 0.1f);
        }
    }

    public void OnSendPress() {
        // Empty text, or text longer than CHAT_MAXLEN (4000 characters), is dropped without
        // feedback and left in the field.
        if (inputField.text == "") {
            return;
        }
        if (inputField.text.Length > Const.CHAT_MAXLEN) {
            return;
        }
        JsonData json = new JsonData {
            ["id"] = id,
            ["text"] = inputField.text,
        };
        // Room messages are only sent, along with the sender's name, and get no bubble or log
        // entry here; friend messages are logged with sender 0 and shown at once.
        if (isRoom) {
            json["act"] = (int)Const.Act.ACT_CHATR;
            json["name"] = Client.userData["name"];
            Client.WriteMessage(json.ToJson());
        }
        else {
            json["act"] = (int)Const.Act.ACT_CHATF;
            Client.WriteMessage(json.ToJson());
            Client.LogMessage(id, 0, inputField.text, false);
            FlushOneMessage(inputField.text, 0);
            Siderbar.self.friends[id].text.text = inputField.text;
        }
        inputField.text = "";
    }

    public void FlushAllView() {
        // Destroy takes effect at the end of the frame, so childCount stays fixed during the loop
        // and indexing forward reaches every old bubble.
        for (int index = 0; index < viewField.transform.childCount; index++) {
            Destroy(viewField.transform.GetChild(index).gameObject);
        }
        JsonData log;
        if (!isRoom) {
            log = Const.GetFriendChatLogByID(id);
        }
        else {
            log = Const.GetRoomChatLogByID(id);
        }
        for (int index = 0; index < log.Count; index++) {
            string text = log[index].ToString();
            // For example "17.hello" gives sender 17 and text "hello"; entries with no dot, or a
            // dot at position 0, are skipped.
            int dotPos = text.IndexOf('.');
            if (dotPos > 0) {
                int sender = int.Parse(text.Substring(0, dotPos));
                FlushOneMessage(text.Substring(dotPos + 1), sender);
            }
        }
    }

    public void FlushOneMessage(string message, int sender) {
        OneChat newChat;
        if (sender != 0) {
            // In a friend chat, a message from an id missing from friList is dropped; in a room,
            // the user's own id is drawn on the right just like sender 0.
            if (!isRoom && !(Client.userData["friList"].ContainsKey(sender.ToString()))) {
                return;
            }
            if (isRoom && sender == (int)Client.userData["id"]) {
                newChat = Instantiate(chatRight, viewField.transform).GetComponent<OneChat>();
            }
            else {
                newChat = Instantiate(chatLeft, viewField.transform).GetComponent<OneChat>();
            }
            newChat.uname.text = Const.Getname(sender);
        }
        else {
            newChat = Instantiate(chatRight, viewField.transform).GetComponent<OneChat>();
            newChat.uname.text = Client.userData["name"].ToString();
        }
        newChat.id = sender;
        toBottomTrigger = true;
        newChat.text.text = message;
        // The preview goes to the sidebar entry of the open chat's id, not of the sender.
        if (!isRoom) {
            Siderbar.self.friends[id].text.text = message;
        }
        else {
            Siderbar.self.rooms[id].text.text = message;
        }
    }
    
    public void ViewToBottom() {
        // When the content is shorter than the viewport there is nothing to scroll. Otherwise y
        // becomes content height minus viewport height, e.g. 900 − 600 = 300, which puts the last
        // bubble at the bottom edge.
        if (rectViewField.rect.height < rectViewPort.rect.height) {
            return;
        }
        Vector3 pos = rectViewField.localPosition;
        pos.y = rectViewField.rect.height - rectViewPort.rect.height;
        viewField.GetComponent<RectTransform>().localPosition = pos;
    }

    public void OnClosePress() {
        if (!isRoom) {
            // Returns the friend entry from the gray open-chat marker set by Message.OnClick to
            // messageColor; room entries keep their color here.
            Siderbar.self.friends[id].image.color = Const.messageColor;
        }
        gameObject.SetActive(false);
    }
}
