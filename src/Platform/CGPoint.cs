/*
 * Holds a screen point as two double coordinates, X and Y.
 */
namespace AutoMacro;

// 画面上の点（X・Y）。
internal struct CGPoint
{
    public double X;
    public double Y;

    public CGPoint(double x, double y)
    {
        X = x;
        Y = y;
    }
}
