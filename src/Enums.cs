// Button indexes of the screens and panels, and the game modes.
public enum MenuButton
{
    /// <summary>
    /// The order matters, because the values index the button arrays built from these names. For
    /// example, (int)BT_Bomb is 1.
    /// </summary>
    BT_Classic, BT_Bomb, BT_Time, BT_State, BT_More, BT_Callender, BT_Share, BT_Back, BT_Skin, BT_Setting
}

public enum GameMode
{
    /// <summary>
    /// GameMode starts at 1, unlike the button enums, which start at 0.
    /// </summary>
    CLASSIC = 1, BOMB = 2, TIME = 3
}

public enum pauseButton
{
    BT_Back, BT_Replay, BT_Share, BT_Callender, BT_Sound, BT_Like, BT_Play
}

public enum settingItemButton
{
    TB_Rename, TB_LeaderBoard, TB_AboutUs, TB_Brand, TB_Sound, TB_Music, TB_Back
}

public enum noticeButton
{
    Button_Ok, Button_Cancel
}

public enum modeButton
{
    Button_Classic, Button_Bomb, Button_Time, Button_Back, Button_Brand
}
