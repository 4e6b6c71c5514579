/*
 * Builds fixed-position, Win32-style controls on Avalonia Canvases, plus small message windows.
 * Each Make helper creates a control with the shared sizes and brushes, then hands it to Place.
 * Place sets Canvas.Left and Canvas.Top and adds the control to the parent, so callers lay out
 * everything by absolute coordinates. MakeGroup returns an inner Canvas that receives further
 * controls. MakeDialog builds a stacked message window and wires its close-type buttons.
 * ShowDialog chooses between modal and standalone display depending on the owner's state.
 */
namespace AutoMacro;

using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

// 簡易版の窓は、Windows のネイティブ UI（Win32）をまねて、すべて手で並べる。
//
//   26 px  … 入力欄・ボタン・行の高さ
//
// Avalonia の TextBox / ComboBox / RadioButton は、Height を決めても文字のまわりの余白で
// 縦にふくらむことがあるので、高さと最小の高さをどちらも 26 px にして、
// 文字を真ん中に置く。
internal static class SimpleUi
{
    // 入力欄・ボタンの高さ。
    public const double ControlHeight = 26;

    // 窓の色。
    public static readonly IBrush PageBrush = new SolidColorBrush(Color.FromRgb(0xF2, 0xF2, 0xF6), 1);     // 背景
    public static readonly IBrush CardBrush = Brushes.White;                                                // 入力欄・囲い
    public static readonly IBrush BorderBrush = new SolidColorBrush(Color.FromRgb(0xD8, 0xD8, 0xDE), 1);    // 枠
    public static readonly IBrush MutedBrush = new SolidColorBrush(Color.FromRgb(0x6B, 0x6B, 0x72), 1);     // 補助の文字
    public static readonly IBrush TextBrush = new SolidColorBrush(Color.FromRgb(0x1C, 0x1C, 0x1E), 1);      // 本文の文字

    // 項目群の枠（角丸の白い囲いと、左上の見出し）。
    public static Canvas MakeGroup(Canvas parent, string title, double x, double y, double w, double h)
    {
        // 中の Canvas は、枠の線の分だけ小さくする。
        var inner = new Canvas { Width = w - 2, Height = h - 2 };
        // The 1 px border is drawn inside the Border's Width and Height, so the inner Canvas of
        // w-2 by h-2 fits exactly; for example, w=300 and h=120 give an inner area of 298 by 118.
        var box = new Border
        {
            Width = w, Height = h,
            Background = CardBrush, BorderBrush = BorderBrush,
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
            Child = inner
        };
        // Only the outer Border goes onto the parent; the heading sits inside inner at (10, 5), so
        // coordinates inside the group are relative to the card.
        Canvas.SetLeft(box, x);
        Canvas.SetTop(box, y);
        parent.Children.Add(box);

        var head = new TextBlock { Text = title, FontSize = 11.5, FontWeight = FontWeight.SemiBold, Foreground = MutedBrush };
        Canvas.SetLeft(head, 10);
        Canvas.SetTop(head, 5);
        inner.Children.Add(head);
        // Callers put the group's fields into this returned Canvas, not into parent, and must
        // leave room below the heading.
        return inner;
    }

    // 数だけの欄。高さを 26 にし、真ん中で文字を重ねる（上の説明）。
    public static NumberBox MakeNum(Canvas parent, double x, double y, int min, int max, int val, double w = 50)
    {
        // Width and MinWidth are both w so the box cannot shrink; min, max and val go straight to
        // the NumberBox constructor.
        var n = new NumberBox(min, max, val)
        {
            Width = w, MinWidth = w, Height = ControlHeight, MinHeight = ControlHeight,
            FontSize = 13, Background = CardBrush, Foreground = TextBrush, BorderBrush = BorderBrush,
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 0, 6, 0), TextAlignment = TextAlignment.Right,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        Place(parent, n, x, y);
        return n;
    }

    public static TextBlock MakeLabel(Canvas parent, string text, double x, double y, double fontSize = 13, IBrush? brush = null)
    {
        // A label gets the same 26 px height, centred vertically, so its text lines up with an
        // input placed at the same y.
        var l = new TextBlock { Text = text, FontSize = fontSize, Foreground = brush ?? TextBrush, Height = ControlHeight, VerticalAlignment = VerticalAlignment.Center };
        Place(parent, l, x, y);
        return l;
    }

