/*
 * A TextBox that accepts only ASCII digits when typed, and on losing focus rewrites its text as an
 * int clamped to the min and max given at construction.
 */
namespace AutoMacro;

using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

// 数だけの欄。数字のほかは打っても入らず、欄を離れたときに min〜max に収める。
internal sealed class NumberBox : TextBox
{
    readonly int min, max;

    // TextBox の見た目（テンプレート）をそのまま使う。
    protected override Type StyleKeyOverride => typeof(TextBox);

    public NumberBox(int min, int max, int val)
    {
        this.min = min;
        this.max = max;
        Text = val.ToString();
    }

    protected override void OnTextInput(TextInputEventArgs e)
    {
        // A null text passes through, and Text set from code does not go through this check.
        if (e.Text != null && !e.Text.All(char.IsAsciiDigit)) e.Handled = true;    // 数字でなければ入れない
        base.OnTextInput(e);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        // 空なら最小に。数字だけで int に入らない桁なら最大に。
        if (!int.TryParse(Text, out var v)) v = string.IsNullOrEmpty(Text) ? min : max;
        Text = Math.Clamp(v, min, max).ToString();
    }
}
