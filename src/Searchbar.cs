/*
 * Search bar that sends either a friend request by account or a room join by name, then shows a
 * result board with a sending hint.
 */
using UnityEngine;
using TMPro;
using LitJson;

public class Searchbar : MonoBehaviour {
    public static Searchbar self;
    public GameObject resboard;
    public TMP_InputField inputField;
    public TextMeshProUGUI hint;

    // Start is called before the first frame update
    void Start() {
        self = this;
    }

    // Update is called once per frame
    void Update() {

    }

    public void OnClosePress() {
        gameObject.SetActive(false);
    }

    public void ResBoardClose() {
        resboard.SetActive(false);
    }

    public void AddFriend() {
        // Empty input sends nothing; no other check runs on the text.
        if (inputField.text == "") {
            return;
        }
        // The friend request carries the typed text as "account", while AddRoom sends it as "name"
        // with ACT_ADDR.
        string data = new JsonData {
            ["act"] = (int)Const.Act.ACT_ADDFA,
            ["account"] = inputField.text,
        }.ToJson();
        Client.WriteMessage(data);
        resboard.SetActive(true);
        hint.text = "请求发送中 ..";
    }

    public void AddRoom() {
        if (inputField.text == "") {
            return;
        }
        string data = new JsonData {
            ["act"] = (int)Const.Act.ACT_ADDR,
            ["name"] = inputField.text,
        }.ToJson();
        Client.WriteMessage(data);
        resboard.SetActive(true);
        hint.text = "请求发送中 ..";
    }
}
