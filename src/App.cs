/*
 * Starts the Avalonia desktop app with the Fluent theme. Once the main window has opened, it calls
 * SimplePermission.Granted and shows the permission window over the main window if access is
 * missing.
 */
namespace AutoMacro;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;

// 起動。主窓を開き、クリックの許可が無ければ、その上に許可の窓を出す。
internal static class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        AppBuilder.Configure<App>().UsePlatformDetect().StartWithClassicDesktopLifetime(args);
}

internal sealed class App : Application
{
    // 「accent」のボタンは Fluent の見た目を使う。
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        // Lifetimes other than the classic desktop one get no window at all.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var main = new Window { Title = "ポチッとマクロ（簡易版）", Width = 480, Height = 320, Background = SimpleUi.PageBrush };
            // 主窓が開いてから、許可の窓をその上に重ねる
            main.Opened += delegate { if (!SimplePermission.Granted()) SimplePermission.Show(main); };
            desktop.MainWindow = main;
        }
        base.OnFrameworkInitializationCompleted();
    }
}
