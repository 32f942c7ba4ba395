/*
 * Holds shared text and overlay colors as static fields, each parsed from a hex string by
 * Surreal.ColorFromString when the class is first used.
 */
using UnityEngine;

public class DesignConstants
{
    public static Color BUTTON_TEXT_COLOR = Surreal.ColorFromString("#e8e1bd");
    public static Color TRANSPARENT_BLACK = Surreal.ColorFromString("#20000000");
    public static Color DARK_TEXT_COLOR = Surreal.ColorFromString("#2d1e00");
    public static Color THREEBALL_COUNTER_TEXT_COLOR = Surreal.ColorFromString("#2e1a10");
    public static Color TITLE_TEXT_COLOR = Surreal.ColorFromString("#FCFCFC");
    public static Color LIST_DIALOG_ITEM_TEXT_COLOR = Surreal.ColorFromString("#263745");
    public static Color LIST_DIALOG_ALL_ITEMS_TEXT_COLOR = Surreal.ColorFromString("#d4d5cf");
}
