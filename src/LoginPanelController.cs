using UnityEngine;

/// <summary>
/// The startup scene's login panel: logs in and goes on to the app, or comes up with the server's or the client's
/// error.
/// </summary>
public class LoginPanelController : MonoBehaviour
{
    public ClientServerAPI clientServerAPI;
    public Bootstrap bootstrap;

    public void enableAllChildren()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    public void login(string email, string password)
    {
        clientServerAPI.login(email, password, bootstrap.goToApp, loginDidFail);
    }

    void loginDidFail()
    {
        GameObject hide = GameObject.Find("hide");
        if (hide)
        {
            hide.SetActive(false);
        }
        enableAllChildren();
        transform.FindChild("errorText").GetComponent<TextMesh>().text = clientServerAPI.error;
    }
}
