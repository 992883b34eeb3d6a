// シーン間で共有する値
public class CommonItem
{
    /// <summary>
    /// Where the consent screen was opened from: 0 the title, otherwise the result screen.
    /// </summary>
    public static int rankSeniKbn = 0;
}
