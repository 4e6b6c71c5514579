/*
 * Tests SimpleUi's building blocks in the headless app. It covers NumberBox filtering and clamping
 * through real focus changes, which buttons close a dialog from MakeDialog, and whether ShowDialog
 * attaches an owner or shows the window alone.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Xunit;

namespace AutoMacro;

public class SimpleUiTests
{
    /// <summary>
    /// Buttons come in logical tree order, which the dialog test compares against the order it
    /// passed in.
    /// </summary>
    static Button[] Buttons(Window w) => w.GetLogicalDescendants().OfType<Button>().ToArray();
    /// <summary>
    /// Raising Click directly runs the button's handlers without any pointer input.
    /// </summary>
    static void Click(Button b) => b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public void NumberBoxTakesDigitsOnlyAndKeepsItsRange()
    {
        var canvas = new Canvas();
        var window = new Window { Content = canvas };
        var n = SimpleUi.MakeNum(canvas, 10, 10, 1, 100, 5);
        // A second focusable control lets the test move focus away, which triggers the clamp.
        var next = SimpleUi.MakeButton(canvas, "次へ", 10, 50, 80, 26, false);
        window.Show();
        Assert.NotEmpty(n.GetVisualChildren());     // TextBox のテンプレートで描かれる
        Assert.Equal("5", n.Text);

        n.Focus();
        n.SelectAll();
        // With the text selected, the letter is refused and "5" stays, while the digits then
        // replace the selection.
        window.KeyTextInput("a");
        Assert.Equal("5", n.Text);
        window.KeyTextInput("250");
        Assert.Equal("250", n.Text);
        next.Focus();
        // Leaving the box clamps 250 down to the max of 100.
        Assert.Equal("100", n.Text);

        n.Focus();
        // Empty text cannot parse, so it falls back to the min of 1.
        n.Text = "";
        next.Focus();
        Assert.Equal("1", n.Text);
        window.Close();
    }

    [AvaloniaFact]
    public void DialogCloseAndLaterCloseItOtherButtonsDoNot()
    {
        var plain = SimpleUi.MakeDialog("案内", 300, "本文");
        plain.Show();
        var close = Assert.Single(Buttons(plain));
        Assert.Equal("閉じる", close.Content);
        Click(close);
        Assert.False(plain.IsVisible);

        var other = new Button { Content = "設定を開く" };
        var later = new Button { Content = "あとで" };
        // When buttons are given, only those two appear, and of them only the later button closes
        // the dialog.
        var dialog = SimpleUi.MakeDialog("案内", 300, "本文", null, new[] { other, later });
        dialog.Show();
        Assert.Equal(new[] { other, later }, Buttons(dialog));
        Click(other);
        Assert.True(dialog.IsVisible);
        Click(later);
        Assert.False(dialog.IsVisible);
    }

    [AvaloniaFact]
    public void ShowDialogOverVisibleOwnerElseAloneOnScreen()
    {
        var owner = new Window();
        owner.Show();
        var over = new Window();
        SimpleUi.ShowDialog(over, owner);
        Assert.Same(owner, over.Owner);
        Assert.True(over.IsVisible);
        over.Close();
        owner.Close();

        var alone = new Window { ShowInTaskbar = false };
        // This owner was never shown, so the dialog opens without one, appears in the taskbar and
        // is centred on the screen.
        SimpleUi.ShowDialog(alone, new Window());
        Assert.Null(alone.Owner);
        Assert.True(alone.IsVisible);
        Assert.True(alone.ShowInTaskbar);
        Assert.Equal(WindowStartupLocation.CenterScreen, alone.WindowStartupLocation);
        alone.Close();
    }
}
