/// <summary>
/// A bool kept in PlayerPrefs, with its default while unset.
/// </summary>
public class PrefBool : PrefString
{
    private readonly bool _defaultValue;

    public PrefBool(string key, bool secure = false, bool defaultValue = false) : base(key, secure)
    {
        _defaultValue = defaultValue;
    }

    public bool Value
    {
        get => HasKey ? StringValue == bool.TrueString : _defaultValue;
        set => StringValue = value ? bool.TrueString : bool.FalseString;
    }
}
