/*
 * Displays a colour-scale legend: a palette image stretched across the widget, with the range's
 * minimum, midpoint and maximum printed below it. The image file is chosen by palette type from
 * the home directory and reloaded whenever the palette changes. A double left-click or a click on
 * the small button opens a PaletteInput dialog. On OK the new description replaces the old one,
 * the texture is reloaded and PaletteDescriptionChangeEvent is raised.
 */
using System;
using WorldWind.Widgets;
using WorldWind;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using Microsoft.DirectX;
using VisualEsse.DataEngine;
using System.Windows.Forms;
using System.IO;
using VisualEsse;

namespace VisualEsse.UI
{
    internal class WidgetColorPalette : CompositeWidget
    {
        private Texture texPalette;
        private Label min;
        private Label max;
        private ImagePushButton button;
        private Sprite sprite;
        private SurfaceDescription surfaceDescription;
        private PaletteDescription palette;
        private string homeDir;

        public WidgetColorPalette(PaletteDescription paletteDescription, string homeDirectory)
        {
            palette = paletteDescription;
            homeDir = homeDirectory;

            min = new Label();
            max = new Label();

            button = new ImagePushButton();
            button.ClientLocation = new Point(0, 0);
            button.ClientSize = new Size(10, 10);
            button.ImagePath = PluginExtensions.MapPath("PaletteDlg.png");
            button.Click += new EventHandler(button_Click);

            m_ChildWidgets.Add(button);
            m_ChildWidgets.Add(min);
            m_ChildWidgets.Add(max);

            // Loads the texture up front so the first Render has it; a missing file leaves it
            // null.
            LoadTexture();
        }

        void button_Click(object sender, EventArgs e)
        {
            ShowPaletteInput();
        }

        public override bool OnMouseDown(MouseEventArgs e)
        {
            // e.Clicks == 2 limits this to double-clicks; all other presses go to the base
            // handler.
            if (IsPointInClientArea(e.X, e.Y)
                && e.Button == MouseButtons.Left
                && e.Clicks == 2)
            {
                ShowPaletteInput();
                return true;
            }

            return base.OnMouseDown(e);
        }

        private void ShowPaletteInput()
        {
            PaletteInput dlg = new PaletteInput();
            dlg.PaletteDescription = palette;
            // Cancelling the dialog leaves the palette, texture and listeners untouched.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                palette = dlg.PaletteDescription;
                LoadTexture();
                if (paletteDescriptionChanged != null)
                {
                    paletteDescriptionChanged(this,
                        new PaletteDescriptionChangeEventArgs(palette));
                }
            }
        }

        public override bool OnKeyPress(KeyPressEventArgs e)
        {
            return base.OnKeyPress(e);
        }

        private void LoadTexture()
        {
            // The old texture is disposed before the lookup, so a missing file leaves no texture
            // rather than a stale one.
            if (texPalette != null && !texPalette.Disposed)
            {
                texPalette.Dispose();
                texPalette = null;
            }

            string img = Path.Combine(homeDir, this.palette.type == PaletteDescription.PaletteType.Color ? "paletteRGB.png" : "paletteBW.png");
            if (!File.Exists(img))
            {
                texPalette = null;
                return;
            }

            texPalette = ImageHelper.LoadTexture(img);
            // Level 0 holds the image's full size, which DrawPaletteRect uses to scale the sprite.
            surfaceDescription = texPalette.GetLevelDescription(0);
        }

        public override void Render(WorldWind.DrawArgs drawArgs)
        {
            if (Visible)
            {
                DrawPaletteRect(drawArgs);
            }

            base.Render(drawArgs);
        }

