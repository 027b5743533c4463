/*
 * Sidebar with switchable friend and room lists. On start it builds friends and rooms,
 * dictionaries from id to entry that ChatView, Message and Request index directly, out of the
 * friList and roomList maps in Client.userData, and registers the world room as room 0. Each entry
 * previews the text of its last stored log line, and adding a friend also caches the name for
 * Const.Getname.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;

public class Siderbar : MonoBehaviour {
    public static Siderbar self;
    public GameObject switch_friend;
    public GameObject switch_room;
    public GameObject roomList;
    public GameObject friList;
    public GameObject roomListContent;
    public GameObject friListContent;
    public GameObject worldRoom;
    /// <summary>
    /// Created in InitList during Start, so any class indexing them must run after that.
    /// </summary>
    public Dictionary<int, Message> friends;
    public Dictionary<int, Message> rooms;
    public GameObject message;

    // Start is called before the first frame update
    void Start() {
        self = this;
        // The room list is the starting view; if it is already active, this does nothing and the
        // switch colors keep their scene values.
        ChangeToRoom();
        InitList();
    }

    private void InitList() {
        friends = new Dictionary<int, Message>();
        rooms = new Dictionary<int, Message>();
        IDictionary f = null, r = null;
        // Without user data both lists stay empty apart from the world room.
        if (Client.userData != null) {
            f = Client.userData["friList"];
        }
        if (f != null) {
            foreach (string key in f.Keys) {
                AddFriendItem(int.Parse(key), f[key].ToString());
            }
        }
        // The world room is a scene object rather than an instance of the prefab, and it is
        // registered under id 0 whether or not roomList exists.
        rooms[0] = worldRoom.GetComponent<Message>();
        if (Client.userData != null) {
            r = Client.userData["roomList"];
        }
        if (r != null) {
            foreach (string key in r.Keys) {
                AddRoomItem(int.Parse(key), r[key].ToString());
            }
        }
    }

    // Update is called once per frame
    void Update() {

    }

    public void ChangeToFri() {
        // Returns early when the list is already shown, so repeated clicks do nothing.
        if (friList.activeSelf) {
            return;
        }
        switch_friend.GetComponent<Image>().color = new Color32(134, 250, 129, 255);
        switch_room.GetComponent<Image>().color = Color.white;
        friList.SetActive(true);
        roomList.SetActive(false);
    }

    public void ChangeToRoom() {
        if (roomList.activeSelf) {
            return;
        }
        switch_friend.GetComponent<Image>().color = Color.white;
        switch_room.GetComponent<Image>().color = new Color32(134, 250, 129, 255);
        roomList.SetActive(true);
        friList.SetActive(false);
    }

    public void AddFriendItem(int id, string name) {
        Message newMessage = Instantiate(message, friListContent.transform).GetComponent<Message>();
        newMessage.id = id;
        newMessage.uname.text = name;
        newMessage.isRoom = false;
        friends[newMessage.id] = newMessage;
        // Caching the name lets ChatView label bubbles from this friend by id.
        Const.Setname(id, name);
        JsonData log = Const.GetFriendChatLogByID(newMessage.id);
        if (log.Count > 0) {
            // The preview is the last entry's text after the first dot, e.g. "0.see you" shows
            // "see you"; with no dot, or a dot first, the preview stays as the prefab set it.
            string text = log[log.Count - 1].ToString();
            int dotPos = text.IndexOf('.');
            if (dotPos <= 0) {
                return;
            }
            newMessage.text.text = text.Substring(dotPos + 1);
        }
    }

    public void AddRoomItem(int id, string name) {
        Message newMessage = Instantiate(message, roomListContent.transform).GetComponent<Message>();
        newMessage.id = id;
        newMessage.uname.text = name;
        newMessage.isRoom = true;
        rooms[newMessage.id] = newMessage;
        // Unlike friends, room names are not passed to Setname.
        JsonData log = Const.GetRoomChatLogByID(newMessage.id);
        if (log.Count > 0) {
            string text = log[log.Count - 1].ToString();
            int dotPos = text.IndexOf('.');
            if (dotPos <= 0) {
                return;
            }
            newMessage.text.text = text.Substring(dotPos + 1);
        }
    }
}
