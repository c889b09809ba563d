/*
 * Keeps a list of PushPin objects and draws them all with one shared sprite texture, then tracks
 * which pin is under the mouse. Initialize loads the texture from the plugin directory, records
 * its size, creates the sprite and initializes every pin already in the list. Pins added after
 * that are initialized at once by Add. Update calls Initialize lazily on the first frame, and
 * Render projects each pin, draws those in front of the far plane, moves the hover selection and
 * draws the selected pin's text. Dispose releases pins, texture and sprite and clears the flag, so
 * a later Update rebuilds them.
 */
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using WorldWind;
using WorldWind.Renderable;

namespace VisualEsse
{
    /// <summary>
    /// Represents an object that holds a collection of PushPins.
    /// </summary>
    public class PushPinLayer : RenderableObject
    {
        /// <summary>
        /// Pins in draw and hit-test order; DisposePushpins empties it.
        /// </summary>
        protected List<PushPin> pushPins = new List<PushPin>();
        protected string pluginDirectory;
        protected Size spriteSize;
        protected Texture spriteTexture;
        protected Rectangle textureRect;
        protected Sprite sprite;
        /// <summary>
        /// Each pin is passed to it right after pp.Initialize(this), both in InitializePushpins and
        /// in Add.
        /// </summary>
        protected AsyncInitializer initializer = new AsyncInitializer();

        /// <summary>
        /// Resolved against pluginDirectory when Initialize loads the texture.
        /// </summary>
        private string bitmapPath = "pushpin.png";
        /// <summary>
        /// The pin under the mouse, or null; it is kept across frames so OnMouseEnter and
        /// OnMouseLeave fire once per hover rather than every frame.
        /// </summary>
        private PushPin selected;
        private Dictionary<object, Color> connections =
            new Dictionary<object, Color>();

        /// <summary>
        /// Constructs a new <see cref="PushPinLayer"/> instance.
        /// </summary>
        /// <param name="name">The name of the layer as it will appear in the Layers Manager.</param>
        /// <param name="world">The <see cref="World"/> it is associated with.</param>
        public PushPinLayer( string name, string pluginDirectory, World world )
            : base( name, world )
        {
            this.pluginDirectory = pluginDirectory;
        }

        /// <summary>
        /// Adds the tag or overwrites its colour, so a tag keeps only its latest colour; a null tag
        /// makes Dictionary throw ArgumentNullException.
        /// </summary>
        public void ConnectPushPins( object tag, Color color )
        {
            if ( connections.ContainsKey( tag ) )
            {
                connections[tag] = color;
            }
            else
            {
                connections.Add( tag, color );
            }
        }

        /// <summary>
        /// Disconnecting a tag that was never connected does nothing.
        /// </summary>
        public void DisconnectPushPins( object tag )
        {
            if ( connections.ContainsKey( tag ) )
            {
                connections.Remove( tag );
            }
        }

        public override void Initialize( DrawArgs drawArgs )
        {
            // Width and height 0 take the size from the file, with one mip level, the managed pool
            // and box filtering.
            spriteTexture = TextureLoader.FromFile( drawArgs.device,
                Path.Combine( pluginDirectory, bitmapPath ),
                0, 0, 1, 0, Format.Unknown,
                Pool.Managed, Filter.Box, Filter.Box, 0 );

            // Only the level-0 description is needed, so the surface is released as soon as the
            // size is read.
            using ( Surface s = spriteTexture.GetSurfaceLevel( 0 ) )
            {
                SurfaceDescription desc = s.Description;
                spriteSize = new Size( desc.Width, desc.Height );
                textureRect = new Rectangle(
                    new Point( 0, 0 ), spriteSize );
            }

            sprite = new Sprite( drawArgs.device );

            // Pins are initialized only after the texture, its size and the sprite are in place.
            InitializePushpins();

            // Until this is set, Render draws nothing and Update keeps calling Initialize.
            isInitialized = true;
        }

        protected void InitializePushpins()
        {
            foreach ( PushPin pp in pushPins )
            {
                pp.Initialize( this );
                initializer.Initialize( pp );
            }
        }

