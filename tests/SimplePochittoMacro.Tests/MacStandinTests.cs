/*
 * Runs app code against the macOS library entry points, which follow the switch files and logs in
 * Standin.Dir. It covers hotkey registration and press handling, the permission window's settings
 * button and status refresh, permission requests, and CoreFoundation strings. Tests that use the
 * switches reset them at the start and at the end, because the folder is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

namespace AutoMacro;

// macOS の代わり（stubs/macos、install で入れる）の上で、アプリのコードを動かす
public class MacStandinTests
{
    /// <summary>
    /// The settings address the permission window's button is expected to open, once per click.
    /// </summary>
    const string AccessibilityUrl = "x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility";

    // システムの役：ホットキーのキーが押された・離された
    [DllImport("/System/Library/Frameworks/Carbon.framework/Carbon")]
    static extern int StandinHotKeyEvent(uint keyCode, uint modifiers, [MarshalAs(UnmanagedType.I1)] bool pressed);

    [Fact]
    public void HotkeyFiresOncePerPressUntilUnregistered()
    {
        const uint F6 = 0x61, ControlShift = (1 << 12) | (1 << 9);
        var fired = new List<int>();
        Action<int> pressed = fired.Add;
        // Subscribing before Register catches the first press. The finally block detaches the
        // handler and clears every registration, so later tests start empty.
        Hotkeys.Pressed += pressed;
        try
        {
            Assert.True(Hotkeys.Register(1, "Ctrl+Shift+F6"));
            StandinHotKeyEvent(F6, ControlShift, true);
            StandinHotKeyEvent(F6, ControlShift, true);     // 押したまま
            // A repeated press with no release in between fires once, so only id 1 is recorded.
            Assert.Equal(new[] { 1 }, fired);
            StandinHotKeyEvent(F6, ControlShift, false);
            StandinHotKeyEvent(F6, ControlShift, true);
            Assert.Equal(new[] { 1, 1 }, fired);

            // While id 1 holds this combination, a second id cannot register it.
            Assert.False(Hotkeys.Register(2, "Ctrl+Shift+F6"));
            Hotkeys.Unregister(1);
            // After Unregister, a fresh release and press fire nothing, so the count stays at 2.
            StandinHotKeyEvent(F6, ControlShift, false);
            StandinHotKeyEvent(F6, ControlShift, true);
            Assert.Equal(2, fired.Count);
            // Insert is refused, matching the Problem message checked in KeyTests.
            Assert.False(Hotkeys.Register(3, "Ctrl+Insert"));
        }
        finally
        {
            Hotkeys.Pressed -= pressed;
            Hotkeys.UnregisterAll();
        }
    }

    [AvaloniaFact]
    public async Task PermissionWindowOpensSettingsAndFollowsTheSwitch()
    {
        Standin.Reset();
        var owner = new Window();
        owner.Show();
        SimplePermission.Show(owner);
        var w = Assert.Single(owner.OwnedWindows);
        var state = w.GetLogicalDescendants().OfType<TextBlock>().Single(t => t.Text!.StartsWith("いまの状態"));
        Assert.Equal("いまの状態：未設定", state.Text);

        var open = w.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, "設定を開く"));
        open.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Two clicks open the settings twice, but prompts.log shows access is requested only once.
        open.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Standin.WaitFor(() => Standin.Lines("open.log").Length == 2);
        Assert.Equal(new[] { AccessibilityUrl, AccessibilityUrl }, Standin.Lines("open.log"));
        Assert.Equal(new[] { "CGRequestPostEventAccess" }, Standin.Lines("prompts.log"));

        SimplePermission.Show(owner);       // 開いている間は前に出すだけ
        Assert.Single(owner.OwnedWindows);

        Standin.TurnOn("accessibility");
        await Standin.WaitFor(() => state.Text == "いまの状態：設定済み");     // 1秒ごとの確かめで変わる
        Assert.Equal("いまの状態：設定済み", state.Text);

        w.Close();
        // Closing the window clears IsOpen.
        Assert.False(SimplePermission.IsOpen);
        owner.Close();
        Standin.Reset();
    }

    [Fact]
    public async Task RequestsReachTheSystemAndAnswerTheSwitch()
    {
        Standin.Reset();
        // With both switches off, each request returns false. The prompts log then shows that
        // every call reaches the system again once the switches are on.
        Assert.False(Permissions.RequestAccessibility());
        Assert.False(Permissions.RequestInputMonitoring());
        Standin.TurnOn("accessibility");
        Standin.TurnOn("input-monitoring");
        Assert.True(Permissions.RequestAccessibility());
        Assert.True(Permissions.RequestInputMonitoring());
        Assert.Equal(new[] { "AXIsProcessTrustedWithOptions", "CGRequestListenEventAccess",
            "AXIsProcessTrustedWithOptions", "CGRequestListenEventAccess" }, Standin.Lines("prompts.log"));

        Permissions.OpenInputMonitoringSettings();
        await Standin.WaitFor(() => Standin.Lines("open.log").Length == 1);
        Assert.Equal(new[] { "x-apple.systempreferences:com.apple.preference.security?Privacy_ListenEvent" }, Standin.Lines("open.log"));
        Standin.Reset();
    }

    [Fact]
    public void CoreFoundationStringsRoundTrip()
    {
        var s = CoreFoundation.String("ポチッとマクロ（簡易版）");
        Assert.Equal("ポチッとマクロ（簡易版）", CoreFoundation.Text(s));
        CoreFoundation.CFRelease(s);
        // A zero handle yields null rather than a string.
        Assert.Null(CoreFoundation.Text(IntPtr.Zero));
    }
}
