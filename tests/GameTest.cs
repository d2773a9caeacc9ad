using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The engine's state is global: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a new device, with the server stand-in in process on a free port and WWW_REDIRECT
/// pointed at it, and the scenes that the player builds. What the scripts print is kept in output.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const string email = "ana@calmclinic.example";
    protected const string password = "lotus";
    protected const string appName = "insomnia_yoga";
    protected const string noServer = "http://127.0.0.1:1";
    protected readonly HealthApiServer server;
    protected readonly StringWriter output = new StringWriter();

    protected GameTest()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new HealthApiServer(port);
        Environment.SetEnvironmentVariable("WWW_REDIRECT", "http://127.0.0.1:" + port);
        PlayerPrefs.DeleteAll();
        Input.touchCount = 0;
        Input.deviceOrientation = DeviceOrientation.Unknown;
        Screen.orientation = ScreenOrientation.Portrait;
        Host.quitting = false;
        Console.SetOut(output);
        Scenes.register();
    }

    public void Dispose()
    {
        server.Dispose();
    }

    /// <summary>Runs frames until done, for five seconds at most.</summary>
    protected static void runUntil(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); ++i)
        {
            Host.runFor(0.05f);
        }
    }

    protected static GameObject find(string name)
    {
        return GameObject.Find(name);
    }

    protected static T component<T>(string name)
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    protected static void tap(string name, string method)
    {
        find(name).SendMessage(method, null, SendMessageOptions.DontRequireReceiver);
    }

    protected static void launch()
    {
        Host.load(0);
        Host.runFor(0.05f);
    }

    /// <summary>Subscribes the account, logs in from the panel and waits until the main scene is ready.</summary>
    protected ApplicationController enterMainScene(object features)
    {
        server.Subscribe(email, appName, features);
        launch();
        component<LoginPanelController>("loginPanel").login(email, password);
        return mainSceneReady();
    }

    protected static ApplicationController mainSceneReady()
    {
        runUntil(() => find("app") && component<ApplicationController>("app").activeWorkout != null);
        return component<ApplicationController>("app");
    }

    /// <summary>Runs a ClientServerAPI request to its end; true on success.</summary>
    protected static bool call(Action<ClientServerAPI.finishedRequest, ClientServerAPI.attemptReturnedError> request)
    {
        bool? succeeded = null;
        request(() => succeeded = true, () => succeeded = false);
        runUntil(() => succeeded != null);
        return succeeded == true;
    }
}
