/*
 * Shows one Accessibility-permission dialog and refreshes its status line once per second from
 * Granted() while it is open. Show reuses the window held in the shared open field. The window's
 * Closed handler stops the timer and clears that field. Build assembles the content for both Show
 * and the snapshot path. The settings button raises the system prompt at most once per run,
 * guarded by the static asked flag, and opens the settings pane on every click.
 */
namespace AutoMacro;

using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

// Mac では「このアプリが、他のアプリにクリックやキー操作を送る」ための許可が要る。
// Windows なら入力を送るだけで動くが、Mac ではシステム設定の
//   プライバシーとセキュリティ → アクセシビリティ → 一覧の「SimplePochittoMacro」を ON
// が無いと、入力はまったく届かない。
// ここでその状態を見せて、ボタン一つでアクセシビリティの設定を開けるようにする。
internal static class SimplePermission
{
    // アクセシビリティの一覧に出る名前。
    public const string ListName = "SimplePochittoMacro（ポチッとマクロ（簡易版））";

    static Window? open;               // 開いている窓（あれば出し直さない）
    static bool asked;                 // このランで、システムの確認ダイアログを出したか

    public static bool IsOpen => open != null;

    // クリックを送る許可があるか。投稿（PostEvent）か、アクセシビリティのどちらかで足りる。
    public static bool Granted() => Permissions.CanPostEvents() || Permissions.IsAccessibilityTrusted();

    // 許可の窓を出す。もう開いているなら作らず、前に出す。
    public static void Show(Window owner)
    {
        // If a dialog is already open, it is only brought forward and no second window is built; a
        // failing Activate is ignored so the click still returns normally.
        if (open is { } w)
        {
            try { w.Activate(); } catch (Exception) { }    // 前に出すときに落ちない
            return;
        }

        var win = Build(out var state, Granted());
        // Polling every second lets the status line switch to set once the user turns the switch
        // on in System Settings, without reopening the dialog.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        timer.Tick += delegate { SetState(state, Granted()); };
        timer.Start();

        // 開いている窓として覚え、閉じたら忘れる
        open = win;
        // Stopping the timer keeps it from updating a discarded TextBlock, and clearing open lets
        // the next Show build a fresh window.
        win.Closed += delegate { timer.Stop(); open = null; };

        SimpleUi.ShowDialog(win, owner);
    }

    // 写真（スナップショット）用の窓を作る。
    internal static Window CreateForSnapshot()
    {
        // The status is fixed at not-set and the status TextBlock is thrown away, because no timer
        // refreshes a snapshot.
        var w = Build(out _, false);
        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        return w;
    }

    // 窓の中身を組み立てて返す（スナップショットも同じものを使う）
    static Window Build(out TextBlock state, bool granted)
    {
        string body =
              "ポチッとマクロ（簡易版）が、あなたの代わりにクリックするには、Mac の「アクセシビリティ」の許可が必要です。\n\n" +
              "1. 下の「設定を開く」を押します\n" +
              "2. 一覧の「" + ListName + "」のスイッチをオンにします\n" +
              "3. 一覧に無いとき（「項目がありません」と出るとき）は、左下の「＋」を押し、\n" +
              "　 Finder の左側の「アプリケーション」から「SimplePochittoMacro」を選んで「開く」を押します\n" +
              "4. ポチッとマクロ（簡易版）をいちど終了して、開き直します";
        if (!Permissions.IsRunningFromAppBundle)
            body += "\n\n※ いまはアプリではなく、ターミナルから動かしています。その場合、許可は「ターミナル」などに付きます。";

        var line = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        SetState(line, granted);
        state = line;

        var openBtn = new Button { Content = "設定を開く", MinWidth = 110, Height = 30 };
        openBtn.Classes.Add("accent");
        openBtn.Click += delegate
        {
            // Granted is checked again at click time so that a user who already has permission
            // never sees the system prompt.
            if (!asked && !Granted())
            {
                // システムの確認ダイアログは、このランでいちどだけ出す。繰り返すとしつこい。
                asked = true;
                Permissions.RequestPostEvents();
            }
            Permissions.OpenAccessibilitySettings();
        };
        var later = new Button { Content = "あとで", MinWidth = 90, Height = 30 };

        return SimpleUi.MakeDialog("クリックするには、Mac の許可が必要です", 430, body, line, new[] { openBtn, later });
    }

    /// <summary>
    /// Text and colour change together, and only when the text differs, so a tick that sees no
    /// change leaves the line untouched.
    /// </summary>
    static void SetState(TextBlock line, bool granted)
    {
        string t = granted ? "いまの状態：設定済み" : "いまの状態：未設定";
        if (line.Text == t) return;             // 同じ文言なら何もしない
        line.Text = t;
        line.Foreground = granted
            ? new SolidColorBrush(Color.FromRgb(0x1E, 0x8E, 0x3E), 1)
            : new SolidColorBrush(Color.FromRgb(0xC0, 0x39, 0x2B), 1);
    }
}
