/*
 * Checks the key helpers. Hotkeys.Problem gives a message for each rejected combination and null
 * for an accepted one. KeyUtil parses and formats, round-trip. KeyMap.MacKey maps keys by position
 * and gives -1 for keys a Mac lacks.
 */
using Xunit;

namespace AutoMacro;

public class KeyTests
{
    [Fact]
    public void HotkeyProblems()
    {
        Assert.Equal("修飾キー（control など）のほかに、キーを1つ入れてください", Hotkeys.Problem("Ctrl+Shift"));
        Assert.Equal("「Insert」のキーは Mac のキーボードにありません", Hotkeys.Problem("Ctrl+Insert"));
        Assert.Equal("音量のキーはホットキーにできません", Hotkeys.Problem("Ctrl+音量+"));
        Assert.Null(Hotkeys.Problem("Ctrl+Shift+F6"));
    }

    [Fact]
    public void ParseFormatAndSplitCombination()
    {
        Assert.Equal(new[] { 0x11, 0x6B }, KeyUtil.Parse("Ctrl+Num+"));
        Assert.Equal("Ctrl+Num+", KeyUtil.Format(new[] { 0x11, 0x6B }));
        // SplitHotkey joins the modifiers into one flag set and returns the non-modifier key on
        // its own. "Num+" is read as a single key, not as a separator.
        Assert.True(KeyUtil.SplitHotkey("Ctrl+Alt+Shift+Win+Num+", out var mods, out var key));
        Assert.Equal((uint)(Modifiers.Alt | Modifiers.Control | Modifiers.Shift | Modifiers.Win), mods);
        Assert.Equal(0x6B, key);
    }

    [Fact]
    public void MacKeysByPlaceOnJisKeyboard()
    {
        Assert.Equal(0x00, KeyMap.MacKey('A'));
        Assert.Equal(0x18, KeyMap.MacKey(0xDE));    // ^ は Equal の場所
        Assert.Equal(0x3D, KeyMap.MacKey(0xA5));    // 右 Alt は右 option
        Assert.Equal(-1, KeyMap.MacKey(0x2D));      // Insert は Mac に無い
    }
}
