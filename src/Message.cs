/*
 * One sidebar entry for a friend or a room, identified by id and isRoom. Clicking it points the
 * shared ChatView at that chat, and MessageHint moves the entry to the top with an unread marker.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Message : MonoBehaviour {
    public GameObject hint;
    public TextMeshProUGUI uname;
    public TextMeshProUGUI text;
    public Image image;
    public int id;
    public bool isRoom;

    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {

    }

    public void OnClick() {
        hint.SetActive(false);
        // Gray marks the open chat, so the entry being left goes back to messageColor before this
        // one turns gray.
        if (ChatView.self.gameObject.activeSelf) {
            if (!ChatView.self.isRoom) {
                Siderbar.self.friends[ChatView.self.id].image.color = Const.messageColor;
            }
            else {
                Siderbar.self.rooms[ChatView.self.id].image.color = Const.messageColor;
            }
        }
        image.color = Color.gray;
        OpenChatView();
    }

    public void MessageHint() {
        // The world room has id 0 and goes first; other rooms go to index 1 so they stay below it,
        // while friends go to the very top.
        if (isRoom && id > 0) {
            transform.SetSiblingIndex(1);
        }
        else {
            transform.SetAsFirstSibling();
        }
        hint.SetActive(true);
    }

    private void OpenChatView() {
        // Reopening the chat that is already loaded only shows the panel and skips the log
        // rebuild; otherwise the target is changed before FlushAllView so the right log is read.
        if (ChatView.self.isRoom == isRoom && ChatView.self.id == id) {
            if (!ChatView.self.gameObject.activeSelf) {
                ChatView.self.gameObject.SetActive(true);
            }
            return;
        }
        ChatView.self.isRoom = isRoom;
        ChatView.self.id = id;
        ChatView.self.FlushAllView();
        ChatView.self.gameObject.SetActive(true);
    }
}