    public static ComboBox MakeCombo(Canvas parent, double x, double y, string[] items, double w = 110)
    {
        // The items are copied into a new List, so later edits to the caller's array do not reach
        // the combo; SelectedIndex 0 shows the first item as chosen.
        var c = new ComboBox
        {
            ItemsSource = new List<string>(items), SelectedIndex = 0,
            Width = w, Height = ControlHeight, MinHeight = ControlHeight,
            FontSize = 13, Padding = new Thickness(8, 0, 6, 0),
            VerticalContentAlignment = VerticalAlignment.Center
        };
        Place(parent, c, x, y);
        return c;
    }

    // 一つだけ選ぶ欄。
    public static RadioButton MakeRadio(Canvas parent, string group, string text, double x, double y, bool check)
    {
        // Radios sharing one group name switch each other off; check only sets the starting state.
        var r = new RadioButton
        {
            GroupName = group, Content = text, IsChecked = check,
            FontSize = 13, Foreground = TextBrush, Height = ControlHeight, MinHeight = ControlHeight,
            Padding = new Thickness(6, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center
        };
        Place(parent, r, x, y);
        return r;
    }

    public static CheckBox MakeCheck(Canvas parent, string text, double x, double y)
    {
        // Unlike MakeRadio, no starting state is passed, so the box starts in the CheckBox
        // default.
        var c = new CheckBox
        {
            Content = text, FontSize = 13, Foreground = TextBrush, Height = ControlHeight, MinHeight = ControlHeight,
            Padding = new Thickness(6, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center
        };
        Place(parent, c, x, y);
        return c;
    }

    public static Button MakeButton(Canvas parent, string text, double x, double y, double w, double h, bool accent)
    {
        // Buttons take an explicit height h instead of ControlHeight, and accent only adds the
        // style class named accent.
        var b = new Button
        {
            Content = text, Width = w, Height = h, FontSize = 14,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        if (accent) b.Classes.Add("accent");
        Place(parent, b, x, y);
        return b;
    }

    /// <summary>
    /// Every Make helper ends here: x and y are Canvas offsets from the parent's top-left corner,
    /// and adding the control to Children is what puts it on screen.
    /// </summary>
    public static void Place(Canvas parent, Control c, double x, double y)
    {
        Canvas.SetLeft(c, x);
        Canvas.SetTop(c, y);
        parent.Children.Add(c);
    }

    // 案内などの小さな窓。
    // buttons が null なら「閉じる」だけを置く。
    public static Window MakeDialog(string title, double width, string text, Control? extra = null, Button[]? buttons = null)
    {
        // The title, the body text, the optional extra control and a right-aligned button row
        // stack vertically, 14 px apart, inside 20 by 18 px margins.
        var panel = new StackPanel { Margin = new Thickness(20, 18, 20, 18), Spacing = 14 };
        panel.Children.Add(new TextBlock { Text = title, FontSize = 15, FontWeight = FontWeight.Bold, Foreground = TextBrush, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = text, FontSize = 13, Foreground = TextBrush, LineHeight = 20, TextWrapping = TextWrapping.Wrap });
        if (extra != null) panel.Children.Add(extra);

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        // An empty array is treated like null, so every dialog gets at least one button.
        if (buttons == null || buttons.Length == 0)
        {
            var close = new Button { Content = "閉じる", MinWidth = 90, Height = 30 };
            close.Classes.Add("accent");
            buttons = new[] { close };
        }
        foreach (var b in buttons) row.Children.Add(b);
        panel.Children.Add(row);

        // SizeToContent.Height keeps the given width and lets the height follow the wrapped text;
        // the window cannot be resized.
        var win = new Window
        {
            Title = title, Width = width, SizeToContent = SizeToContent.Height, CanResize = false,
            ShowInTaskbar = false, Background = PageBrush, FontFamily = new FontFamily("Hiragino Sans"),
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Content = panel
        };
        // 「閉じる」「あとで」は窓を閉じるだけ（ほかのボタンは呼んだ側で処理する）
        foreach (var b in buttons)
            if (Equals(b.Content, "閉じる") || Equals(b.Content, "あとで"))
                b.Click += (_, _) => win.Close();
        // Buttons are matched by their Content string, so a caller's button with either label also
        // just closes the window, which is how SimplePermission's later button works.
        return win;
    }

    // 持ち主が見えていればその上にモーダルで出し、そうでなければ画面の真ん中に単独で出す。
    public static void ShowDialog(Window w, Window? owner)
    {
        // A hidden or minimized owner would leave a modal dialog out of sight, so the dialog
        // instead opens standalone, centred, with a taskbar entry.
        if (owner != null && owner.IsVisible && owner.WindowState != WindowState.Minimized)
        {
            w.ShowDialog(owner);
            return;
        }
        w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        w.ShowInTaskbar = true;
        w.Show();
    }
}
