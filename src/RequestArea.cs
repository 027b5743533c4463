/*
 * Panel listing incoming requests. On start it rebuilds one row for each friend request stored
 * through Const.GetRequest. AddRequest puts a row at the top, opens the panel animation and stores
 * friend requests so they survive a restart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class RequestArea : MonoBehaviour {
    public static RequestArea self;
    public GameObject request;
    public GameObject content;
    public Animator animator;
    
    // Start is called before the first frame update
    void Start() {
        self = this;
        IDictionary fri = Const.GetRequest()["fri"];
        // Each key is a requester id as a string, mapped to that requester's name.
        foreach (string key in fri.Keys) {
            AddRequest(int.Parse(key), fri[key].ToString(), false);
        }
    }

    public void OnMouseEnter() {
        animator.SetBool("isMouseIn", true);
    }

    public void OnMouseExit() {
        animator.SetBool("isMouseIn", false);
    }

    public void OnClick() {
        animator.SetTrigger("click");
    }

    public void AddRequest(int id, string name, bool isRoom) {
        Request newRequest = Instantiate(request, content.transform).GetComponent<Request>();
        JsonData json = Const.GetRequest();
        newRequest.id = id;
        newRequest.uname.text = name;
        newRequest.isRoom = isRoom;
        newRequest.gameObject.transform.SetAsFirstSibling();
        newRequest.transform.SetAsFirstSibling();
        OnMouseEnter();
        // Re-adding a stored request writes the same key again, so the startup rebuild does not
        // duplicate entries in storage; room requests get no text and are not stored.
        if (!isRoom) {
            newRequest.text.text = "交个朋友吧！";
            json["fri"][id.ToString()] = name;
        }
        Const.SetRequest(json);
    }
}
