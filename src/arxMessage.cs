/*
 * Pairs a Direct3D font with text, a position and a color, and draws that text through a sprite
 * the caller supplies. The font is built once, in the constructor, on the given device.
 */
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace ARchive_neXt
{
    public class arxMessage
    {
        public Color Color;
        public Microsoft.DirectX.Direct3D.Font Font;
        public Point Location;
        public string Text;
        public arxMessage(Device dev, Size size, FontWeight weight, string fontname, string text, Point loc, Color col)
        {
            // size.Height supplies the font height and size.Width its width; italics are off.
            Font = new Microsoft.DirectX.Direct3D.Font(dev, size.Height, size.Width, weight, 0, false, CharacterSet.Default, Precision.Default, FontQuality.Default, PitchAndFamily.DefaultPitch, fontname);
            this.Text = text;
            this.Location = new Point(loc.X, loc.Y);
            this.Color = col;

        }
        public void arxRender(Sprite spr)
        {
            // Any exception from drawing is caught and dropped, so a failed draw shows nothing and
            // the caller continues.
            try
            {
                Font.DrawText(spr, Text, Location, Color);
            }
            catch { }
        }
    }
}
