/// <summary>
/// The app's feature mode; full is its only value.
/// </summary>
public enum AppFeatureMode
{
    full
}
