/// <summary>
/// A look of the app, filled in the scene; ApplicationController holds the active one.
/// </summary>
[System.Serializable]
public class AppSkin
{
}
