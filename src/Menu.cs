/*
 * Main menu screen: it shows the user's name, raises a connection alert when the client reports a
 * lost connection, opens the search bar and logs out.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class Menu : MonoBehaviour {
    public static Menu self;
    public GameObject searchbar;
    public GameObject conAlert;
    public TextMeshProUGUI uname;

    // Start is called before the first frame update
    void Start() {
        self = this;
        conAlert.SetActive(false);
        uname.text = Client.userData["name"].ToString();
    }

    // Update is called once per frame
    void Update() {
        // This only shows the alert; nothing here hides it again.
        if (!Client.isConnect) {
            conAlert.SetActive(true);
        }
    }

    public void OnSearchClick() {
        searchbar.SetActive(true);
    }

    /// <summary>
    /// Logs out by clearing user data and replacing the socket with a fresh connection before
    /// returning to scene 0.
    /// </summary>
    public void OnExitPress() {
        Client.userData.Clear();
        Client.client.socket.Close();
        Client.client.Connect();
        SceneManager.LoadScene(0);
    }
}
