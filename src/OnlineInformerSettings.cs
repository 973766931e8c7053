/// <summary>
/// Static wrapper that reads and writes the informer's battleboard visibility flag through one
/// shared PrefBool.
/// </summary>
public static class OnlineInformerSettings
{

    public static bool EnableInBattleboard
    {
        get { return _enableInBattleboard.Value; }
        set { _enableInBattleboard.Value = value; }
    }
    private static  PrefBool _enableInBattleboard = new PrefBool("Informer-EnableInBattleboard", true, true);
}
