/*
 * Signup form that re-validates its three fields every frame, enables the button only for valid
 * input, and shows one alert per field explaining a failure. Pressing the button sends ACT_SIGNUP
 * with account, name and password, then locks the button for recvTimeout seconds. SignupFailed and
 * SignupSuccess react to the server's answer; success copies the credentials into the sign-in form
 * and switches back to it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LitJson;
using System.Text.RegularExpressions;

public class Signup : MonoBehaviour {
    public static Signup self;
    public TMP_InputField account;
    public TMP_InputField nickname;
    public TMP_InputField password;
    public TextMeshProUGUI alerta;
    public TextMeshProUGUI alertb;
    public TextMeshProUGUI alertc;
    public Button btn_signup;
    public TextMeshProUGUI backSignin;
    public GameObject signinForm;
    public GameObject alertform;
    private Regex regex;
    /// <summary>
    /// Recomputed in each Update and then read by UpdateUI.
    /// </summary>
    private bool isLeagal;

    // Start is called before the first frame update
    void Start() {
        self = this;
        btn_signup.interactable = false;
        alerta.gameObject.SetActive(false);
        alertb.gameObject.SetActive(false);
        alertc.gameObject.SetActive(false);
        regex = new Regex(Const.regex_numLetterSymbol);
    }

    // Update is called once per frame
    void Update() {
        isLeagal = true;
        // The product of the lengths is zero when any field is empty. Account and password must
        // also match the character-class regex, while the nickname is only length-checked; e.g. an
        // 8-character password passes and a 7-character one fails.
        if ((account.text.Length * password.text.Length * nickname.text.Length == 0) ||
            account.text.Length > Const.ACCOUNT_MAXLEN ||
            password.text.Length < Const.PASSWORD_MINLEN ||
            password.text.Length > Const.PASSWORD_MAXLEN ||
            nickname.text.Length > Const.NICKNAME_MAXLEN ||
            !regex.IsMatch(password.text) ||
            !regex.IsMatch(account.text)) {
            isLeagal = false;
        }
        UpdateUI();
    }

    private void UpdateUI() {
        alerta.gameObject.SetActive(false);
        alertb.gameObject.SetActive(false);
        alertc.gameObject.SetActive(false);
        // An empty account or nickname disables the button without any alert, since empty text
        // matches the regex and exceeds no maximum; an empty password shows the too-short alert.
        if (!isLeagal) {
            btn_signup.interactable = false;
            if (account.text.Length > Const.ACCOUNT_MAXLEN) {
                // The limit in this message is written separately from Const.ACCOUNT_MAXLEN, so
                // changing the constant leaves the message unchanged.
                alerta.text = "账号不能超过20个字符";
                alerta.gameObject.SetActive(true);
            }
            else if (!regex.IsMatch(account.text)){
                alerta.text = "账号含有非法字符";
                alerta.gameObject.SetActive(true);
            }
            if (nickname.text.Length > Const.NICKNAME_MAXLEN) {
                alertb.text = "昵称过长！";
                alertb.gameObject.SetActive(true);
            }
            // Only the first failing password check is reported, in the order too long, too short,
            // invalid characters.
            if (password.text.Length > Const.PASSWORD_MAXLEN) {
                alertc.text = "密码过长";
                alertc.gameObject.SetActive(true);
            }
            else if (password.text.Length < Const.PASSWORD_MINLEN) {
                alertc.text = "密码过短";
                alertc.gameObject.SetActive(true);
            }
            else if (!regex.IsMatch(password.text)) {
                alertc.text = "密码含有非法字符";
                alertc.gameObject.SetActive(true);
            }
        }
        else {
            // The button stays disabled while an EnableBtn call is pending, i.e. for 3.5 s after a
            // press, even when the input is valid.
            btn_signup.interactable = !IsInvoking("EnableBtn");
        }
    }

    public void OnBackClick() {
        signinForm.SetActive(true);
        gameObject.SetActive(false);
    }

    public void OnSignupPress() {
        string data = new JsonData {
            ["act"] = (int)Const.Act.ACT_SIGNUP,
            ["account"] = account.text,
            ["name"] = nickname.text,
            ["password"] = password.text,
        }.ToJson();
        Client.WriteMessage(data);
        btn_signup.interactable = false;
        Invoke("EnableBtn", Const.recvTimeout);
    }

    private void EnableBtn() {
        btn_signup.interactable = true;
    }

    public void SignupFailed() {
        alertform.SetActive(true);
    }

    /// <summary>
    /// Fills the sign-in form so the new account can sign in at once, then shows that form.
    /// </summary>
    public void SignupSuccess() {
        Signin.self.account.text = account.text;
        Signin.self.password.text = password.text;
        OnBackClick();
    }
}
