/// <summary>
/// A language of the app, filled in the scene; ApplicationController picks it by languageName.
/// </summary>
[System.Serializable]
public class LanguagePack
{
    public string languageName;
}
