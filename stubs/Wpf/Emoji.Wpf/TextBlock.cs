// Stand-in for Emoji.Wpf's TextBlock: a text block whose text may hold emoji, drawn with the system's emoji font.
using System.Windows.Media;

namespace Emoji.Wpf
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
        public TextBlock()
        {
            // The emoji font goes after the UI font, so letters keep their face and emoji fall back to it.
            FontFamily = new FontFamily("Segoe UI, Segoe UI Emoji");
        }
    }
}
