/*
 * Sets up the headless Avalonia test app with Skia, so frames can be captured, and turns off
 * parallel test runs. It also provides Standin, which turns on switch files and reads log files in
 * one fixed folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Headless;
using AutoMacro;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
// 許可のスイッチ（/tmp/macos-standin）と SimplePermission の窓は、すべてのテストで一つ
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoMacro;

// 本物と同じ App を、画面の無いところで描く
public static class TestApp
{
    /// <summary>
    /// With UseHeadlessDrawing false, Skia draws real pixels, which CaptureRenderedFrame in
    /// StartTests relies on.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

// macOS の代わり（stubs/macos）のスイッチと記録
static class Standin
{
    public const string Dir = "/tmp/macos-standin";

    // スイッチをどちらも切り、記録を消す
    public static void Reset()
    {
        Directory.CreateDirectory(Dir);
        foreach (var name in new[] { "accessibility", "input-monitoring", "prompts.log", "open.log" })
            File.Delete(Path.Combine(Dir, name));
    }

    public static void TurnOn(string name) => File.Create(Path.Combine(Dir, name)).Dispose();

    /// <summary>
    /// A missing log reads as no lines, so a length of zero means nothing was logged.
    /// </summary>
    public static string[] Lines(string log) => File.Exists(Path.Combine(Dir, log)) ? File.ReadAllLines(Path.Combine(Dir, log)) : Array.Empty<string>();

    // 別のプロセス（open）や窓のタイマーが済むのを待つ（5秒まで）
    public static async Task WaitFor(Func<bool> done)
    {
        // Polls every 50 ms, up to 100 times, and returns quietly on timeout. Callers assert
        // afterwards.
        for (int i = 0; i < 100 && !done(); i++) await Task.Delay(50);
    }
}
