/*
 * Contract returning a double size for text at a given width and font size; the font name is
 * optional and defaults to null.
 */
namespace MilaDor
{
    public interface ITextMeter
    {
        double MeasureTextSize(string text, double width, double fontSize, string fontName = null);
    }
}
