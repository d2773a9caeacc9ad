/// <summary>
/// A music style, filled in the scene; ApplicationController picks it by packName.
/// </summary>
[System.Serializable]
public class SoundPack
{
    public string packName;
}
