/*
 * One pending friend or room request row with accept and refuse buttons. Both buttons remove a
 * stored friend request and destroy the row; only accepting tells the server and adds the friend
 * locally.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LitJson;

public class Request : MonoBehaviour {
    public TextMeshProUGUI uname;
    public TextMeshProUGUI text;
    public int id;
    public bool isRoom;

    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    public void OnAcceptPress() {
        JsonData json = Const.GetRequest();
        if (!isRoom) {
            // Accepting sends ACT_ADDFB with the id, adds a sidebar entry unless one exists, and
            // records the name in friList so ChatView accepts messages from this id.
            json["fri"].Remove(id.ToString());
            string data = new JsonData {
                ["act"] = (int)Const.Act.ACT_ADDFB,
                ["id"] = id,
            }.ToJson();
            Client.WriteMessage(data);
            if (!Siderbar.self.friends.ContainsKey(id)) {
                Siderbar.self.AddFriendItem(id, uname.text);
            }
            Client.userData["friList"][id.ToString()] = uname.text;
        }
        Const.SetRequest(json);
        Destroy(gameObject);
    }

    /// <summary>
    /// Refusing sends nothing to the server.
    /// </summary>
    public void OnRefusePress() {
        JsonData json = Const.GetRequest();
        if (!isRoom) {
            json["fri"].Remove(id.ToString());
        }
        Const.SetRequest(json);
        Destroy(gameObject);
    }
}
