using System.Globalization;

/// <summary>
/// A float kept in PlayerPrefs, with its default while unset.
/// </summary>
public class PrefFloat : PrefString
{
    private readonly float _defaultValue;

    public PrefFloat(string key, bool secure = false, float defaultValue = 0f) : base(key, secure)
    {
        _defaultValue = defaultValue;
    }

    public float Value
    {
        get => HasKey && float.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : _defaultValue;
        set => StringValue = value.ToString("R", CultureInfo.InvariantCulture);
    }
}
