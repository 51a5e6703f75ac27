using System.Threading.Tasks;
using Xamarin.Forms;

namespace Guzzles
{
    /// <summary>
    /// One tile of the board: it shows its letter of the word, knows its solved place (Index) and
    /// where it sits now (Row, Col), and on a win shows its letter of the win text.
    /// </summary>
    public class XuzzleSquare : Frame
    {
        readonly Label label;
        readonly string text;
        readonly string winText;

        public XuzzleSquare(char text, char winChar, int index)
        {
            this.text = text.ToString();
            winText = winChar.ToString();
            Index = index;
            label = new Label
            {
                Text = this.text,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Padding = 0;
            CornerRadius = 5;
            BackgroundColor = Color.FromHex("2E64FE");
            Content = label;
        }

        public int Index { get; }

        public int Row { get; set; }

        public int Col { get; set; }

        public void SetLabelFont(double size, FontAttributes attributes)
        {
            label.FontSize = size;
            label.FontAttributes = attributes;
        }

        /// <summary>
        /// Spins the tile and shows the win letter, or the word's letter again when isReverse.
        /// </summary>
        public async Task AnimateWinAsync(bool isReverse)
        {
            await this.RotateYTo(90, 100);
            label.Text = isReverse ? text : winText;
            await this.RotateYTo(0, 100);
        }
    }
}