        private void DrawPaletteRect(DrawArgs drawArgs)
        {
            Point p = AbsoluteLocation;
            // The bar spans the middle 90% of the width starting 5% in, from 3 pixels below the
            // top to 18 pixels above the bottom, leaving a 15-pixel label row. For a 200x60
            // widget, w is 180 starting 10 pixels in, and h is 42.
            int leftX = (int)(ClientSize.Width * 0.05) + p.X;
            int topY = p.Y + 3;
            int w = (int)(ClientSize.Width * 0.9);
            int h = ClientSize.Height - 15 - 3;

            if (texPalette == null)
            {
                drawArgs.defaultDrawingFont.DrawText(null,
                    "Image not found",
                    new Rectangle(leftX, topY, w, 50),
                    DrawTextFormat.Center,
                    Color.White.ToArgb());
                return;
            }

            drawArgs.device.SetTexture(0, texPalette);
            // Depth testing is switched off so the legend is not hidden behind the scene; it is
            // not turned back on here.
            drawArgs.device.RenderState.ZBufferEnable = false;

            Point p1 = new Point(leftX, topY);
            Point p2 = new Point(leftX + w, topY);
            Point p3 = new Point(leftX, topY + h);
            Point p4 = new Point(leftX + w, topY + h);

            // When the bar is 10 pixels or smaller on either side, neither the bar nor the label
            // updates are drawn.
            if (h > 10 && w > 10)
            {
                if (sprite == null)
                {
                    sprite = new Sprite(drawArgs.device);
                }

                sprite.Begin(SpriteFlags.AlphaBlend);

                //Compute the ratios between what is going to be drawn and the original
                //image dimensions:
                float x = (float)(p2.X - p1.X) / (float)surfaceDescription.Width;
                // Scale factors fit the texture to the bar; for example, a 256-pixel-wide image on
                // a 180-pixel bar scales by about 0.70.
                float y = (float)(p4.Y - p2.Y) / (float)surfaceDescription.Height;
                sprite.Transform = Matrix.Scaling(x, y, 0);

                //now the matrix is transformed by the translation submatrix:
                //Think of the matrix as the place, and the Z axis as the point of view
                sprite.Transform *= Matrix.Translation(0.5f * (p1.X + p2.X), 0.5f * (p2.Y + p3.Y), 0);

                // The texture is drawn around its own centre, so after scaling, the translation to
                // the bar's midpoint lays it exactly over the bar.
                sprite.Draw(texPalette, new Vector3(surfaceDescription.Width / 2, surfaceDescription.Height / 2, 0.0f), Vector3.Empty, Color.FromArgb(255, 255, 255, 255).ToArgb());

                sprite.Transform = Matrix.Identity;

                sprite.End();

                min.Text = this.palette.range.Min.ToString("F2");
                // Label positions are relative to the widget, so the absolute origin p is
                // subtracted back out. max is right-aligned by measuring its text width.
                min.ClientLocation = new Point(leftX - p.X, topY + h - p.Y);
                min.ClientSize = new Size(w, 15);

                max.Text = palette.range.Max.ToString("F2");
                Rectangle r = drawArgs.defaultDrawingFont.MeasureString(null, max.Text, DrawTextFormat.Right, 0);
                max.ClientLocation = new Point(leftX + w - r.Width - p.X, topY + h - p.Y);
                max.ClientSize = new Size(r.Width, 15);

                // The midpoint text is drawn directly each frame rather than through a child
                // label; for a range of 0 to 10 it shows 5.00.
                double avg = (palette.range.Min + palette.range.Max) * 0.5;

                drawArgs.defaultDrawingFont.DrawText(null,
                    avg.ToString("F2"),
                    new Rectangle(leftX, topY + h, w, 15),
                    DrawTextFormat.Center,
                    Color.White.ToArgb());
            }

        }



        private PaletteDescriptionChangeHandler paletteDescriptionChanged;
        public event PaletteDescriptionChangeHandler PaletteDescriptionChangeEvent
        {
            // Synchronized accessors lock the widget while subscribers are added or removed.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                paletteDescriptionChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                paletteDescriptionChanged -= value;
            }
        }

        public override void Dispose()
        {
            if (texPalette != null)
            {
                texPalette.Dispose();
            }
            if (sprite != null)
            {
                sprite.Dispose();
            }

            base.Dispose();
        }
    }
}