        /// <summary>
        /// The finally block empties the list even if a pin's Dispose throws; the exception still
        /// propagates, and pins after the failing one are not disposed.
        /// </summary>
        protected void DisposePushpins()
        {
            try
            {
                foreach ( PushPin pp in pushPins )
                {
                    pp.Dispose();
                }
            }
            finally
            {
                pushPins.Clear();
            }
        }

        /// <summary>
        /// Before the layer is initialized the pin only joins the list and is set up later by
        /// InitializePushpins. There is no duplicate check, so a pin added twice is drawn twice.
        /// </summary>
        public void Add( PushPin pp )
        {
            pushPins.Add( pp );

            if ( isInitialized )
            {
                pp.Initialize( this );
                initializer.Initialize( pp );
            }
        }

        public override void Dispose()
        {
            // On a layer that was never initialized this does nothing, and pins already in the
            // list are left alone.
            if ( isInitialized )
            {
                DisposePushpins();

                if ( spriteTexture != null )
                {
                    spriteTexture.Dispose();
                }
                if ( sprite != null )
                {
                    sprite.Dispose();
                }

                // With the flag cleared, the next Update reloads the texture and sprite, but the
                // pin list is now empty.
                isInitialized = false;
            }
        }

        public override void Render( DrawArgs drawArgs )
        {
            if ( !isInitialized )
            {
                return;
            }

            // Alpha blending lets the transparent parts of the texture show the globe underneath.
            sprite.Begin( SpriteFlags.AlphaBlend );

            // draw the pushpins below the mouse pointer
            foreach ( PushPin pp in pushPins )
            {
                // Refreshes ProjectedPosition from the current camera before it is tested and
                // drawn.
                pp.Project( drawArgs );

                // A projected depth of 1 or more lies at or past the far plane, so the pin is not
                // drawn.
                if ( pp.ProjectedPosition.Z >= 1 )
                {
                    continue;
                }

                sprite.Transform = Matrix.Transformation2D(
                    new Vector2( 0, 0 ),
                    0,
                    new Vector2( 1, 1 ),
                    new Vector2( 0, 0 ),
                    0,
                    pp.ProjectedPosition2D +
                    new Vector2( spriteSize.Width / 2, spriteSize.Height / 2 ) );

                // The sprite's centre is its bottom-right corner (Width, Height), and the
                // transform maps it to the projected point plus half the size, so the image is
                // centred on the pin. Example: a 32×32 sprite at (100, 200) maps the corner to
                // (116, 216) and spans from (84, 184). White leaves the texture untinted.
                sprite.Draw( spriteTexture, new Vector3( spriteSize.Width,
                    spriteSize.Height, 0 ), new Vector3( 0, 0, 0 ),
                    Color.White.ToArgb() );
            }

            // The sprite batch is closed before the selected pin draws its text, so the text
            // appears over every sprite.
            sprite.End();

            // release previously selected pin
            if ( selected != null && !selected.IsMouseInRect(
                drawArgs, spriteSize ) )
            {
                // Leave is sent only when the pointer has actually moved off the pin.
                selected.OnMouseLeave();
                selected = null;
            }

            // if no pin is selected, find a new one
            if ( selected == null )
            {
                // The loop does not stop at the first hit. When several pins' rectangles contain
                // the mouse, each of them gets OnMouseEnter, and the last one in the list stays
                // selected.
                foreach ( PushPin pp in pushPins )
                {
                    if ( pp.IsMouseInRect( drawArgs, spriteSize ) )
                    {
                        selected = pp;
                        pp.OnMouseEnter();
                    }
                }
            }

            // draw selected's text if it's visible.
            if ( selected != null && selected.IsTextVisible )
            {
                selected.RenderText( drawArgs );
            }
        }

        public override void Update( DrawArgs drawArgs )
        {
            if ( !isInitialized )
            {
                // Initialization waits for the first Update, when a device is available in
                // drawArgs.
                Initialize( drawArgs );
            }
        }

        public override bool PerformSelectionAction( DrawArgs drawArgs )
        {
            // Returning false means this layer never claims a selection click.
            return false;
        }

        public string PluginDirectory
        {
            get { return pluginDirectory; }
        }

        /// <summary>
        /// Empty until Initialize has read the texture size.
        /// </summary>
        public Size SpriteSize
        {
            get { return spriteSize; }
        }
    }
}
