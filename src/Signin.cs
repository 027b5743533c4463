/*
 * Runs the sign-in form. Each frame it checks the account and password against a character pattern
 * and a length limit, shows the matching warnings, and enables the button only for valid input.
 * Pressing the button sends an ACT_SIGNIN request through Client and locks the button for
 * Const.recvTimeout seconds; Client later calls SigninSuccess or SigninFailed with the reply. The
 * remembered account, password and toggle state are kept in PlayerPrefs.
 */
using LitJson;
using UnityEngine;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Signin : MonoBehaviour
{
    public static Signin self;
    public TMP_InputField account;
    public TMP_InputField password;
    public TextMeshProUGUI alerta, alertb;
    public Button btn_signin;
    public GameObject signupForm;
    public GameObject alertform;
    public Toggle remember;

    // Start is called before the first frame update
    private void Start()
    {
        self = this;
        btn_signin.interactable = false;
        alerta.gameObject.SetActive(false);
        alertb.gameObject.SetActive(false);
        regex = new Regex(Const.regex_numLetterSymbol);
        remember.isOn = PlayerPrefs.GetInt(Const.save_remember, 0) > 0;
        account.text = PlayerPrefs.GetString(Const.save_account, "");
        if (remember.isOn)
            password.text = PlayerPrefs.GetString(Const.save_password, "");
    }
    private Regex regex;

    // Update is called once per frame
    private void Update()
    {
        UpdateUI();
    }

    private bool isLeagal;
    private void UpdateUI()
    {
        isLeagal = true;
        // If either field is empty the length product is zero; the account is also capped at
        // ACCOUNT_MAXLEN, and both fields must match the pattern.
        if (account.text.Length * password.text.Length == 0 || account.text.Length > Const.ACCOUNT_MAXLEN ||
            !regex.IsMatch(password.text) || !regex.IsMatch(account.text))
        {
            isLeagal = false;
        }

        alerta.gameObject.SetActive(false);
        alertb.gameObject.SetActive(false);
        if (!isLeagal)
        {
            btn_signin.interactable = false;

            // At most one account warning shows, with length checked before characters.
            if (account.text.Length > Const.ACCOUNT_MAXLEN)
            {
                alerta.text = "账号过长！";
                alerta.gameObject.SetActive(true);
            }
            else if (!regex.IsMatch(account.text))
            {
                alerta.text = "账号含有非法字符";
                alerta.gameObject.SetActive(true);
            }

            if (!regex.IsMatch(password.text))
            {
                alertb.text = "密码含有非法字符";
                alertb.gameObject.SetActive(true);
            }

            return;
        }

        // While the EnableBtn timer is pending the button stays locked even for valid input,
        // allowing one request per timeout.
        btn_signin.interactable = !IsInvoking("EnableBtn");
    }

    public void OnRegisterClick()
    {
        signupForm.SetActive(true);
        this.gameObject.SetActive(false);
    }

    public void OnSigninPress()
    {
        JsonData json = new JsonData();
        json["act"] = (int) Const.Act.ACT_SIGNIN;
        json["account"] = account.text;
        json["password"] = password.text;
        Client.WriteMessage(json.ToJson());
        btn_signin.interactable = false;
        Invoke("EnableBtn", Const.recvTimeout);
    }

    private void EnableBtn()
    {
        btn_signin.interactable = true;
    }

    public void SigninFailed()
    {
        alertform.SetActive(true);
    }

    public void SigninSuccess()
    {
        // The account is always saved and the password only when remembered; scene 1 then loads,
        // and Client survives the switch.
        PlayerPrefs.SetString(Const.save_account, account.text);
        if (remember.isOn)
            PlayerPrefs.SetString(Const.save_password, password.text);
        SceneManager.LoadScene(1);
    }

    public void OnRememberChange()
    {
        // Unchecking clears any stored password immediately rather than at the next sign-in.
        if (!remember.isOn)
            PlayerPrefs.SetString(Const.save_password, "");
        PlayerPrefs.SetInt(Const.save_remember, remember.isOn ? 1 : 0);
    }
}
