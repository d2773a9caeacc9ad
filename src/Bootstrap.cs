/*
 * Runs the launch scene: it sets the frame rate and starts startApp, which, for a user with stored
 * login data, shows a remote image message at most once a day, or shows the login panel when there
 * is no stored login. closeAddTapped is the common exit from the message: it hides the message and
 * then either logs in with the stored credentials or shows the login panel. goToApp loads scene 1.
 * FixedUpdate follows landscape orientation in the same way as ApplicationController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public class Bootstrap : MonoBehaviour
{
	 
    /// <summary>
    /// Used as a suffix on the PlayerPrefs keys for the last message date and the last run date.
    /// </summary>
    private const string appName = "yoga-insomnia";
    private bool isGenuine_ = true;
    public GameObject remoteMessaging;
    public GameObject loginPanel;
    public ClientServerAPI clientServerAPI;

    private bool IS_FREE_VERSION = false;
    private bool licenseCheck_;
    private bool timeOutWWW;
    private float timeSpentOnWWW;
    private WWW www;

    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
        // Set the target framerate to 60
        Application.targetFrameRate = 60;

        // Launching with two or more fingers on the screen forces the message, whatever the date.
        StartCoroutine(startApp(Input.touchCount > 1));
    }

    void FixedUpdate() {
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft
            && Screen.orientation != ScreenOrientation.LandscapeLeft) {

            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }

        if (Input.deviceOrientation == DeviceOrientation.LandscapeRight
            && Screen.orientation != ScreenOrientation.LandscapeRight) {

            Screen.orientation = ScreenOrientation.LandscapeRight;
        }
    }

    private IEnumerator startApp(bool forceAd)
    {
        System.DateTime now = System.DateTime.UtcNow;
        // When the key is missing, the fallback string parses to a date far enough in the past
        // that the message is due. Values are written and parsed in the current culture's format.
        System.DateTime last = System.DateTime.Parse(PlayerPrefs.GetString("last_ad_date_" + appName, "1/1/2011"));
        System.TimeSpan span = now - last;

        // Three paths: a stored login with the message due or forced fetches the image; no stored
        // login shows the login panel; a stored login with no message due goes straight to
        // closeAddTapped.
        if ((forceAd || span.TotalDays >= 1) && PlayerPrefs.GetString("login_info", string.Empty) != string.Empty)
        {
            Dictionary<string, object> loginInfo = JsonReader.Deserialize<Dictionary<string, object>>(PlayerPrefs.GetString("login_info", string.Empty));
            string typeAndOrg = "sub";

            if (loginInfo.ContainsKey("organization"))
            {
                Dictionary<string, object> organizationDict = (Dictionary<string, object>)loginInfo["organization"];

                if (organizationDict.ContainsKey("name") && organizationDict["name"] != (object)string.Empty)
                {
                    // An organization name is escaped into the query string, so "A B" becomes
                    // "type=org&org=A%20B"; otherwise the type stays "sub".
                    typeAndOrg = "org&org=" + System.Uri.EscapeDataString(organizationDict["name"].ToString());
                }
            }

            string url = "http://www.adserver.example/mobile/ads/image.php?" +
                "app=universal-yoga-for-insomnia&" +
                "device=pc&" +
                "type="+typeAndOrg+"&" +
                "cachebuster=" + now.Ticks;

            if (url.Length > 0)
            {
                www = new WWW(url);

                // ensure that loading times out after 2s
                timeSpentOnWWW = 0;

                // Counts frame time and yields once per frame, giving up after about 2 s.
                while (timeSpentOnWWW < 2 && !www.isDone)
                {
                    timeSpentOnWWW += Time.deltaTime;
                    yield return 1;
                }

                // The image is shown only if it arrived before the limit, without error, is not an
                // HTML page and is not the 8x8 placeholder texture; only then is the date stored,
                // so a failed fetch retries next launch. The texture is read once: each read makes a new one.
                Texture image = null;
                if (timeSpentOnWWW < 1.99 && www.isDone && www.error == null && !www.text.Contains("<html>") && !isErrorImage(image = www.texture))
                {
                    remoteMessaging.SetActive(true);
                    remoteMessaging.renderer.material.mainTexture = image;
                    PlayerPrefs.SetString("last_ad_date_" + appName, System.DateTime.UtcNow.ToString());
                }
                else
                {
                    closeAddTapped();
                }
            }
        }
        else if (PlayerPrefs.GetString("login_info", string.Empty) == string.Empty)
        {
            // GameObject.Find only returns active objects, so "hide" must still be active at this
            // point.
            GameObject.Find("hide").SetActive(false);
            loginPanel.GetComponent<LoginPanelController>().enableAllChildren();
            loginPanel.transform.FindChild("errorText").gameObject.SetActiveRecursively(false);
        }
        else
        {
            closeAddTapped();
        }

        // Written on every path once startApp finishes.
        PlayerPrefs.SetString("last_run_date_" + appName, System.DateTime.UtcNow.ToString());
    }

    void closeAddTapped()
    {
        remoteMessaging.SetActive(false);
        if (PlayerPrefs.GetString("login_info", string.Empty) != string.Empty)
        {
            // Logs in with the credentials that clientServerAPI returns.
            loginPanel.GetComponent<LoginPanelController>().login(clientServerAPI.getUsername(), clientServerAPI.getPassword());
        }
        else
        {
            GameObject.Find("hide").SetActive(false);
            loginPanel.GetComponent<LoginPanelController>().enableAllChildren();
            loginPanel.transform.FindChild("errorText").gameObject.SetActiveRecursively(false);
        }
    }

    public void goToApp()
    {
        // load our level
        Application.LoadLevel(1);
    }

    public static bool isErrorImage(Texture tex) {
        // Unity's bool conversion makes a null or destroyed texture count as not an error image.
        return (tex && tex.name == string.Empty && tex.height == 8 && tex.width == 8);
    }

    public void didSelectSplash() {
        // Opens one of two external links, chosen by IS_FREE_VERSION.
        if (IS_FREE_VERSION) {
            Application.OpenURL("http://Ez.com/we8d");
        } else {
            Application.OpenURL("http://Ez.com/h77d");
        }
    }
}
