/*
 * Maps each mode and level pair to a six-digit hex RGB string, and converts that string into a
 * Unity Color. The overloads that take only a mode use the Level_1 entry. Every lookup indexes the
 * tables directly, so a pair with no entry throws KeyNotFoundException.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ColorCode
{

    /// <summary>
    /// Outer key is the mode, inner key is the level. Each value is a six-digit hex RGB string with
    /// no leading '#'.
    /// </summary>
    private static Dictionary<StageParam.ModeValue, Dictionary<StageParam.LevelValue, string>> colorCodeDict =
        new Dictionary<StageParam.ModeValue, Dictionary<StageParam.LevelValue, string>>
        {
            {
                StageParam.ModeValue.Beginner,
                new Dictionary<StageParam.LevelValue, string>
                {
                    {StageParam.LevelValue.Level_1, "26af55"},
                    {StageParam.LevelValue.Level_2, "26af77"},
                    {StageParam.LevelValue.Level_3, "26adaf"},
                    {StageParam.LevelValue.Level_4, "268daf"},
                    {StageParam.LevelValue.Level_5, "2670af"},
                }
            },
            {
                StageParam.ModeValue.Expert,
                new Dictionary<StageParam.LevelValue, string>
                {
                    {StageParam.LevelValue.Level_1, "2650af"},
                    {StageParam.LevelValue.Level_2, "5326af"},
                    {StageParam.LevelValue.Level_3, "8a26af"},
                    {StageParam.LevelValue.Level_4, "af2690"},
                    {StageParam.LevelValue.Level_5, "af265a"},
                }
            },
            {
                StageParam.ModeValue.Professional,
                new Dictionary<StageParam.LevelValue, string>
                {
                    {StageParam.LevelValue.Level_1, "af2626"},
                    {StageParam.LevelValue.Level_2, "af5026"},
                    {StageParam.LevelValue.Level_3, "af6a26"},
                    {StageParam.LevelValue.Level_4, "afa026"},
                    {StageParam.LevelValue.Level_5, "554c05"},
                }
            },
            {
                StageParam.ModeValue.Master,
                new Dictionary<StageParam.LevelValue, string>
                {
                    {StageParam.LevelValue.Level_1, "ff7e00"},
                    {StageParam.LevelValue.Level_2, "df1b6e"},
                    {StageParam.LevelValue.Level_3, "1de463"},
				    {StageParam.LevelValue.Level_4, "199eca"},
                    {StageParam.LevelValue.Level_5, "444444"},
                }
            },
        };

    /// <summary>
    /// Returns the Level_1 code for the mode, not a separate colour for the mode.
    /// </summary>
    public static string GetColorCode(StageParam.ModeValue mode)
    {
        return colorCodeDict[mode][StageParam.LevelValue.Level_1];
    }

    public static string GetColorCode(StageParam.ModeValue mode, StageParam.LevelValue level)
    {
        return colorCodeDict[mode][level];
    }

    public static Color GetColor(StageParam.ModeValue mode)
    {
        return GetColor(mode, StageParam.LevelValue.Level_1);
    }

    /// <summary>
    /// Each pair of hex digits is parsed as one 0–255 channel and divided by 255. For example,
    /// "ff8000" gives r=255, g=128, b=0, which becomes Color(1, 0.502, 0). Alpha is left at 1.
    /// </summary>
    public static Color GetColor(StageParam.ModeValue mode, StageParam.LevelValue level)
    {
        var code = colorCodeDict[mode][level];
        int r = Convert.ToInt32(code.Substring(0, 2), 16);
        int g = Convert.ToInt32(code.Substring(2, 2), 16);
        int b = Convert.ToInt32(code.Substring(4, 2), 16);
        return new Color(r / 255F, g / 255F, b / 255F);
    }

}
