/// <summary>
/// SoundManager.MenuSEの番号
/// </summary>
public static class AudioEmSeId
{
    // 決定音
    public const int SE_SYS_OK = 1;

    // パネルの開閉音
    public const int SE_CHANGE_DISP = 2;

    // メニューからゲームへ
    public const int SE_MENU_TO_GAME = 3;
}
