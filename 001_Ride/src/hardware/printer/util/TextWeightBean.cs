/*
 * Immutable holder for one line element: its text, its relative width weight and an alignment code
 * (0 left, 2 right in TextFormatUtil.formatText), read through getters.
 */
namespace Ride.hardware.printer.util;

public class TextWeightBean
{
    private readonly int align;
    private readonly string text;
    private readonly float weight;

    public TextWeightBean(string text, float weight, int align = 0)
    {
        this.text = text;
        this.weight = weight;
        this.align = align;
    }

    public string getText()
    {
        return text;
    }

    public int getAlign()
    {
        return align;
    }

    public float getWeight()
    {
        return weight;
    }
}
