/*
 * Drives the app's startup through the GameTest host: each test sets state, calls launch, waits
 * for scene objects by name and checks their text and the saved PlayerPrefs. Writing login_info
 * before launch takes the automatic-login path, while a fresh launch shows the login panel.
 * PlayerPrefs, Input fields and the environment variable set earlier in a test stay in force for
 * its later launches.
 */
using System;
using UnityEngine;
using Xunit;

public class StartupTests : GameTest
{
    /// <summary>
    /// PlayerPrefs key for when the daily image was last shown; the tests treat an empty value as
    /// never shown.
    /// </summary>
    private const string adDate = "last_ad_date_yoga-insomnia";

    private static void saveLogin(string organizationName)
    {
        // The JSON is built by plain concatenation, so organizationName must hold no quote or
        // backslash. Its apps list is empty, and the tests expect a subscription error after this
        // saved login.
        PlayerPrefs.SetString("login_info", "{\"email\":\"" + email + "\",\"session_id\":\"\",\"organization\":{\"name\":\"" + organizationName + "\",\"customizations\":[],\"apps\":[]}}");
        PlayerPrefs.SetString("email", email);
        PlayerPrefs.SetString("password", password);
    }

    private static string errorShown()
    {
        // Errors appear only after later frames, so this waits for the object before reading its
        // text.
        runUntil(() => find("errorText"));
        return component<TextMesh>("errorText").text;
    }

    [Fact]
    public void newUserSeesTheLoginPanel()
    {
        launch();
        Assert.Null(find("hide"));
        Assert.NotNull(find("emailField"));
        Assert.NotNull(find("loginButton"));
        Assert.Null(find("errorText"));
    }

    [Fact]
    public void savedLoginShowsTheDailyImageOnceADay()
    {
        saveLogin("Calm Clinic");
        launch();
        runUntil(() => find("remoteMessaging"));
        Assert.Equal(64, find("remoteMessaging").renderer.material.mainTexture.width);
        Assert.NotEqual(string.Empty, PlayerPrefs.GetString(adDate));

        // Within the day the image is not asked for again, and the saved login goes on.
        launch();
        // A second launch on the same day skips the image and goes straight on to the saved login.
        Assert.Equal("You do not have the proper subscription.", errorShown());
        Assert.Null(find("remoteMessaging"));

        // With two touches held at launch, the image is shown again within the same day.
        Input.touchCount = 2;
        launch();
        runUntil(() => find("remoteMessaging"));
        Assert.NotNull(find("remoteMessaging"));
    }

    [Fact]
    public void noImageGoesOnToTheAutomaticLogin()
    {
        // With no image for this organization, nothing is shown and the date key stays empty.
        saveLogin("No Such Clinic");
        launch();
        Assert.Equal("You do not have the proper subscription.", errorShown());
        Assert.Null(find("remoteMessaging"));
        Assert.Equal(string.Empty, PlayerPrefs.GetString(adDate));

        // Pointing requests at noServer makes the login fail without setting the date.
        Environment.SetEnvironmentVariable("WWW_REDIRECT", noServer);
        launch();
        Assert.Equal("Could not connect to the server.", errorShown());
        Assert.Equal(string.Empty, PlayerPrefs.GetString(adDate));
    }

    [Fact]
    public void loginFromThePanel()
    {
        launch();
        ClientServerAPI api = component<ClientServerAPI>("api");
        LoginPanelController panel = component<LoginPanelController>("loginPanel");
        panel.login(email, "wrong");
        Assert.Equal("Wrong email or password.", errorShown());
        // A password with a quote and a backslash is reported as a wrong password.
        Assert.False(call((ok, fail) => api.login(email, "lo\"tus\\", ok, fail)));
        Assert.Equal("Wrong email or password.", api.error);

        panel.login(email, password);
        // errorText may still show the previous message, so this waits for the error to change
        // before reading it.
        runUntil(() => api.error != "Wrong email or password.");
        Assert.Equal("You do not have the proper subscription.", errorShown());

        // Once the user is subscribed, login reaches the app and saves the login info and
        // credentials.
        server.Subscribe(email, appName, new { });
        panel.login(email, password);
        runUntil(() => find("app"));
        Assert.NotNull(find("app"));
        Assert.Equal("Calm Clinic", api.getInformationFromOrganization("name", string.Empty, false));
        Assert.Contains(appName, PlayerPrefs.GetString("login_info"));
        Assert.Equal(email, PlayerPrefs.GetString("email"));
        Assert.Equal(password, PlayerPrefs.GetString("password"));
    }

    [Fact]
    public void orientationEscapeAndSplash()
    {
        launch();
        Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
        Host.runFor(0.05f);
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        // Portrait is ignored and the last landscape orientation is kept.
        Input.deviceOrientation = DeviceOrientation.Portrait;
        Host.runFor(0.05f);
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        Input.deviceOrientation = DeviceOrientation.LandscapeRight;
        Host.runFor(0.05f);
        Assert.Equal(ScreenOrientation.LandscapeRight, Screen.orientation);
        component<Bootstrap>("bootstrap").didSelectSplash();
        Assert.Contains("OpenURL http://Ez.com/h77d", output.ToString());

        enterMainScene(new { });
        Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
        Host.runFor(0.05f);
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        // In the main scene, Escape quits the app.
        Input.keyDown = KeyCode.Escape;
        Host.runFor(0.05f);
        Assert.True(Host.quitting);
    }
}
