/*
 * Covers the sign-in or sign-up form with a reconnect box while Client.isConnect is false. Update
 * calls Show every frame, but Show acts only once per outage. Reconnect retries the connection
 * and, on success, hides the box, re-enables the active form and sets isConnect so Client.Update
 * restarts its reader.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConAlert : MonoBehaviour
{
    public CanvasGroup signin, signup;
    public GameObject box;
    public static ConAlert self;

    // Start is called before the first frame update
    private void Start()
    {
        self = this;
        box.SetActive(false);
    }


    // Update is called once per frame
    private void Update()
    {
        if (!Client.isConnect)
            Show();
    }

    public void Show()
    {
        if (box.activeSelf)
            return;
        box.SetActive(true);
        // The sign-up form is treated as active whenever the sign-in form is not.
        if (signin.gameObject.activeSelf)
        {
            signin.interactable = false;
            signin.blocksRaycasts = false;
        }
        else
        {
            signup.interactable = false;
            signup.blocksRaycasts = false;
        }
    }

    public void Reconnect()
    {
        if (Client.client.Connect())
        {
            Client.isConnect = true;
            box.SetActive(false);
            if (signin.gameObject.activeSelf)
            {
                signin.interactable = true;
                signin.blocksRaycasts = true;
            }
            else
            {
                signup.interactable = true;
                signup.blocksRaycasts = true;
            }
        }
    }

    private readonly byte[] beat = new byte[Const.HEAD_SIZE];
}
