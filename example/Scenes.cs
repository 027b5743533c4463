// The start's part of the host: the objects of the client's two scenes, as Unity would load them, with the scripts'
// components and their Inspector values. Object names are the field names; no captions or art.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes {
    // The build settings: scene 0 signs in, scene 1 chats.
    public static void Register(string serverAddress, int serverPort) {
        // The lambda captures address and port, so the sign-in scene gets the same values each
        // time scene 0 is loaded; the order of the two Adds gives the build indexes.
        Engine.scenes.Add(() => Signin(serverAddress, serverPort));
        Engine.scenes.Add(Chat);
    }

    private static void Signin(string serverAddress, int serverPort) {
        // A root object of its own; its fields are set now, before the Client's Start runs on the
        // frame after this scene is built.
        Client client = new GameObject("Client").AddComponent<Client>();
        client.serverAddress = serverAddress;
        client.serverPort = serverPort;

        GameObject signinForm = new GameObject("signinForm"), signupForm = new GameObject("signupForm");
        // Inactive from the start, so the sign-up form and everything under it are skipped by the
        // frame and by the screen until something activates it.
        signupForm.SetActive(false);
        Signin signin = signinForm.AddComponent<Signin>();
        Transform t = signinForm.transform;
        signin.account = Add<TMP_InputField>("account", t);
        signin.password = Add<TMP_InputField>("password", t);
        signin.alerta = Add<TextMeshProUGUI>("alerta", t);
        signin.alertb = Add<TextMeshProUGUI>("alertb", t);
        signin.btn_signin = Button("btn_signin", t, signin.OnSigninPress);
        signin.remember = Add<Toggle>("remember", t);
        // The stub Toggle fires onValueChanged only when isOn really changes, and passes no
        // argument.
        signin.remember.onValueChanged.AddListener(signin.OnRememberChange);
        Button("register", t, signin.OnRegisterClick);
        signin.signupForm = signupForm;

        Signup signup = signupForm.AddComponent<Signup>();
        t = signupForm.transform;
        signup.account = Add<TMP_InputField>("account", t);
        signup.nickname = Add<TMP_InputField>("nickname", t);
        signup.password = Add<TMP_InputField>("password", t);
        signup.alerta = Add<TextMeshProUGUI>("alerta", t);
        signup.alertb = Add<TextMeshProUGUI>("alertb", t);
        signup.alertc = Add<TextMeshProUGUI>("alertc", t);
        signup.btn_signup = Button("btn_signup", t, signup.OnSignupPress);
        signup.backSignin = Add<TextMeshProUGUI>("backSignin", t);
        // A text label made clickable by a Button added to the same object, so the console's click
        // command reaches OnBackClick.
        signup.backSignin.gameObject.AddComponent<Button>().onClick.AddListener(signup.OnBackClick);
        signup.signinForm = signinForm;

        // A null parent leaves the alert a root of the scene, beside the two forms.
        Alert_Singin alertSignin = Add<Alert_Singin>("Alert_Singin", null);
        Button("ok", alertSignin.transform, alertSignin.OnbtnPress);
        signin.alertform = alertSignin.gameObject;
        Alert_Signup alertSignup = Add<Alert_Signup>("Alert_Signup", null);
        Button("ok", alertSignup.transform, alertSignup.OnbtnPress);
        signup.alertform = alertSignup.gameObject;

        ConAlert conAlert = Add<ConAlert>("ConAlert", null);
        // These groups are what ConAlert switches; Selectable.IsInteractable walks up to them, so
        // every button of a form stops taking clicks while its group is not interactable.
        conAlert.signin = signinForm.AddComponent<CanvasGroup>();
        conAlert.signup = signupForm.AddComponent<CanvasGroup>();
        conAlert.box = Make("box", conAlert.transform);
        Button("reconnect", conAlert.box.transform, conAlert.Reconnect);
    }

    private static void Chat() {
        // Built when scene 1 is loaded, after every root of scene 0 that DontDestroyOnLoad did not
        // keep has been destroyed.
        Siderbar siderbar = Add<Siderbar>("Siderbar", null);
        Transform t = siderbar.transform;
        siderbar.switch_friend = Button("switch_friend", t, siderbar.ChangeToFri).gameObject;
        siderbar.switch_friend.AddComponent<Image>();
        siderbar.switch_room = Button("switch_room", t, siderbar.ChangeToRoom).gameObject;
        siderbar.switch_room.AddComponent<Image>();
        siderbar.roomList = Make("roomList", t);
        siderbar.roomList.SetActive(false); // Siderbar.Start opens it with ChangeToRoom
        siderbar.roomListContent = Make("roomListContent", siderbar.roomList.transform);
        siderbar.friList = Make("friList", t);
        siderbar.friListContent = Make("friListContent", siderbar.friList.transform);
        // AsPrefab drops the item from the roots, so it is never shown or updated; only copies of
        // it run.
        siderbar.message = Engine.AsPrefab(MessageItem());
        // Instantiate remaps the copy's Button listener to the copy's own Message, so clicking
        // worldRoom calls its own OnClick, not the prefab's.
        siderbar.worldRoom = Object.Instantiate(siderbar.message, siderbar.roomListContent.transform);
        siderbar.worldRoom.name = "worldRoom";
        // Set on this copy only; the prefab itself is left as it was.
        siderbar.worldRoom.GetComponent<Message>().isRoom = true;

        ChatView chatView = Add<ChatView>("ChatView", null);
        t = chatView.transform;
        // With no layout, these sizes are what the RectTransforms' rect reports; objects made
        // without a size report 0 by 0.
        chatView.viewPort = Make("viewPort", t, 600, 400);
        chatView.viewField = Make("viewField", chatView.viewPort.transform, 600, 400);
        chatView.inputField = Add<TMP_InputField>("inputField", t);
        Button("send", t, chatView.OnSendPress);
        Button("close", t, chatView.OnClosePress);
        chatView.chatLeft = Engine.AsPrefab(OneChat("chatLeft"));
        chatView.chatRight = Engine.AsPrefab(OneChat("chatRight"));

        Searchbar searchbar = Add<Searchbar>("Searchbar", null);
        // Inactive, so the search bar's Start does not run until it is activated.
        searchbar.gameObject.SetActive(false);
        t = searchbar.transform;
        searchbar.inputField = Add<TMP_InputField>("inputField", t);
        Button("addFriend", t, searchbar.AddFriend);
        Button("addRoom", t, searchbar.AddRoom);
        Button("close", t, searchbar.OnClosePress);
        searchbar.resboard = Make("resboard", t);
        searchbar.resboard.SetActive(false);
        searchbar.hint = Add<TextMeshProUGUI>("hint", searchbar.resboard.transform);
        Button("ok", searchbar.resboard.transform, searchbar.ResBoardClose);

        Menu menu = Add<Menu>("Menu", null);
        t = menu.transform;
        menu.uname = Add<TextMeshProUGUI>("uname", t);
        Button("search", t, menu.OnSearchClick);
        Button("exit", t, menu.OnExitPress);
        menu.searchbar = searchbar.gameObject;
        // A second exit button inside conAlert calls the same OnExitPress as the menu's own.
        menu.conAlert = Make("conAlert", t);
        Button("exit", menu.conAlert.transform, menu.OnExitPress);

        RequestArea requestArea = Add<RequestArea>("RequestArea", null);
        // The stub Animator only records the values set on it, which the screen prints in braces.
        requestArea.animator = requestArea.gameObject.AddComponent<Animator>();
        requestArea.gameObject.AddComponent<Button>().onClick.AddListener(requestArea.OnClick);
        requestArea.content = Make("content", requestArea.transform);
        // Built as a root and then taken out by AsPrefab, like the other templates.
        Request request = new GameObject("request").AddComponent<Request>();
        request.uname = Add<TextMeshProUGUI>("uname", request.transform);
        request.text = Add<TextMeshProUGUI>("text", request.transform);
        Button("accept", request.transform, request.OnAcceptPress);
        Button("refuse", request.transform, request.OnRefusePress);
        requestArea.request = Engine.AsPrefab(request.gameObject);
    }

    // The prefab of a friend or room in the sidebar.
    private static GameObject MessageItem() {
        Message message = new GameObject("message").AddComponent<Message>();
        message.image = message.gameObject.AddComponent<Image>();
        message.image.color = Const.messageColor;
        message.gameObject.AddComponent<Button>().onClick.AddListener(message.OnClick);
        message.hint = Make("hint", message.transform);
        message.hint.SetActive(false);
        message.uname = Add<TextMeshProUGUI>("uname", message.transform);
        message.text = Add<TextMeshProUGUI>("text", message.transform);
        return message.gameObject;
    }

    // The prefab of a chat bubble.
    private static GameObject OneChat(string name) {
        OneChat chat = new GameObject(name).AddComponent<OneChat>();
        // The cast holds because every GameObject here is given a RectTransform.
        chat.selfRect = (RectTransform)chat.transform;
        chat.selfRect.sizeDelta = new Vector2(600, 100);
        chat.icon = Add<Image>("icon", chat.transform);
        chat.uname = Add<TextMeshProUGUI>("uname", chat.transform);
        // The bubble starts at 300 by 60 inside a 600 by 100 row; only the scripts resize them.
        GameObject bubble = Make("bubble", chat.transform, 300, 60);
        chat.bubbleRect = (RectTransform)bubble.transform;
        chat.contentSizeFitter = bubble.AddComponent<ContentSizeFitter>();
        chat.text = Add<TextMeshProUGUI>("text", bubble.transform);
        return chat.gameObject;
    }

    /// <summary>
    /// Every helper ends here: a new root object moved under parent, then sized; width and height
    /// default to 0.
    /// </summary>
    private static GameObject Make(string name, Transform parent, float width = 0, float height = 0) {
        var go = new GameObject(name);
        // The setter takes the object out of the roots and adds it to parent's children; a null
        // parent puts it back among the roots.
        go.transform.parent = parent;
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    /// <summary>
    /// The T is the new object's second component, after its RectTransform, so
    /// GetComponent&lt;T&gt; on the object finds it.
    /// </summary>
    private static T Add<T>(string name, Transform parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

    private static Button Button(string name, Transform parent, UnityAction onClick) {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(onClick);
        return button;
    }
}
