/*
 * Runs App startup the way Program does and checks that the permission window appears only after
 * the main window is shown. It also checks that the snapshot form of the permission window renders
 * without counting as open.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

namespace AutoMacro;

public class StartTests
{
    [AvaloniaFact]
    public void StartOpensMainWindowThenPermissionWindowOverIt()
    {
        Standin.Reset();
        // Program の StartWithClassicDesktopLifetime が App に渡すのと同じ寿命
        var lifetime = new ClassicDesktopStyleApplicationLifetime();
        // Calling this directly builds the main window without starting the lifetime's loop.
        new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();

        var main = lifetime.MainWindow!;
        Assert.Equal("ポチッとマクロ（簡易版）", main.Title);
        // With the switches reset, access is not granted, but the Opened handler has not run
        // before Show.
        Assert.False(SimplePermission.IsOpen);
        main.Show();
        Assert.True(SimplePermission.IsOpen);
        var permission = Assert.Single(main.OwnedWindows);
        Assert.Equal("クリックするには、Mac の許可が必要です", permission.Title);

        permission.Close();
        main.Close();
    }

    [AvaloniaFact]
    public void SnapshotWindowShowsNotSetAndRenders()
    {
        var w = SimplePermission.CreateForSnapshot();
        w.Show();
        Assert.Contains(w.GetLogicalDescendants().OfType<TextBlock>(), t => t.Text == "いまの状態：未設定");
        var frame = w.CaptureRenderedFrame();
        Assert.NotNull(frame);
        Assert.Equal(430, frame!.Size.Width);
        Assert.False(SimplePermission.IsOpen);
        w.Close();
    }
}
