/// <summary>
/// SoundManager.BGMの番号
/// </summary>
public static class AudioEmBGMId
{
    // エンディング
    public const int BGM_ED = 0;
}
