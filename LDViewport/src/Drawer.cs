using System;
using System.Drawing;
using System.IO;
using Silk.NET.OpenGL;
using StbImageSharp;

namespace LDViewport
{
    public partial class Drawer
    {
        // ----------------------- VARIABLES DECLARATION -----------------------
        
        public GL? GLOrNull = null;
        
        // Viewport dimensions and stack tracking
        private int _viewportWidth = 0;
        private int _viewportHeight = 0;
        /// <summary>
        /// One saved level for BeginTextureMode and EndTextureMode.
        /// </summary>
        private int _previousViewportWidth = 0;
        private int _previousViewportHeight = 0;
        private uint _previousFramebuffer = 0;

        // Default texture, text rendering state
        public Texture DefaultTexture; 
        public Font DefaultFont = new(); 
        /// <summary>
        /// UploadMesh puts position, texcoord, normal and color at these same locations, 0 to 3.
        /// </summary>
        private const int RL_DEFAULT_SHADER_ATTRIB_LOCATION_POSITION = 0;
        private const int RL_DEFAULT_SHADER_ATTRIB_LOCATION_TEXCOORD = 1;
        private const int RL_DEFAULT_SHADER_ATTRIB_LOCATION_NORMAL = 2;
        private const int RL_DEFAULT_SHADER_ATTRIB_LOCATION_COLOR = 3;
        private const int RL_DEFAULT_SHADER_ATTRIB_LOCATION_TANGENT = 4;
        private const int RL_DEFAULT_SHADER_ATTRIB_LOCATION_TEXCOORD2 = 5;
        private const int SHADER_ATTRIB_VEC2 = 2;
        private const int SHADER_ATTRIB_VEC3 = 3;
        
        // Constants and properties
        private const float DEG2RAD = 0.017453292f;
        public double CurrentFPS { get; set; } = 0.0;

        // Camera culling
        private const double DEFAULT_NEAR_CULL_DISTANCE = 0.01;
        private const double DEFAULT_FAR_CULL_DISTANCE = 1000.0;

        // Stereonet polyline line width in pixels
        public const float StereonetPolylineLineWidthPixels = 6f;

        // Input and tween management
        public InputManager InputManager = new();
        public TweenManager TweenManager = new();

        // ----------------------- INITIALIZATION -----------------------
        public static Drawer CreateMock() {
            // Leaves GLOrNull null and skips rlgl setup. Methods that check GLOrNull return early,
            // but the others still call rlgl.
            return new Drawer();
        }

        /// <summary>
        /// rlgl is initialised before the viewport and default texture are set up, because both go
        /// through it.
        /// </summary>
        public static Drawer Create(GL gl, int viewportWidth, int viewportHeight)
        {
            var drawer = new Drawer
            {
                GLOrNull = gl,
                _viewportWidth = viewportWidth,
                _viewportHeight = viewportHeight
            };

            // Initialize rlgl
            RLGL2.rlglInit(gl, viewportWidth, viewportHeight);
            
            // Setup initial viewport
            drawer.SetupViewport(viewportWidth, viewportHeight);
            
            // Create default texture
            drawer.InitializeDefaultTexture();
            
            // Load default font from the system fonts folder
            try
            {
                // System font paths. If both loads throw, DefaultFont keeps its initial instance.
                drawer.DefaultFont = drawer.LoadFont("C:\\Windows\\Fonts\\consola.ttf", 20);
            }
            catch
            {
                // Fallback to another system font
                try {
                    drawer.DefaultFont = drawer.LoadFont("C:\\Windows\\Fonts\\cour.ttf", 20);
                }
                catch { /* If all else fails, we keep the empty default font */ }
            }

            return drawer;
        }
        
        // ----------------------- RESOURCE HANDLING -----------------------
        
        public Image LoadImage(string path)
        {
            // The flip flag is global in StbImageSharp, so it is set on every load. With 0, rows
            // stay in file order, top row first.
            StbImage.stbi_set_flip_vertically_on_load(0);
            // File.OpenRead throws when the path is missing, and LoadTexture does not catch it.
            using var stream = File.OpenRead(path);
            // Every image is expanded to four channels, so Format is always RGBA and Data holds
            // Width * Height * 4 bytes.
            var result = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);

            return new Image
            {
                Data   = result.Data,          
                Width  = result.Width,
                Height = result.Height,
                Format = (int)PixelFormat.RGBA
            };
        }

        
        /// <summary>
        /// Captures the current contents of a Texture (or RenderTexture) and writes it to an Image.
        /// </summary>
        public Image LoadImageFromTexture(Texture texture)
        {
            Image image = default;
            
            // Check if texture is valid
            if (texture.Id == 0)
            {
                // A zero id returns the default image with no data and zero size.
                return image; // Return empty image
            }

            // Read the texture pixels using rlgl's rlReadTexturePixels
            byte[] pixels = RLGL2.rlReadTexturePixels(texture.Id, texture.Width, texture.Height, (int)PixelFormat.RGBA);
            // A null readback also leaves the image empty, so callers should check Data or Width.
            if (pixels != null)
            {
                image.Data = pixels;
                image.Width = texture.Width;
                image.Height = texture.Height;
                image.Format = (int)PixelFormat.RGBA;
            }

            return image;
        }
        
         /// <summary>
         /// Reads a single pixel from a RenderTexture (which is bound as a framebuffer).
         /// </summary>
         /// <param name="rt">The RenderTexture to read from.</param>
         /// <param name="x">X coordinate of the pixel (0..rt.Width-1).</param>
         /// <param name="y">Y coordinate of the pixel (0..rt.Height-1).</param>
         /// <returns>A System.Drawing.Color (R,G,B,A).</returns>
         public Color ReadRenderTexturePixel(RenderTexture rt, int x, int y)
         {
             // We'll return transparent if anything isn't valid
             if (GLOrNull == null || rt.Id == 0 || rt.Texture.Width <= 0 || rt.Texture.Height <= 0)
                 return Color.FromArgb(0, 0, 0, 0);

             // 1) Flush pending batch draws
             RLGL2.rlDrawRenderBatchActive();

             // 2) Save old framebuffer
             uint oldFBO = RLGL2.rlGetActiveFramebuffer();

             // 3) Bind our render texture
             int w = rt.Texture.Width;
             // The batch was flushed above so draws queued for this target are in it before the
             // read. Afterwards the window viewport and ortho matrices are rebuilt from
             // _viewportWidth/_viewportHeight, which resets both matrices.
             int h = rt.Texture.Height;

             // Clamp x,y
             if (x < 0) x = 0;
             else if (x > w - 1) x = w - 1;
             // Out-of-range coordinates are clamped to the edge, never rejected: x -5 reads column
             // 0, and x 900 on a 512-wide target reads column 511.
             if (y < 0) y = 0;
             else if (y > h - 1) y = h - 1;

             // Enable the render texture as the active framebuffer
             RLGL2.rlEnableFramebuffer(rt.Id);

             // Set viewport & remember width/height for rlgl
             RLGL2.rlViewport(0, 0, w, h);
             RLGL2.rlSetFramebufferWidth(w);
             RLGL2.rlSetFramebufferHeight(h);

             // 4) Read single pixel
             RLGL2.rlReadFramebufferPixelRGBA(
                 x, y,
                 out byte r,
                 out byte g,
                 out byte b,
                 out byte a
             );

             // 5) Re-bind the old framebuffer
             RLGL2.rlEnableFramebuffer(oldFBO);

             // 6) Restore the window's viewport & RLGL's known size
             SetupViewport(_viewportWidth, _viewportHeight);

             // 7) Return as a System.Drawing.Color
             return Color.FromArgb(a, r, g, b);
         }

        
        public Texture LoadTextureFromImage(Image image)
        {
            Texture texture = new Texture();
            // A zero-sized image gets id 0, which DrawTexturePro treats as nothing to draw.
            if (image.Width == 0 || image.Height == 0)
            {
                texture.Id = 0;
                texture.Width = 0;
                texture.Height = 0;
            }
            else
            {
                texture.Id = RLGL2.rlLoadTexture(image.Data, image.Width, image.Height, image.Format, 1);
            }
            texture.Width = image.Width;
            texture.Height = image.Height;
            return texture;
        }

        public Texture LoadTexture(string path)
        {
            Texture texture = new Texture();
            Image image = LoadImage(path);
            // Stays an empty texture with id 0 if the decoder returned no data.
            if (image.Data != null)
            {
                texture = LoadTextureFromImage(image);
                // ImagePtr or byte array is not freed here
                // because StbImageSharp uses managed arrays. 
                // No additional unload step is needed, so no memory leaks.
            }
            return texture;
        }

        /// <summary>
        /// If the framebuffer cannot be created, the target comes back with Id 0 and no
        /// attachments. Callers should check Id before drawing into it.
        /// </summary>
        public RenderTexture LoadRenderTexture(int width, int height)
        {
            RenderTexture target = new RenderTexture();
            target.Id = RLGL2.rlLoadFramebuffer();

            if (target.Id > 0)
            {
                // The framebuffer stays bound while its attachments are created and attached, and
                // is unbound at the end.
                RLGL2.rlEnableFramebuffer(target.Id);

            
                // 1) Create color texture
                target.Texture.Id = RLGL2.rlLoadTexture(
                    null, 
                    width, 
                    height, 
                    (int)PixelFormat.RGBA, 
                    1
                );
                target.Texture.Width  = width;
                target.Texture.Height = height;

                // 2) Create the depth buffer
                target.Depth.Id = RLGL2.rlLoadTextureDepth(width, height, true);
                // The depth attachment is a renderbuffer, not a texture. UnloadRenderTexture
                // deletes it with DeleteRenderbuffer, so the two must change together.
                target.Depth.Width  = width;
                target.Depth.Height = height;

                // 3) Attach
                RLGL2.rlFramebufferAttach(
                    target.Id,
                    target.Texture.Id,
                    0,   // RL_ATTACHMENT_COLOR_CHANNEL0
                    100, // RL_ATTACHMENT_TEXTURE2D
                    0    // mip level
                );

                RLGL2.rlFramebufferAttach(
                    target.Id,
                    target.Depth.Id,
                    100, // RL_ATTACHMENT_DEPTH
                    200, // RL_ATTACHMENT_RENDERBUFFER
                    0
                );
                
                RLGL2.rlDisableFramebuffer();
            }
            
            return target;
        }
        
        /// <summary>
        /// Does nothing when Id is 0, so a failed LoadRenderTexture result can be passed in. The
        /// depth renderbuffer is deleted directly through GL, and that step is skipped on a mock
        /// drawer.
        /// </summary>
        public void UnloadRenderTexture(RenderTexture target)
        {
            if (target.Id > 0)
            {
                // Delete the color texture if it exists
                if (target.Texture.Id > 0)
                {
                    RLGL2.rlUnloadTexture(target.Texture.Id);
                }

                // Delete the depth buffer if it exists
                if (target.Depth.Id > 0)
                {
                    // The depth attachment is a renderbuffer
                    GLOrNull?.DeleteRenderbuffer(target.Depth.Id);
                }

                // Finally, unload the FBO
                RLGL2.rlUnloadFramebuffer(target.Id);
                
                Console.WriteLine($"FBO: [ID {target.Id}] Unloaded render texture");
            }
        }

        /// <summary>
        /// Only one level of viewport and framebuffer state is saved, so texture modes cannot nest.
        /// A second BeginTextureMode before EndTextureMode overwrites the saved window state. The
        /// target's texture size becomes _viewportWidth/_viewportHeight, so Begin2D and Begin3D
        /// inside it use the texture's size and aspect ratio.
        /// </summary>
        public void BeginTextureMode(RenderTexture target)
        {
            if (GLOrNull == null) return;
            
            // Queued geometry belongs to the previous target and must be drawn before the
            // framebuffer switches.
            RLGL2.rlDrawRenderBatchActive();
            
            // Save current viewport state
            _previousViewportWidth = _viewportWidth;
            _previousViewportHeight = _viewportHeight;
            _previousFramebuffer = RLGL2.rlGetActiveFramebuffer();
            
            // Setup new viewport for render texture
            RLGL2.rlEnableFramebuffer(target.Id);
            RLGL2.rlViewport(0, 0, target.Texture.Width, target.Texture.Height);
            RLGL2.rlSetFramebufferWidth(target.Texture.Width);
            RLGL2.rlSetFramebufferHeight(target.Texture.Height);
            
            // Setup projection matrix for render texture
            RLGL2.rlMatrixMode((int)MatrixMode.Projection);
            RLGL2.rlLoadIdentity();
            // Top is 0 and bottom is the height, so y grows downward as in window coordinates.
            RLGL2.rlOrtho(
                0, target.Texture.Width,
                target.Texture.Height, 0,
                0, 1
            );
            
            RLGL2.rlMatrixMode((int)MatrixMode.ModelView);
            RLGL2.rlLoadIdentity();
            
            // Set only after the previous size was saved above; Begin2D and Begin3D read these
            // fields.
            _viewportWidth = target.Texture.Width;
            _viewportHeight = target.Texture.Height;
        }

        /// <summary>
        /// Pairs with BeginTextureMode. It flushes first so batched draws land in the render
        /// texture, then rebinds the saved framebuffer.
        /// </summary>
        public void EndTextureMode()
        {
            if (GLOrNull == null) return;
            RLGL2.rlDrawRenderBatchActive();
            
            // Restore previous framebuffer
            RLGL2.rlEnableFramebuffer(_previousFramebuffer);
            // SetupViewport also resets the projection and modelview, so any transform set inside
            // texture mode is dropped here.
            SetupViewport(_previousViewportWidth, _previousViewportHeight);
            
            _viewportWidth = _previousViewportWidth;
            _viewportHeight = _previousViewportHeight;
        }

        public void DrawTexture(Texture texture, int posX, int posY, Color tint)
        {
            DrawTextureEx(texture, new Vector2(posX, posY), 0.0f, 1.0f, tint);
        }

        public void DrawTextureV(Texture texture, Vector2 position, Color tint)
        {
            DrawTextureEx(texture, position, 0.0f, 1.0f, tint);
        }

        public void DrawTextureEx(Texture texture, Vector2 position, float rotation, float scale, Color tint)
        {
            var source = new Rectangle
            {
                X = 0, Y = 0,
                Width = texture.Width,
                Height = texture.Height
            };
            var dest = new Rectangle
            {
                X = position.X, Y = position.Y,
                Width = texture.Width * scale,
                Height = texture.Height * scale
            };
            var origin = new Vector2(0.0f, 0.0f);

            DrawTexturePro(texture, source, dest, origin, rotation, tint);
        }

        public void DrawTextureRec(Texture texture, Rectangle source, Vector2 position, Color tint)
        {
            var dest = new Rectangle
            {
                X = position.X,
                Y = position.Y,
                Width = Math.Abs(source.Width),
                Height = Math.Abs(source.Height)
            };
            var origin = new Vector2(0.0f, 0.0f);

            DrawTexturePro(texture, source, dest, origin, 0.0f, tint);
        }

        /// <summary>
        /// Source is in texture pixels and dest in drawing units. A negative source width or height
        /// mirrors the image. A negative dest width or height is only made positive and does not
        /// mirror. Rotation is in degrees about (dest.X, dest.Y), and origin is the pivot's offset
        /// inside dest.
        /// </summary>
        public void DrawTexturePro(Texture texture, Rectangle source, Rectangle dest, 
            Vector2 origin, float rotation, Color tint)
        {
            if (texture.Id == 0) return;

            float width = texture.Width;
            float height = texture.Height;

            bool flipX = false;
            bool flipY = false;

            // Handle negative source dims
            if (source.Width < 0) {
                flipX = true;
                source.Width *= -1.0f;
            }
            if (source.Height < 0) {
                flipY = true;
                source.Y += source.Height; 
                source.Height *= -1.0f;
            }
            // Handle negative dest dims
            if (dest.Width < 0) {
                dest.Width *= -1.0f;
            }
            if (dest.Height < 0) {
                dest.Height *= -1.0f;
            }

            Vector2 topLeft, topRight, bottomLeft, bottomRight;
            // No rotation path
            if (rotation == 0.0f)
            {
                // Without rotation the pivot only shifts the quad: dest (100, 50) with origin (16,
                // 16) puts the top-left at (84, 34).
                float x = dest.X - origin.X;
                float y = dest.Y - origin.Y;

                topLeft = new Vector2(x,           y);
                topRight = new Vector2(x + dest.Width, y);
                bottomLeft = new Vector2(x,           y + dest.Height);
                bottomRight = new Vector2(x + dest.Width, y + dest.Height);
            }
            else
            {
                float sinRot = (float)Math.Sin(rotation * Math.PI / 180.0);
                float cosRot = (float)Math.Cos(rotation * Math.PI / 180.0);

                // Corners are rotated in pivot-relative space and then placed at dest.X, dest.Y,
                // so the pivot stays at dest's position. Example: origin (w/2, h/2) spins the quad
                // about its center.
                float tx = dest.X;
                float ty = dest.Y;
                float localX = -origin.X;
                float localY = -origin.Y;

                // top-left
                topLeft.X = tx + localX * cosRot - localY * sinRot;
                topLeft.Y = ty + localX * sinRot + localY * cosRot;

                // top-right
                topRight.X = tx + (localX + dest.Width) * cosRot - localY * sinRot;
                topRight.Y = ty + (localX + dest.Width) * sinRot + localY * cosRot;

                // bottom-left
                bottomLeft.X = tx + localX * cosRot - (localY + dest.Height) * sinRot;
                bottomLeft.Y = ty + localX * sinRot + (localY + dest.Height) * cosRot;

                // bottom-right
                bottomRight.X = tx + (localX + dest.Width) * cosRot - (localY + dest.Height) * sinRot;
                bottomRight.Y = ty + (localX + dest.Width) * sinRot + (localY + dest.Height) * cosRot;
            }
            
            // Now draw
            RLGL2.rlSetTexture(texture.Id);
            RLGL2.rlBegin((int)DrawMode.Quads);
            RLGL2.rlColor4ub(tint.R, tint.G, tint.B, tint.A);
            // A fixed +Z normal is sent because the quad lies in the XY plane.
            RLGL2.rlNormal3f(0, 0, 1); 

            // UV coords
            float fTopLeftX     = source.X / width;
            // UVs are the pixel rectangle divided by the texture size. Example: source X 16 and
            // width 16 on a 64-pixel-wide texture give U from 0.25 to 0.5.
            float fTopLeftY     = source.Y / height;
            float fBottomRightX = (source.X + source.Width)  / width;
            float fBottomRightY = (source.Y + source.Height) / height;

            // flips
            if (flipX) {
                // Mirroring swaps the UV edges rather than the vertex positions, so the quad stays
                // in place.
                float tmp = fTopLeftX;
                fTopLeftX     = fBottomRightX;
                fBottomRightX = tmp;
            }
            if (flipY) {
                float tmp = fTopLeftY;
                fTopLeftY     = fBottomRightY;
                fBottomRightY = tmp;
            }

            // topLeft
            RLGL2.rlTexCoord2f(fTopLeftX, fTopLeftY);
            RLGL2.rlVertex2f(topLeft.X, topLeft.Y);
            // bottomLeft
            RLGL2.rlTexCoord2f(fTopLeftX, fBottomRightY);
            RLGL2.rlVertex2f(bottomLeft.X, bottomLeft.Y);
            // bottomRight
            RLGL2.rlTexCoord2f(fBottomRightX, fBottomRightY);
            RLGL2.rlVertex2f(bottomRight.X, bottomRight.Y);
            // topRight
            RLGL2.rlTexCoord2f(fBottomRightX, fTopLeftY);
            RLGL2.rlVertex2f(topRight.X, topRight.Y);

            RLGL2.rlEnd();
            RLGL2.rlSetTexture(0);
        }

        public void DrawRenderTexture(RenderTexture renderTexture, 
            int posX, int posY, Color tint)
        {
            // OpenGL render targets store rows bottom-up, so a negative source height is passed to
            // draw the image upright.
            var source = new Rectangle
            {
                X = 0,
                Y = renderTexture.Texture.Height,
                Width = renderTexture.Texture.Width,
                Height = -renderTexture.Texture.Height
            };
            var dest = new Rectangle
            {
                X = posX,
                Y = posY,
                Width = renderTexture.Texture.Width,
                Height = renderTexture.Texture.Height
            };
            var origin = new Vector2(0.0f, 0.0f);

            DrawTexturePro(renderTexture.Texture, source, dest, origin, 0.0f, tint);
        }

        public void RenderViewportTexture(ViewportTexture viewportTexture, Color tint)
        {
            // Same bottom-up flip as DrawRenderTexture.
            var source = new Rectangle
            {
                X = 0,
                Y = viewportTexture.RenderTexture.Texture.Height,
                Width = viewportTexture.RenderTexture.Texture.Width,
                Height = -viewportTexture.RenderTexture.Texture.Height
            };
            // Position and scaled size are truncated to whole units before drawing.
            var dest = new Rectangle
            {
                X = (int)viewportTexture.Position.X,
                Y = (int)viewportTexture.Position.Y,
                Width = (int)viewportTexture.GetScaledWidth(),
                Height = (int)viewportTexture.GetScaledHeight()
            };
            var origin = new Vector2(0.0f, 0.0f);
            
            DrawTexturePro(
                viewportTexture.RenderTexture.Texture,
                source,
                dest,
                origin,
                0.0f,
                tint
            );
        }
        
        /// <summary>
        /// Uploads straight through GL without rlgl, so data must hold width * height * 4 bytes of
        /// RGBA. Returns 0 on a mock drawer. The new texture is left bound on return.
        /// </summary>
        private unsafe uint CreateFontTexture(byte[] data, int width, int height)
        {
            if (GLOrNull == null) return 0;
            var gl = GLOrNull;
            uint texId = gl.GenTexture();
            gl.BindTexture(TextureTarget.Texture2D, texId);
            fixed(byte* ptr = data)
            {
                gl.TexImage2D(
                    TextureTarget.Texture2D,
                    0,
                    InternalFormat.Rgba8, // format
                    (uint)width,
                    (uint)height,
                    0,
                    Silk.NET.OpenGL.PixelFormat.Rgba,
                    PixelType.UnsignedByte,
                    ptr
                );
            }

        // Set some texture parameters
            gl.TexParameter(TextureTarget.Texture2D,
                TextureParameterName.TextureMinFilter,
                (int)GLEnum.Linear);
            // Linear filtering smooths scaled glyphs. Clamp-to-edge keeps glyphs at the atlas
            // border from sampling the opposite edge.
            gl.TexParameter(TextureTarget.Texture2D,
                TextureParameterName.TextureMagFilter,
                (int)GLEnum.Linear);
            gl.TexParameter(TextureTarget.Texture2D,
                TextureParameterName.TextureWrapS,
                (int)GLEnum.ClampToEdge);
            gl.TexParameter(TextureTarget.Texture2D,
                TextureParameterName.TextureWrapT,
                (int)GLEnum.ClampToEdge);

            return texId;
        }
        
        // ----------------------- INTERNAL HELPER FUNCTIONS -----------------------

        private void SetupViewport(int width, int height)
        {
            // 1) Set the rlgl viewport
            RLGL2.rlViewport(0, 0, width, height);

            // 2) Let rlgl know the current framebuffer (window) size
            RLGL2.rlSetFramebufferWidth(width);
            // rlgl keeps its own record of the target size, and it must match the viewport just
            // set.
            RLGL2.rlSetFramebufferHeight(height);
            
            // 2.2) Set the projection matrix to that ortho:
            RLGL2.rlMatrixMode((int)MatrixMode.Projection);
            RLGL2.rlLoadIdentity();
            RLGL2.rlOrtho(
                0,
                width,
                height,
                0,
                0,
                1
            );

            // 2.3) Switch back to modelview
            RLGL2.rlMatrixMode((int)MatrixMode.ModelView);
            // The modelview is reset too, so any transform in progress is dropped.
            RLGL2.rlLoadIdentity();
        }
        
        // ----------------------- PUBLIC API -----------------------

        public void UpdateViewportSize(int width, int height)
        {
            // Stored first because Begin2D and Begin3D read these fields later; SetupViewport
            // alone does not update them.
            _viewportWidth = width;
            _viewportHeight = height;
            SetupViewport(width, height);
        }

        public void ClearBackground(Color color)
        {
            RLGL2.rlClearColor(color.R, color.G, color.B, color.A);
            RLGL2.rlClearScreenBuffers();
        }

        /// <summary>
        /// Uses near -1 and far 1 through CreateOrthoMatrix, while SetupViewport uses 0 and 1; both
        /// keep y pointing down.
        /// </summary>
        public void Begin2D()
        {
            // Flushed so queued geometry is drawn with the matrices it was queued under before
            // they are replaced.
            RLGL2.rlDrawRenderBatchActive();
            
            // Setup orthographic projection
            RLGL2.rlSetMatrixProjection(CreateOrthoMatrix(_viewportWidth, _viewportHeight));
            RLGL2.rlSetMatrixModelview(Utils.MatrixIdentity());
        }

        public void DrawRect(float x, float y, float width, float height, Color color,
            DrawMode drawMode = DrawMode.Filled)
        {
            // Any drawMode other than Filled draws the outline.
            if (drawMode == DrawMode.Filled)
            {
                // rlgl's default texture is bound so the quad's color comes from the tint alone.
                RLGL2.rlSetTexture(RLGL2.rlGetTextureIdDefault());
                RLGL2.rlBegin((int)DrawMode.Quads);
                RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);
                RLGL2.rlNormal3f(0, 0, 1);
                RLGL2.rlVertex2f(x, y);                    // Top-left
                RLGL2.rlVertex2f(x, y + height);           // Bottom-left
                RLGL2.rlVertex2f(x + width, y + height);   // Bottom-right
                RLGL2.rlVertex2f(x + width, y);            // Top-right
                RLGL2.rlEnd();
            }
            else
            {
                DrawRectOutline(x, y, width, height, color);
            }
        }
        
        /// <summary>
        /// Same as the other overload but built from corners. Max below min gives a negative width
        /// or height, which still draws.
        /// </summary>
        public void DrawRect(Vector2 min, Vector2 max, DrawMode drawMode, Color color)
        {
            // Convert to axis/width/height
            float x = min.X;
            float y = min.Y;
            float width  = max.X - min.X;
            float height = max.Y - min.Y;

            if (drawMode == DrawMode.Filled)
            {
                float z = 0f; // 2D orthographic, Z is unused
                RLGL2.rlSetTexture(RLGL2.rlGetTextureIdDefault());
                RLGL2.rlBegin((int)DrawMode.Quads);
                RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);
                RLGL2.rlNormal3f(0, 0, 1);
                
                // Top-left
                RLGL2.rlVertex3f(x, y, z);
                // Bottom-left
                RLGL2.rlVertex3f(x, y + height, z);
                // Bottom-right
                RLGL2.rlVertex3f(x + width, y + height, z);
                // Top-right
                RLGL2.rlVertex3f(x + width, y, z);
                
                RLGL2.rlEnd();
            }
            else
            {
                DrawRectOutline(x, y, width, height, color);
            }
        }


        /// <summary>
        /// Lines mode takes vertex pairs, so each edge lists both ends: 8 vertices for 4 edges.
        /// </summary>
        private void DrawRectOutline(float x, float y, float width, float height, Color color)
        {
            float z = 0f; // 2D orthographic, Z is unused
            
            RLGL2.rlBegin((int)DrawMode.Lines);
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);

            // Top edge
            RLGL2.rlVertex3f(x, y, z);
            RLGL2.rlVertex3f(x + width, y, z);

            // Right edge
            RLGL2.rlVertex3f(x + width, y, z);
            RLGL2.rlVertex3f(x + width, y + height, z);

            // Bottom edge
            RLGL2.rlVertex3f(x + width, y + height, z);
            RLGL2.rlVertex3f(x, y + height, z);

            // Left edge
            RLGL2.rlVertex3f(x, y + height, z);
            RLGL2.rlVertex3f(x, y, z);

            RLGL2.rlEnd();
        }


        public void DrawCircle(float centerX, float centerY, float radius, Color color,
            int segments = 10, DrawMode drawMode = DrawMode.Filled)
        {
            // Fewer than 3 segments cannot enclose an area, so 0, 1 or 2 become 3.
            if (segments < 3) segments = 3; // minimum for a polygon
            
            float z = 0f; // 2D orthographic; depth=0 is fine
            
            if (drawMode == DrawMode.Filled)
            {
                // One triangle per segment fans out from the center, giving segments * 3 vertices.
                RLGL2.rlBegin((int)DrawMode.Triangles);
                RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);

                // For each segment, we create a triangle from the center:
                for (int i = 0; i < segments; i++)
                {
                    // Angles start at +X and step by 2π/segments, which runs clockwise on screen
                    // with y down. Example: 4 segments give points at 0°, 90°, 180° and 270°.
                    float angle0 = (float)(2.0 * Math.PI * i / segments);
                    float angle1 = (float)(2.0 * Math.PI * (i + 1) / segments);

                    float x0 = centerX + radius * (float)Math.Cos(angle0);
                    float y0 = centerY + radius * (float)Math.Sin(angle0);

                    float x1 = centerX + radius * (float)Math.Cos(angle1);
                    float y1 = centerY + radius * (float)Math.Sin(angle1);

                    // Triangle: (centerX, centerY), (x0,y0), (x1,y1)
                    RLGL2.rlVertex3f(centerX, centerY, z);
                    RLGL2.rlVertex3f(x0, y0, z);
                    RLGL2.rlVertex3f(x1, y1, z);
                }

                RLGL2.rlEnd();
            }
            else // DrawMode.Outline
            {
                RLGL2.rlBegin((int)DrawMode.Lines);
                RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);

                // For each segment, draw a line from one point on the circle to the next
                for (int i = 0; i < segments; i++)
                {
                    float angle0 = (float)(2.0 * Math.PI * i / segments);
                    float angle1 = (float)(2.0 * Math.PI * (i + 1) / segments);

                    float x0 = centerX + radius * (float)Math.Cos(angle0);
                    float y0 = centerY + radius * (float)Math.Sin(angle0);

                    float x1 = centerX + radius * (float)Math.Cos(angle1);
                    float y1 = centerY + radius * (float)Math.Sin(angle1);

                    RLGL2.rlVertex3f(x0, y0, z);
                    RLGL2.rlVertex3f(x1, y1, z);
                }

                RLGL2.rlEnd();
            }
        }
        
        public void DrawCircleAlternatingOutline(float centerX, float centerY, float radius, int segments, Color color1, Color color2)
        {
            if (segments < 3) segments = 3;
            float z = 0f;

            // We'll do individual lines in pairs:
            //   If i is even, use color1; if odd, color2
            //   Then draw the line from that arc to the next.
            // This yields segments total lines, alternating colors.

            RLGL2.rlBegin((int)DrawMode.Lines);
            
            // Colors alternate by index, so an odd count puts color1 on both the last and the
            // first segment, which meet at angle 0. Example: 5 segments run 1, 2, 1, 2, 1.
            for (int i = 0; i < segments; i++)
            {
                // Decide which color to set for this line
                Color c = (i % 2 == 0) ? color1 : color2;
                RLGL2.rlColor4ub(c.R, c.G, c.B, c.A);

                // Endpoint angles
                float angle0 = (float)(2.0 * Math.PI * i       / segments);
                float angle1 = (float)(2.0 * Math.PI * (i + 1) / segments);

                float x0 = centerX + radius * (float)Math.Cos(angle0);
                float y0 = centerY + radius * (float)Math.Sin(angle0);
                float x1 = centerX + radius * (float)Math.Cos(angle1);
                float y1 = centerY + radius * (float)Math.Sin(angle1);

                // Emit lines
                RLGL2.rlVertex3f(x0, y0, z);
                RLGL2.rlVertex3f(x1, y1, z);
            }

            RLGL2.rlEnd();
        }

        public void DrawTextEx(float originX, float originY, float x, float y,
            float fontSize, string text, float rotDeg, Color color, Font? font = null)
        {
            RLGL2.rlPushMatrix();
            
            // Applied to the text in reverse: shift by -origin, rotate rotDeg degrees about Z,
            // then move to (x, y). The text's origin point therefore lands on (x, y) and is the
            // pivot.
            RLGL2.rlTranslatef(x, y, 0);
            RLGL2.rlRotatef(rotDeg, 0f, 0f, 1f);
            RLGL2.rlTranslatef(-originX, -originY, 0);
            
            // Draw inside local space
            DrawText(0, 0, fontSize, text, color, font);
            
            // Restores the matrix pushed above so the rotation does not carry into later drawing.
            RLGL2.rlPopMatrix();
        }

        // For simplicity, only handle whitespace, newline, and basic solid characters.
        // Real text rendering might need additional logic for combining diacritics etc.
        public void DrawText(float x, float y, float fontSize, string text, Color color, Font? font = null)
        {
            if (font == null)
                font = DefaultFont;
            
            // Nothing is drawn without a loaded font texture.
            if (font == null || font.TextureId == 0)
                return;
            
            
            // Scale factor from the font's base size to the requested size
            float scale = fontSize / font.BaseSize;
            // scale maps font units to the requested size: BaseSize 20 and fontSize 30 give 1.5.
            // xpos and ytop are offsets from (x, y).
            float xpos = 0f;
            float ytop = 0f;
            
            // We iterate over each character in the text
            // For each character, find the glyph rect in font.Recs and the glyph info in font.Glyphs
            // Then draw it with DrawTexturePro
            
            // We'll keep it simple: we just draw quads from the font’s texture.
            foreach (var c in text)
            {
                if (c == '\n')
                {
                    xpos = 0f;
                    // Lines advance by fontSize itself, not by a metric from the font.
                    ytop += fontSize; 
                    continue;
                }
                // A tab advances like a space, not to a tab stop. The fallback advance is half the
                // font size, which is 10 units at fontSize 20.
                if (c == ' ' || c == '\t')
                {
                    // Use the glyph's advanceX if the font has one for this character
                    if (font.Glyphs.ContainsKey(c))
                    {
                        xpos += font.Glyphs[c].AdvanceX * scale;
                    }
                    else
                    {
                        // Fallback: a small default advance
                        xpos += fontSize * 0.5f;
                    }
                    continue;
                }
                
                // For each character, check if it's in the font's recs
                int glyphIndex = c;
                // Characters without a glyph rectangle are skipped and do not advance the pen.
                // Every key found in Recs must also be in Glyphs, because that lookup is
                // unguarded. The string is read one char at a time, so characters outside the
                // Basic Multilingual Plane arrive as two surrogates that will not match.
                if (!font.Recs.ContainsKey(glyphIndex))
                    continue;
                
                // rect in the texture
                Rectangle srcRect = font.Recs[glyphIndex];
                
                // glyph info
                GlyphInfo info = font.Glyphs[glyphIndex];

                // destination rect
                Rectangle destRect = new Rectangle
                {
                    X = x + xpos + info.OffsetX * scale,
                    Y = y + ytop + info.OffsetY * scale, 
                    Width = srcRect.Width * scale,
                    Height = srcRect.Height * scale
                };
                
                // Now draw the quad from 'srcRect' in font’s TextureId
                // to 'destRect' in world space.
                Rectangle sourceRec = new Rectangle()
                {
                    X = srcRect.X,
                    Y = srcRect.Y, 
                    Width = srcRect.Width, 
                    Height = srcRect.Height
                };
            
                // A Texture is built per character from the font's atlas fields so DrawTexturePro
                // can be reused.
                Texture t = new Texture() {
                    Id = font.TextureId,
                    Width = font.TextureWidth,
                    Height = font.TextureHeight
                };
                // After drawing, the pen advances by AdvanceX, or by the rectangle width when
                // AdvanceX is 0, scaled in both cases.
                DrawTexturePro(
                    t, 
                    sourceRec, 
                    destRect, 
                    new Vector2(0, 0), 
                    0f, 
                    color
                );
                
                // Advance x
                if (info.AdvanceX == 0)
                {
                    // No advanceX in the data: use the rect width
                    xpos += srcRect.Width * scale;
                }
                else
                {
                    xpos += info.AdvanceX * scale;
                }
            }
        }

        public void DrawFPS(float x, float y, float fontSize, Font ?font = default)
        {
            // F1 rounds to one decimal, so 59.94 shows as "FPS: 59.9".
            DrawText(
                x, y,
                fontSize,
                $"FPS: {CurrentFPS:F1}",
                Color.White,
                font 
            );
        }

        public void End2D()
        {
            RLGL2.rlDrawRenderBatchActive();
            RLGL2.rlLoadIdentity();
        }

        // A rough ortho matrix for 2D screen coords
        // (left=0, right=width, bottom=height, top=0), near=-1, far=1
        private RLGL2.Matrix CreateOrthoMatrix(float width, float height)
        {
            float left   = 0f;
            float right  = width;
            float bottom = height;
            float top    = 0f;
            float znear  = -1f;
            float zfar   = 1f;

            // bt is top - bottom = -height, which makes m5 negative and flips y so that 0 is the
            // top edge. Example at 800x600: m0 = 0.0025 and m12 = -1 map x 0..800 to -1..1. m5 =
            // -1/300 and m13 = 1 map y 0 to +1 and y 600 to -1.
            float rl  = right - left;
            float bt  = top - bottom;
            float fn  = zfar - znear;

            // With znear -1 and zfar 1, m10 is -1 and m14 is 0, so z = 0 drawing stays inside the
            // clip range.
            RLGL2.Matrix result = new RLGL2.Matrix
            {
                m0 =  2f / rl, m1 =  0f,     m2 =  0f,           m3 =  0f,
                m4 =  0f,      m5 =  2f/ bt, m6 =  0f,           m7 =  0f,
                m8 =  0f,      m9 =  0f,     m10= -2f / fn,      m11=  0f,
                m12= -(right + left) / rl,
                m13= -(top + bottom) / bt,
                m14= -(zfar + znear) / fn,
                m15=  1f
            };
            return result;
        }

        // Initialize default texture (1x1 white pixel)
        private void InitializeDefaultTexture()
        {
            // Create a 1x1 white pixel
            byte[] pixels = new byte[] { 255, 255, 255, 255 };
            
            // One opaque white pixel, so drawing with it shows the tint color unchanged.
            DefaultTexture = new Texture
            {
                Id = RLGL2.rlLoadTexture(pixels, 1, 1, (int)PixelFormat.RGBA, 1),
                Width = 1,
                Height = 1
            };
        }

        // Begin/End 3D

        /// <summary>
        /// Prepares the GPU to draw in 3D using the given camera.
        /// </summary>
        public unsafe void Begin3D(Camera camera)
        {
            // 1) Flush any pending 2D draws
            RLGL2.rlDrawRenderBatchActive();

            // 2) Set up our 3D projection in the projection matrix
            RLGL2.rlMatrixMode((int)MatrixMode.Projection);
            // Pushes the projection matrix and End3D pops it, so every Begin3D needs exactly one
            // End3D.
            RLGL2.rlPushMatrix();         // Save the current projection
            RLGL2.rlLoadIdentity();       // Clear existing projection

            // A zero viewport height makes this infinite or NaN, and that value reaches the
            // frustum. Example: 1600x900 gives 1.778.
            float aspect = (float)_viewportWidth / _viewportHeight;

            // Any other Projection value leaves the projection as identity.
            if (camera.Projection == Projection.Perspective)
            {
                // Half-height of the near plane from the vertical field of view. Example: Fovy 60
                // and near 0.01 give 0.01 * tan(30°) ≈ 0.00577, and with aspect 1.778 the
                // half-width is ≈ 0.01026.
                double top = RLGL2.rlGetCullDistanceNear() *
                    Math.Tan(camera.Fovy * 0.5 * DEG2RAD);
                double right = top * aspect;
                
                RLGL2.rlFrustum(
                    -right, right, 
                    -top, top, 
                    RLGL2.rlGetCullDistanceNear(), 
                    RLGL2.rlGetCullDistanceFar()
                );
            }
            else if (camera.Projection == Projection.Orthographic)
            {
                // In orthographic mode Fovy is the full visible height in world units: Fovy 10
                // shows y from -5 to 5.
                double orthoHeight = camera.Fovy / 2.0;  // half the vertical size
                double orthoWidth = orthoHeight * aspect; // maintain aspect ratio

                RLGL2.rlOrtho(
                    -orthoWidth, orthoWidth,
                    -orthoHeight, orthoHeight,
                    RLGL2.rlGetCullDistanceNear(),
                    RLGL2.rlGetCullDistanceFar()
                );
            }
            
            // 3) Switch to modelview and apply camera transform
            RLGL2.rlMatrixMode((int)MatrixMode.ModelView);
            RLGL2.rlLoadIdentity();

            // Position, target and up are converted from double to float here, so very large
            // coordinates lose precision in the view matrix.
            RLGL2.Matrix view = Utils.MatrixLookAt(
                camera.Position.AsF(), 
                camera.Target.AsF(), 
                camera.Up.AsF()
            );

            // Then we can push that matrix to the rlgl pipeline
            // OpenGL expects a 16-float array in col-major order:
            float* m = stackalloc float[16];
            m[0]   = view.m0;  m[1]  = view.m1;  m[2]  = view.m2;  m[3]  = view.m3;
            m[4]   = view.m4;  m[5]  = view.m5;  m[6]  = view.m6;  m[7]  = view.m7;
            m[8]   = view.m8;  m[9]  = view.m9;  m[10]= view.m10; m[11]= view.m11;
            m[12]  = view.m12; m[13]= view.m13; m[14]= view.m14; m[15]= view.m15;
            
            // Multiplies onto the identity loaded above, so the modelview ends up equal to the
            // view matrix. The sixteen fields are copied in m0..m15 order unchanged.
            RLGL2.rlMultMatrixf(m);

            // 4) Enable depth testing so 3D meshes draw properly
            RLGL2.rlEnableDepthTest();
        }
        
        /// <summary>
        /// Ends 3D drawing mode and restores 2D state (orthographic, no depth test).
        /// </summary>
        public void End3D()
        {
            // Flushed before the projection is popped so geometry queued under the 3D projection
            // is drawn with it.
            RLGL2.rlDrawRenderBatchActive(); // flush 3D geometry
            
            // Restore the projection matrix
            RLGL2.rlMatrixMode((int)MatrixMode.Projection);
            RLGL2.rlPopMatrix();
            
            // Point back to the modelview
            RLGL2.rlMatrixMode((int)MatrixMode.ModelView);
            // The modelview is reset to identity, not restored to its value before Begin3D.
            RLGL2.rlLoadIdentity();

            // Disable depth testing so 2D might not break
            RLGL2.rlDisableDepthTest();
        }
        
        /// <summary>
        /// Draws a Model (which may have multiple meshes) at the given position.
        /// Then multiplies model.transform by an additional translation matrix 
        /// for the final position in world space.
        /// </summary>
        public void DrawModel(Model model, Vector3 position, Color tint, Shader shader)
        {
            // A basic approach: default axis = (0,1,0), angle=0, scale=(1,1,1)
            DrawModelEx(
                model, 
                position, 
                new Vector3(0, 1, 0), 
                0.0f, 
                new Vector3(1, 1, 1), 
                tint,
                shader
            );
        }

        /// <summary>
        /// Draw a model with more control: rotation axis/angle and scale
        /// then a final position. Each mesh's submit the matrix with the same "modelView" approach.
        /// </summary>
        public void DrawModelEx(Model model, 
            Vector3 position,
            Vector3 rotationAxis, 
            float rotationAngle, 
            Vector3 scale, 
            Color tint,
            Shader shader)
        {
            // 1) Build an individual transform for this draw call
            var matScale = Utils.MatrixScale(scale.X, scale.Y, scale.Z);
            // rotationAngle is in degrees.
            var matRotation = Utils.MatrixRotate(rotationAxis, rotationAngle * DEG2RAD);
            var matTranslate = Utils.MatrixTranslate(position.X, position.Y, position.Z);

            // Combine them into a single matrix
            var matTransform = Utils.MatrixMultiply(
                Utils.MatrixMultiply(matScale, matRotation),
                matTranslate
            );
            
            // Applied in the order model.Transform, scale, rotation, translation, using the same
            // MatrixMultiply argument order DrawMesh uses for model, view and projection.
            var finalTransform = Utils.MatrixMultiply(model.Transform, matTransform);
            
            // 2) Draw each mesh with the same transform
            for (int i = 0; i < model.Meshes.Length; i++)
            {
                Color meshColor = Color.White;
                Color finalColor = Color.White;
                // meshColor is always white, so this equals tint. Each channel is mesh * tint /
                // 255, so 255 and 128 give 128.
                finalColor = Color.FromArgb(
                    (byte)((meshColor.A * tint.A) / 255),
                    (byte)((meshColor.R * tint.R) / 255),
                    (byte)((meshColor.G * tint.G) / 255),
                    (byte)((meshColor.B * tint.B) / 255)
                );
                DrawMesh(model.Meshes[i], finalColor, finalTransform, shader);
            }
        }
        
        /// <summary>
        /// Draws a single mesh using the current rlgl color, transform, shader, etc.
        /// </summary>
        private unsafe void DrawMesh(Mesh mesh, Color tint, RLGL2.Matrix transform, Shader shader)
        {
            // 1) Set the active shader
            RLGL2.rlEnableShader(shader.Id);

            // Shader location slots used here:
            //      Locs[0]  = position
            //      Locs[1]  = texcoord
            //      Locs[3]  = normal
            //      Locs[5]  = vertex color
            //      Locs[6]  = mvp
            //      Locs[7]  = view
            //      Locs[8]  = projection
            //      Locs[9]  = model
            //      Locs[12] = tint color

            int tintLoc      = shader.Locs[12];                       
            // A slot holding -1 means the shader lacks that input; each use below checks for it.
            int viewLoc      = shader.Locs[7];
            int projLoc      = shader.Locs[8];
            int modelLoc     = shader.Locs[9];
            int mvpLoc       = shader.Locs[6];
            int posLoc       = shader.Locs[0];
            int texCoordLoc  = shader.Locs[1];
            int normalLoc    = shader.Locs[3];
            int colorLoc     = shader.Locs[5];  // "vertexColor" in many examples

            // 2) Convert the tint color to [0..1] floats and set it using rlSetUniform.
            if (tintLoc != -1)
            {
                float* tf = stackalloc float[4];
                tf[0] = tint.R / 255f;
                tf[1] = tint.G / 255f;
                tf[2] = tint.B / 255f;
                tf[3] = tint.A / 255f;

                RLGL2.rlSetUniform(tintLoc, tf, (int)ShaderUniformDataType.Vec4, 1);
            }

            // 3) Retrieve the current view and projection matrices from rlgl
            var modelView = RLGL2.rlGetMatrixModelview();     // Some "view" stack
            // The modelview is sent as the view matrix, and inside Begin3D it holds the camera
            // view.
            var matProj   = RLGL2.rlGetMatrixProjection();   

            if (viewLoc != -1) RLGL2.rlSetUniformMatrix(viewLoc, modelView);
            if (projLoc != -1) RLGL2.rlSetUniformMatrix(projLoc, matProj);

            // The "transform" we pass is "Transformation before drawing"
            // This replicates Raylib's approach:
            //   matModel = transform * rlGetMatrixTransform()
            //   matView  = rlGetMatrixModelview()
            //   matProj  = rlGetMatrixProjection()
            
            // We'll do exactly that:
            var matTransform = Utils.MatrixMultiply(transform, RLGL2.rlGetMatrixTransform());
            if (modelLoc != -1) RLGL2.rlSetUniformMatrix(modelLoc, matTransform);

            // Then we combine them in the same order:
            //   matModelView     = matModel * matView
            //   matModelViewProj = matModelView * matProj
            // Then push that as "mvpLoc" for the shader
            var matModelView = Utils.MatrixMultiply(matTransform, modelView);
            var matFinal     = Utils.MatrixMultiply(matModelView, matProj);
            // The order is model, then view, then projection; swapping the arguments would put the
            // projection before the view.
            if (mvpLoc != -1) RLGL2.rlSetUniformMatrix(mvpLoc, matFinal);
            
            // 5) Bind attributes
            //    If using VAO, we can skip manual vertex attrib sets:
            bool drawWithoutVAO = 
                ((mesh.Colors == null || mesh.Colors.Length == 0) && colorLoc != -1) ||
                !RLGL2.rlEnableVertexArray(mesh.VaoId);

            // The condition short-circuits. When the mesh has no colors but the shader reads a
            // color attribute, rlEnableVertexArray is never called and the VAO stays unbound.
            // Every attribute is then bound by hand from shader.Locs. The manual path is also
            // taken whenever rlEnableVertexArray returns false.
            if (drawWithoutVAO)
            {
                // Enable each needed vertex attribute manually
                if (posLoc != -1)
                {
                    RLGL2.rlEnableVertexBuffer(mesh.VboVertices);
                    // Manual binding assumes tightly packed arrays with stride 0 and offset 0 in
                    // each buffer.
                    RLGL2.rlSetVertexAttribute((uint)posLoc, 3, (int)GLEnum.Float, false, 0, 0);
                    RLGL2.rlEnableVertexAttribute((uint)posLoc);
                }
                
                if (texCoordLoc != -1)
                {
                    RLGL2.rlEnableVertexBuffer(mesh.VboTexcoords);
                    RLGL2.rlSetVertexAttribute((uint)texCoordLoc, 2, (int)GLEnum.Float, false, 0, 0);
                    RLGL2.rlEnableVertexAttribute((uint)texCoordLoc);
                }
                
                if (normalLoc != -1)
                {
                    RLGL2.rlEnableVertexBuffer(mesh.VboNormals);
                    RLGL2.rlSetVertexAttribute((uint)normalLoc, 3, (int)GLEnum.Float, false, 0, 0);
                    RLGL2.rlEnableVertexAttribute((uint)normalLoc);
                }

                if (colorLoc != -1)
                {
                    if (mesh.Colors != null && mesh.Colors.Length > 0)
                    {
                        RLGL2.rlEnableVertexBuffer(mesh.VboColors);
                        RLGL2.rlSetVertexAttribute((uint)colorLoc, 4, (int)GLEnum.UnsignedByte, true, 0, 0);
                        RLGL2.rlEnableVertexAttribute((uint)colorLoc);
                    }
                    else
                    {
                        // No mesh colors -> set default "white" if in vertex
                        float* whiteColor = stackalloc float[4];
                        whiteColor[0] = 1.0f;
                        whiteColor[1] = 1.0f;
                        whiteColor[2] = 1.0f;
                        whiteColor[3] = 1.0f;
                        // Without mesh colors the color array is disabled, and every vertex reads
                        // the constant white set here.
                        RLGL2.rlSetVertexAttributeDefault(colorLoc, whiteColor, (int)ShaderAttrDataType.Vec4, 4);
                        RLGL2.rlDisableVertexAttribute((uint)colorLoc);
                    }
                }
            }
            
            // 6) Bind indices if we have them
            if (mesh.Indices != null && mesh.VboIndices > 0)
            {
                // The element buffer is bound only when one was uploaded.
                RLGL2.rlEnableVertexBufferElement(mesh.VboIndices);
            }

            // 7) Actually draw. If we have indices, do the "elements" version
            //    with count = mesh.Indices.Length, otherwise draw "vertexCount" vertices.
            if (mesh.Indices != null)
            {
                // Drawn as elements whenever Indices is non-null, with the count taken from the
                // CPU array.
                RLGL2.rlDrawVertexArrayElements(
                    0, 
                    mesh.Indices.Length,
                    (void*)0 // offset in bytes for start of index data, typically 0
                );
            }
            else
            {
                RLGL2.rlDrawVertexArray(0, mesh.VertexCount);
            }

            // 8) Disable/unbind everything
            RLGL2.rlDisableVertexArray();
            // Everything is unbound and the default shader restored before the next mesh or batch
            // draws.
            RLGL2.rlDisableVertexBuffer();
            RLGL2.rlDisableVertexBufferElement();

            // 9) Reset to default shader
            RLGL2.rlDisableShader();
        }
        
        /// <summary>
        /// Draws a MultiMesh with the given shader.
        /// offset/count specify the range of triangles to draw.
        /// </summary>
        public void DrawMultiMesh(MultiMesh multiMesh, Shader shader, int offset = 0, int count = -1)
        {
            // We simply dispatch to rlgl’s function.
            RLGLMultiMesh.rlDrawMultiMesh(multiMesh, shader, offset, count);
        }

        // -- "BeginShader/EndShader" so you can set uniforms per-shader
        
        public void BeginShader(Shader shader)
        {
            // Notify rlgl that we want this shader’s locations
            RLGL2.rlSetShader(shader.Id, shader.Locs);
        }

        /// <summary>
        /// Pairs with BeginShader and restores rlgl's default shader and its locations for the
        /// batch.
        /// </summary>
        public void EndShader()
        {
            // Reset to the rlgl's default shader
            RLGL2.rlSetShader(RLGL2.rlGetShaderIdDefault(), RLGL2.rlGetShaderLocsDefault());
        }

        public unsafe void SetUniformInt(Shader shader, int location, int value)
        {
            // Negative locations mean the uniform is absent, and they are ignored.
            if (location <= -1) return;
            // glUniform calls act on the program in use, so the shader is enabled first. It stays
            // enabled after return, and the other setters do the same.
            RLGL2.rlEnableShader(shader.Id);
            int xx = value;
            RLGL2.rlSetUniform(
                location, 
                &xx,
                (int)ShaderUniformDataType.Int,  // RL_SHADER_UNIFORM_INT
                1
            );
        }

        public unsafe void SetUniformFloat(Shader shader, int location, float value)
        {
            if (location <= -1) return;
            RLGL2.rlEnableShader(shader.Id);
            float xx = value;
            RLGL2.rlSetUniform(
                location, 
                &xx,  
                (int)ShaderUniformDataType.Float, // RL_SHADER_UNIFORM_FLOAT
                1
            );
        }

        public unsafe void SetUniformVector3(Shader shader, int location, Vector3 value)
        {
            if (location <= -1) return;
            RLGL2.rlEnableShader(shader.Id);

            // rlSetUniform expects:
            //   (location, void* values, int uniformType, int count)
            // So we copy value.X, value.Y, value.Z into a temp float array:
            float* tmp = stackalloc float[3];
            tmp[0] = value.X;
            tmp[1] = value.Y;
            tmp[2] = value.Z;

            RLGL2.rlSetUniform(
                location,
                tmp,
                (int)ShaderUniformDataType.Vec3, // RL_SHADER_UNIFORM_VEC3
                1
            );
        }
        
        /// <summary>
        /// Any negative result is ignored by the SetUniform methods.
        /// </summary>
        public int GetUniformLocation(uint shader, string uniformName)
        {
            return RLGL2.rlGetLocationUniform(shader, uniformName);
        }
        
        // ----------------------- SHAPES DRAWING -----------------------

        public void DrawLine2D(Vector2 from, Vector2 to, Color color, float thickness = 1.0f)
        {
            // For thick lines, we'll draw a quad between the two points
            Vector2 dir = (to - from).Normalized();
            Vector2 normal = new Vector2(-dir.Y, dir.X);
            
            // Calculate the four corners of the thick line
            Vector2 corner1 = from + normal * (thickness * 0.5f);
            // thickness is the full width, split half to each side: thickness 4 puts the edges 2
            // units on either side of the line.
            Vector2 corner2 = from - normal * (thickness * 0.5f);
            Vector2 corner3 = to - normal * (thickness * 0.5f);
            Vector2 corner4 = to + normal * (thickness * 0.5f);
            
            // Two triangles cover the quad corner1, corner2, corner3, corner4.
            RLGL2.rlBegin((int)DrawMode.Triangles);
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);
            
            // First triangle
            RLGL2.rlVertex2f(corner1.X, corner1.Y);
            RLGL2.rlVertex2f(corner2.X, corner2.Y);
            RLGL2.rlVertex2f(corner3.X, corner3.Y);
            
            // Second triangle
            RLGL2.rlVertex2f(corner1.X, corner1.Y);
            RLGL2.rlVertex2f(corner3.X, corner3.Y);
            RLGL2.rlVertex2f(corner4.X, corner4.Y);
            
            RLGL2.rlEnd();
        }
        
        // ----------------------- 3D SHAPES DRAWING -----------------------
        public void DrawLine3D(Vector3 from, Vector3 to, Color color)
        {
            RLGL2.rlBegin(0x0001); // RL_LINES
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);
            RLGL2.rlVertex3f(from.X, from.Y, from.Z);
            RLGL2.rlVertex3f(to.X, to.Y, to.Z);
            RLGL2.rlEnd();
        }

        /// <summary>
        /// Draws a line segment with a pixel width (for sharp edges). Line width is supported by OpenGL (glLineWidth).
        /// </summary>
        public void DrawLine3D(Vector3 from, Vector3 to, Color color, float lineWidthPixels)
        {
            // Widths of 1 or less, and a mock drawer, use the plain batched line.
            if (lineWidthPixels <= 1f || GLOrNull == null)
            {
                DrawLine3D(from, to, color);
                return;
            }

            // Line width is GL state that takes effect when the batch is drawn. The batch is
            // flushed before the width changes and again before it is restored. Without the first
            // flush, lines already queued would take this width. Without the second, this line
            // would be drawn at the restored width.
            RLGL2.rlDrawRenderBatchActive();
            float previous = RLGL2.rlGetLineWidth();
            RLGL2.rlSetLineWidth(lineWidthPixels);
            RLGL2.rlBegin(0x0001); // RL_LINES
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);
            RLGL2.rlVertex3f(from.X, from.Y, from.Z);
            RLGL2.rlVertex3f(to.X, to.Y, to.Z);
            RLGL2.rlEnd();
            RLGL2.rlDrawRenderBatchActive();
            // The previous width is restored so later lines keep it.
            RLGL2.rlSetLineWidth(previous);
        }

        public void DrawCircle3D(Vector3 center, float radius, Vector3 normal, Color color, int segments = 32)
        {
            if (segments < 3) segments = 3;
            
            normal = normal.Normalized();
            
            // Create two perpendicular vectors to 'normal' to form a plane for the circle
            Vector3 tangent;
            // The helper axis must not be parallel to the normal, or the cross product vanishes. Z
            // is used unless the normal lies within about 26° of ±Z, and then X is used.
            if (Math.Abs(normal.Z) < 0.9f)
                tangent = Vector3.Cross(normal, new Vector3(0,0,1)).Normalized();
            else
                tangent = Vector3.Cross(normal, new Vector3(1,0,0)).Normalized(); 
            
            // normal, tangent and bitangent form an orthonormal basis, and the circle starts at
            // center + radius * tangent.
            Vector3 bitangent = Vector3.Cross(normal, tangent).Normalized();
            
            // Now we'll generate 'segments' lines around
            RLGL2.rlBegin(0x0001); // RL_LINES
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);
            
            for (int i = 0; i < segments; i++)
            {
                // param angles
                float angle0 = (float)(2.0*Math.PI*i/segments);
                float angle1 = (float)(2.0*Math.PI*(i+1)/segments);

                // Points ring
                Vector3 p0 = center + radius*((float)Math.Cos(angle0)*tangent
                                              + (float)Math.Sin(angle0)*bitangent);
                Vector3 p1 = center + radius*((float)Math.Cos(angle1)*tangent
                                              + (float)Math.Sin(angle1)*bitangent);
                
                // Emit a line from p0 -> p1
                RLGL2.rlVertex3f(p0.X, p0.Y, p0.Z);
                RLGL2.rlVertex3f(p1.X, p1.Y, p1.Z);
            }
            
            RLGL2.rlEnd();
        }

        public void DrawAABB(AABB aabb, Color color)
        {
            DrawAABB(aabb.Min, aabb.Max, color);
        }
        
        /// <summary>
        /// Twelve edges, each queued as its own line; min and max are not checked for order.
        /// </summary>
        public void DrawAABB(Vector3 min, Vector3 max, Color color)
        {
            // bottom rectangle (z = min.Z)
            DrawLine3D(new Vector3(min.X, min.Y, min.Z), new Vector3(max.X, min.Y, min.Z), color);
            DrawLine3D(new Vector3(max.X, min.Y, min.Z), new Vector3(max.X, max.Y, min.Z), color);
            DrawLine3D(new Vector3(max.X, max.Y, min.Z), new Vector3(min.X, max.Y, min.Z), color);
            DrawLine3D(new Vector3(min.X, max.Y, min.Z), new Vector3(min.X, min.Y, min.Z), color);

            // top rectangle (z = max.Z)
            DrawLine3D(new Vector3(min.X, min.Y, max.Z), new Vector3(max.X, min.Y, max.Z), color);
            DrawLine3D(new Vector3(max.X, min.Y, max.Z), new Vector3(max.X, max.Y, max.Z), color);
            DrawLine3D(new Vector3(max.X, max.Y, max.Z), new Vector3(min.X, max.Y, max.Z), color);
            DrawLine3D(new Vector3(min.X, max.Y, max.Z), new Vector3(min.X, min.Y, max.Z), color);

            // vertical edges
            DrawLine3D(new Vector3(min.X, min.Y, min.Z), new Vector3(min.X, min.Y, max.Z), color);
            DrawLine3D(new Vector3(max.X, min.Y, min.Z), new Vector3(max.X, min.Y, max.Z), color);
            DrawLine3D(new Vector3(max.X, max.Y, min.Z), new Vector3(max.X, max.Y, max.Z), color);
            DrawLine3D(new Vector3(min.X, max.Y, min.Z), new Vector3(min.X, max.Y, max.Z), color);
        }
        
        /// <summary>
        /// Draws a quad (plane) using the given center, rotation, and size.
        /// The plane is spanned by the rotated right and forward axes, with the rotated up axis as normal.
        /// Size.X = width along right, Size.Y = length along forward.
        /// </summary>
        public void DrawPlane(Vector3 center, Quaternion rotation, Vector2 size, Color color)
        {
            // Rotate the local axes by 'rotation'
            Vector3 rotatedNormal = Vector3.Rotate(Vector3.Up, rotation);
            Vector3 rightAxis     = Vector3.Rotate(Vector3.Right, rotation);
            Vector3 forwardAxis   = Vector3.Rotate(Vector3.Forward, rotation);
            
            float halfW = size.X * 0.5f;
            float halfH = size.Y * 0.5f;
            
            // Corners around 'center' in the rotated plane
            Vector3 final0 = center + rightAxis * halfW + forwardAxis * halfH;
            Vector3 final1 = center - rightAxis * halfW + forwardAxis * halfH;
            Vector3 final2 = center - rightAxis * halfW - forwardAxis * halfH;
            Vector3 final3 = center + rightAxis * halfW - forwardAxis * halfH;
            
            // Filled plane: 2 triangles
            // i.e. face1 = [final0, final1, final2], face2 = [final0, final2, final3].
            RLGL2.rlBegin((int)DrawMode.Triangles);
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);
            
            // We can also set a normal:
            RLGL2.rlNormal3f(rotatedNormal.X, rotatedNormal.Y, rotatedNormal.Z);
            
            // triangle 1
            RLGL2.rlVertex3f(final0.X, final0.Y, final0.Z);
            RLGL2.rlVertex3f(final1.X, final1.Y, final1.Z);
            RLGL2.rlVertex3f(final2.X, final2.Y, final2.Z);

            // triangle 2
            RLGL2.rlVertex3f(final0.X, final0.Y, final0.Z);
            RLGL2.rlVertex3f(final2.X, final2.Y, final2.Z);
            RLGL2.rlVertex3f(final3.X, final3.Y, final3.Z);
            
            RLGL2.rlEnd();
            
            // Also draw the edges as a wireframe outline:
            DrawLine3D(final0, final1, color);
            DrawLine3D(final1, final2, color);
            DrawLine3D(final2, final3, color);
            DrawLine3D(final3, final0, color);
        }
        
        /// <summary>
        /// Draw a box (from center, dimensions, color).
        /// Just a cube for demonstration.
        /// </summary>
        public void DrawBox(Vector3 center, Vector3 size, Color color)
        {
            // Corners 0-3 lie at center.Z - halfZ and corners 4-7 at center.Z + halfZ, each set
            // ordered (-x,-y), (+x,-y), (+x,+y), (-x,+y). faceIndices refers to the corners by
            // these numbers.
            float halfX = size.X * 0.5f;
            float halfY = size.Y * 0.5f;
            float halfZ = size.Z * 0.5f;

            // The 8 corners of the box
            Vector3[] corners = new[]
            {
                new Vector3(center.X - halfX, center.Y - halfY, center.Z - halfZ),
                new Vector3(center.X + halfX, center.Y - halfY, center.Z - halfZ),
                new Vector3(center.X + halfX, center.Y + halfY, center.Z - halfZ),
                new Vector3(center.X - halfX, center.Y + halfY, center.Z - halfZ),
                
                new Vector3(center.X - halfX, center.Y - halfY, center.Z + halfZ),
                new Vector3(center.X + halfX, center.Y - halfY, center.Z + halfZ),
                new Vector3(center.X + halfX, center.Y + halfY, center.Z + halfZ),
                new Vector3(center.X - halfX, center.Y + halfY, center.Z + halfZ),
            };

            // Each face is 2 triangles (quad) => 12 triangles.

            int[] faceIndices = new[]
            {
                // front
                0,1,2,  0,2,3,  
                // right
                1,5,6,  1,6,2,  
                // back
                5,4,7,  5,7,6,  
                // left
                4,0,3,  4,3,7,  
                // top
                3,2,6,  3,6,7,  
                // bottom
                4,5,1,  4,1,0   
            };

            RLGL2.rlBegin((int)DrawMode.Triangles);
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);

            // 36 vertices for 12 triangles.
            for (int i = 0; i < faceIndices.Length; i++)
            {
                Vector3 v = corners[faceIndices[i]];
                RLGL2.rlVertex3f(v.X, v.Y, v.Z);
            }

            RLGL2.rlEnd();
        }
        
        public float GetScaleToKeepSizeByDistance(Camera camera, Vector3 position, float targetSize, float referenceDistance)
        {
            var distanceToCamera = camera.Position - position.AsD();
            
            // Grows linearly with distance so the object keeps a fixed on-screen size under
            // perspective. Example: distance 20, referenceDistance 10 and targetSize 2 give 4.
            // referenceDistance must be nonzero.
            var scale = (float)(distanceToCamera.Length() / referenceDistance) * targetSize;
            return scale;
        }
        
        
        /// <summary>
        /// Draws a 3D texture as a "billboard" at the specified center position,
        /// orienting the quad so it always faces the given camera, maintaining a
        /// pixel-based size at 'referenceDistance'.
        /// </summary>
        /// <param name="camera">Camera used for orientation.</param>
        /// <param name="texture">Texture to place on the quad.</param>
        /// <param name="position">Center position in 3D space.</param>
        /// <param name="color">Tint color (multiplies texture).</param>
        /// <param name="unitsPerPixel">How big in world units 1 texture pixel should be at referenceDistance.</param>
        /// <param name="scale"> This does the same thing can scale by changing unitsPerPixel, but scale allows to not lose precision,
        /// making unitsPerPixel be fixed during the initalization stage</param>
        public void DrawBillboard(Camera camera, Texture texture, Vector3 position, Vector3 worldPosition, Color color,
            float unitsPerPixel = 1.0f, float scale = 1.0f)
        {
            // 1) Compute direction from billboard center to camera
            Vector3d viewD = (camera.Position - worldPosition.AsD()); // in doubles
            // Orientation comes from worldPosition, while the corners below are placed around
            // position; the two do not have to be equal.
            viewD = viewD.Normalized();        // still normalized
            Vector3 viewDir = viewD.AsF();     // convert to float for our billboard code
            
            // 2) Build a basis (right, up) that faces this direction
            //    camera.Up is used as the reference "world up"
            Vector3d crossD = Vector3d.Cross(camera.Up, viewDir.AsD());
            // When the direction to the camera is parallel to camera.Up, the cross product is zero
            // and right has no direction.
            crossD = crossD.Normalized();
            Vector3 right = crossD.AsF();
            
            // up is recomputed from viewDir and right, so the quad stays perpendicular to the view
            // direction even when camera.Up is not.
            Vector3 up    = Vector3.Cross(viewDir, right).Normalized();
            
            // 3) We want the quad to have:
            //    width  = tex.Width * unitsPerPixel
            //    height = tex.Height * unitsPerPixel
            float halfW = texture.Width  * unitsPerPixel * scale * 0.5f;
            // Example: a 32-pixel-wide texture with unitsPerPixel 0.05 and scale 2 is 3.2 units
            // wide, so halfW is 1.6.
            float halfH = texture.Height * unitsPerPixel * scale * 0.5f;

            // 4) Offsets in world space
            Vector3 leftOff       = -right * halfW;
            Vector3 rightOff      =  right * halfW;
            Vector3 bottomOff     = -up    * halfH;
            Vector3 topOff        =  up    * halfH;

            // 5) The 4 corners of the quad in 3D:
            //    The center is 'position'.
            //    Let's define corners as center + offsets
            Vector3 corner0 = position + (leftOff  + bottomOff);
            Vector3 corner1 = position + (rightOff + bottomOff);
            Vector3 corner2 = position + (rightOff + topOff);
            Vector3 corner3 = position + (leftOff  + topOff);
            
            // 6) Draw with rlgl
            RLGL2.rlSetTexture(texture.Id);
            RLGL2.rlBegin((int)DrawMode.Quads);
            
            RLGL2.rlColor4ub(color.R, color.G, color.B, color.A);

            // Standard 0..1 UVs
            RLGL2.rlTexCoord2f(0f, 0f); 
            // UV (0, 0) is at the bottom-left corner and (1, 1) at the top-right.
            RLGL2.rlVertex3f(corner0.X, corner0.Y, corner0.Z);

            RLGL2.rlTexCoord2f(1f, 0f); 
            RLGL2.rlVertex3f(corner1.X, corner1.Y, corner1.Z);

            RLGL2.rlTexCoord2f(1f, 1f); 
            RLGL2.rlVertex3f(corner2.X, corner2.Y, corner2.Z);

            RLGL2.rlTexCoord2f(0f, 1f); 
            RLGL2.rlVertex3f(corner3.X, corner3.Y, corner3.Z);

            RLGL2.rlEnd();
            RLGL2.rlSetTexture(0); // revert to default texture
        }
        
        // -- Upload a Model's mesh(es) to GPU
        public void UploadModel(Model model)
        {
            foreach (var mesh in model.Meshes)
            {
                UploadMesh(mesh, dynamic: false);
            }
        }

        // -- Unload a Model's mesh(es) from GPU
        public void UnloadModel(Model model)
        {
            foreach (var mesh in model.Meshes)
            {
                UnloadMesh(mesh);
            }
        }

        // Simple "unload" that deletes the VAO in rlgl and its GPU buffers
        public void UnloadMesh(Mesh mesh)
        {
            if (mesh.VaoId != 0)
            {
                RLGL2.rlUnloadVertexArray(mesh.VaoId);
                // Zeroing VaoId lets UploadMesh upload this mesh again.
                mesh.VaoId = 0;
                GLOrNull?.DeleteBuffer(mesh.VboVertices);
                GLOrNull?.DeleteBuffer(mesh.VboTexcoords);
                GLOrNull?.DeleteBuffer(mesh.VboNormals);
                GLOrNull?.DeleteBuffer(mesh.VboColors);
                GLOrNull?.DeleteBuffer(mesh.VboIndices);
                mesh.VboVertices = 0;
                mesh.VboTexcoords = 0;
                mesh.VboNormals = 0;
                mesh.VboColors = 0;
                mesh.VboIndices = 0;
            }
            // Data arrays (CPU) remain, but not freed here.
        }
        
        /// <summary>
        /// Upload the given mesh data to GPU as a VAO/VBOs.
        /// Then sets mesh.VaoId, mesh.VboVertices, etc.
        /// </summary>
        /// <param name="mesh">The mesh to upload.</param>
        /// <param name="dynamic">If true, vertex buffers become dynamic (can modify later).</param>
        public unsafe void UploadMesh(Mesh mesh, bool dynamic = false)
        {
            // Quick sanity checks
            if (mesh.Vertices == null) return;

            // If there's an existing VAO, the mesh is already uploaded
            if (mesh.VaoId > 0)
            {
                // An existing VAO means the mesh counts as uploaded, so changed data is not
                // re-sent until UnloadMesh clears VaoId.
                return;
            }

            // 1) Create a new VAO
            mesh.VaoId = RLGL2.rlLoadVertexArray();

            // 2) Bind it
            RLGL2.rlEnableVertexArray(mesh.VaoId);

            // 3) Upload vertices (3 floats per vertex)
            fixed (float* pVertices = mesh.Vertices)
            {
                // For a dynamic buffer, pass (dynamic = true) in the last param
                mesh.VboVertices = RLGL2.rlLoadVertexBuffer(
                    pVertices, 
                    mesh.Vertices.Length * sizeof(float), // number of bytes
                    dynamic
                );
            }
            // set up vertex attrib pointers
            RLGL2.rlSetVertexAttribute(0, 3, (int)GLEnum.Float, false, 0, 0);
            // The VAO path puts positions, texcoords, normals and colors at attribute locations 0,
            // 1, 2 and 3, the same numbers as the RL_DEFAULT_SHADER_ATTRIB_LOCATION constants. A
            // shader drawn through the VAO must declare its inputs at those locations. An
            // attribute pointer records the array buffer bound when it is set, so each setup
            // follows its own buffer load.
            RLGL2.rlEnableVertexAttribute(0);

            // 4) If we have texcoords, upload them:
            if (mesh.Texcoords != null && mesh.Texcoords.Length > 0)
            {
                fixed (float* pTex = mesh.Texcoords)
                {
                    // Byte size is element count * 4: the cube's 48 texcoord floats give 192
                    // bytes.
                    mesh.VboTexcoords = RLGL2.rlLoadVertexBuffer(
                        pTex, 
                        mesh.Texcoords.Length * sizeof(float),
                        dynamic
                    );
                }
                // 2 floats per texcoord
                RLGL2.rlSetVertexAttribute(1, 2, (int)GLEnum.Float, false, 0, 0);
                RLGL2.rlEnableVertexAttribute(1);
            }
            else
            {
                // set a default (0,0)
                float* defaultTex = stackalloc float[2] { 0f, 0f };
                RLGL2.rlSetVertexAttributeDefault(
                    1,          // location
                    defaultTex, // pointer
                    2,          // numComponents
                    2
                );
                // Without texcoords, attribute 1 is disabled and every vertex reads the constant
                // (0, 0). Normals and colors below follow the same rule with (0, 1, 0) and white.
                RLGL2.rlDisableVertexAttribute(1);
            }

            // 5) If we have normals, upload them:
            if (mesh.Normals != null && mesh.Normals.Length > 0)
            {
                fixed (float* pNormals = mesh.Normals)
                {
                    mesh.VboNormals = RLGL2.rlLoadVertexBuffer(
                        pNormals,
                        mesh.Normals.Length * sizeof(float),
                        dynamic
                    );
                }
                // 3 floats per normal
                RLGL2.rlSetVertexAttribute(2, 3, (int)GLEnum.Float, false, 0, 0);
                RLGL2.rlEnableVertexAttribute(2);
            }
            else
            {
                // set a default normal (0,1,0)
                float* defaultNorm = stackalloc float[3] { 0f, 1f, 0f };
                RLGL2.rlSetVertexAttributeDefault(2, defaultNorm, 3, 3);
                RLGL2.rlDisableVertexAttribute(2);
            }

            // 6) If we have vertex colors (unsigned byte RGBA):
            // mesh.Colors is stored as (r,g,b,a) per vertex, so we use “normalized = true”
            if (mesh.Colors != null && mesh.Colors.Length > 0)
            {
                fixed (byte* pColors = mesh.Colors)
                {
                    mesh.VboColors = RLGL2.rlLoadVertexBuffer(
                        pColors,
                        mesh.Colors.Length * sizeof(byte),
                        dynamic
                    );
                }
                // 4 unsigned bytes per vertex
                // last param = normalized = true
                RLGL2.rlSetVertexAttribute(3, 4, (int)GLEnum.UnsignedByte, true /* normalized */, 0, 0);
                // normalized true maps bytes 0..255 to 0.0..1.0 in the shader. Colors hold 4 bytes
                // per vertex.
                RLGL2.rlEnableVertexAttribute(3);
            }
            else
            {
                // set a default white color as floats
                float* defaultColF = stackalloc float[4] { 1f, 1f, 1f, 1f };
                RLGL2.rlSetVertexAttributeDefault(3, defaultColF, 4, 4);
                RLGL2.rlDisableVertexAttribute(3);
            }

            // 7) If we have indices, upload them:
            if (mesh.Indices != null && mesh.Indices.Length > 0)
            {
                // Indices are 16-bit, so a mesh can address at most 65536 vertices. Size is in
                // bytes: 36 indices give 72. The element buffer is loaded while the VAO is still
                // bound, since the element array binding is part of VAO state.
                fixed (ushort* pIndices = mesh.Indices)
                {
                    mesh.VboIndices = RLGL2.rlLoadVertexBufferElement(
                        pIndices,
                        mesh.Indices.Length * sizeof(ushort), // # of bytes
                        dynamic
                    );
                }
            }
            
            // 8) Unbind
            RLGL2.rlDisableVertexArray();
        }
        
        public Vector2 MeasureText(
            string text, 
            float fontSize, 
            Font? font = null, 
            float spacing = 1.0f
        )
        {
            if (font == null)
                font = DefaultFont;
            
            // An empty string measures as (0, 0). Any other text is one line of height fontSize,
            // and '\n' is measured like any other character.
            if (font == null || string.IsNullOrEmpty(text))
                return new Vector2(0,0);
            
            float totalWidth = 0f;
            
            // The final line height we’ll just be fontSize 
            float totalHeight = fontSize;
            
            // We iterate over each char, adding advanceX from glyph info
            // scaled from the font's base size.
            float scale = fontSize / font.BaseSize;
            
            for (int i = 0; i < text.Length; i++)
            {
                int codepoint = text[i];
                
                // we need the glyph info
                if (font.Glyphs.TryGetValue(codepoint, out var gi))
                {
                    // Characters missing from Glyphs add no advance but still get spacing.
                    totalWidth += gi.AdvanceX * scale;
                }
                
                // plus spacing between characters
                if (i < text.Length - 1)
                {
                    // spacing is in font units and is added only between characters. Example: "AB"
                    // with advances 10 and 12, BaseSize 20, fontSize 40 and spacing 1 gives (10 +
                    // 12) * 2 + 1 * 2 = 46.
                    totalWidth += spacing * scale;
                }
            }
            return new Vector2(totalWidth, totalHeight);
        }

        /// <summary>
        /// Immediate-mode button whose label is its identity in InputManager, so two buttons with
        /// the same label share hover and click state. Returns true on the frame the left button is
        /// released over it.
        /// </summary>
        public bool Button(string label, Vector2 pos, Font font = null)
        {
            if (font == null)
                font = DefaultFont;
            
            // Size uses a fixed font size of 24 plus 10 units of padding on each side: text
            // measuring 50 x 24 gives a 70 x 44 button.
            var textSize = MeasureText(label, 24f, font);
            
            var padding = new Vector2(10, 10);
            var size = textSize + (padding * 2);
            
            bool isHovered = false;
            Vector2 mousePos = InputManager.GetMousePosition();
            
            // Only test hover if no other item is active, or this item was active
            if ((!InputManager.IsAnyItemActive() && InputManager.PreviousActiveItem == "") ||
                InputManager.PreviousActiveItem == label) {
                // Hover is tested only when no item is active now and none was active last frame,
                // or when this label was the active item last frame.
                isHovered = mousePos.X >= pos.X && mousePos.X <= pos.X + size.X && mousePos.Y >= pos.Y && mousePos.Y <= pos.Y + size.Y;
                if (isHovered)
                {
                    InputManager.CurrentActiveItem = label; // Set the hovered item in the current frame state
                }
            }
            
            Color c;
            if (isHovered && InputManager.IsMouseDown(MouseButton.Left)) {
                // Clicked state
                c = Color.FromArgb(255, 60,60,60);
            } else if (isHovered) {
                // Hover state
                c = Color.FromArgb(255, 140,140,140);
            } else {
                c = Color.Gray;
            }
            
            // Draw button
            DrawRect(pos.X, pos.Y, size.X, size.Y, c);
            DrawRect(pos.X, pos.Y, size.X, size.Y, Color.Black, DrawMode.Outline);
            
            // Draw text
            DrawText(pos.X + padding.X, pos.Y + padding.Y, 24, label, Color.White, font);
            
            // A click needs all three: the pointer over the button, this label active on the
            // previous frame, and the left button released this frame.
            return isHovered && InputManager.PreviousActiveItem == label && InputManager.IsMouseJustReleased(MouseButton.Left); // Click detection
        }
        
        // Generates a box mesh
        public Mesh GenMeshCube(float width, float height, float length)
        {
            // 24 unique vertices (4 per face × 6 faces)
            float[] vertices = new float[]
            {
                // Face +Z   (Front)
                -width / 2, -height / 2,  length / 2,
                 width / 2, -height / 2,  length / 2,
                 width / 2,  height / 2,  length / 2,
                -width / 2,  height / 2,  length / 2,

                // Face -Z   (Back)
                -width / 2, -height / 2, -length / 2,
                -width / 2,  height / 2, -length / 2,
                 width / 2,  height / 2, -length / 2,
                 width / 2, -height / 2, -length / 2,

                // Face +Y   (Top)
                -width / 2,  height / 2, -length / 2,
                -width / 2,  height / 2,  length / 2,
                 width / 2,  height / 2,  length / 2,
                 width / 2,  height / 2, -length / 2,

                // Face -Y   (Bottom)
                -width / 2, -height / 2, -length / 2,
                 width / 2, -height / 2, -length / 2,
                 width / 2, -height / 2,  length / 2,
                -width / 2, -height / 2,  length / 2,

                // Face +X   (Right)
                 width / 2, -height / 2, -length / 2,
                 width / 2,  height / 2, -length / 2,
                 width / 2,  height / 2,  length / 2,
                 width / 2, -height / 2,  length / 2,

                // Face -X   (Left)
                -width / 2, -height / 2, -length / 2,
                -width / 2, -height / 2,  length / 2,
                -width / 2,  height / 2,  length / 2,
                -width / 2,  height / 2, -length / 2,
            };

            // Texcoords and normals follow the same per-face order as the vertices: +Z, -Z, +Y,
            // -Y, +X, -X. The cube is centered on the origin, with width along X, height along Y
            // and length along Z.
            float[] texcoords = new float[]
            {
                // Face +Z
                0f, 0f,
                1f, 0f,
                1f, 1f,
                0f, 1f,

                // Face -Z
                1f, 0f,
                1f, 1f,
                0f, 1f,
                0f, 0f,

                // Face +Y
                0f, 1f,
                0f, 0f,
                1f, 0f,
                1f, 1f,

                // Face -Y
                1f, 1f,
                0f, 1f,
                0f, 0f,
                1f, 0f,

                // Face +X
                1f, 0f,
                1f, 1f,
                0f, 1f,
                0f, 0f,

                // Face -X
                0f, 0f,
                1f, 0f,
                1f, 1f,
                0f, 1f,
            };

            // Recall the faces are repeated because of different normals:
            // Repeated normal for each face
            float[] normals = new float[]
            {
                0,0,1,  0,0,1,  0,0,1,  0,0,1,
                0,0,-1, 0,0,-1, 0,0,-1, 0,0,-1,
                0,1,0,  0,1,0,  0,1,0,  0,1,0,
                0,-1,0, 0,-1,0, 0,-1,0, 0,-1,0,
                1,0,0,  1,0,0,  1,0,0,  1,0,0,
                -1,0,0, -1,0,0, -1,0,0, -1,0,0,
            };

            // Indices: 2 triangles per face => 6 faces * 6 = 36 indices
            ushort[] indices = new ushort[36];

            // Example: the third face (+Y) gets indices 8, 9, 10 and 8, 10, 11.
            int m = 0;
            // For each face i in [0..5], the vertices are at offset 4*i
            for (int i = 0; i < 36; i += 6)
            {
                indices[i + 0] = (ushort)(4*m);
                indices[i + 1] = (ushort)(4*m + 1);
                indices[i + 2] = (ushort)(4*m + 2);

                indices[i + 3] = (ushort)(4*m);
                indices[i + 4] = (ushort)(4*m + 2);
                indices[i + 5] = (ushort)(4*m + 3);
                
                m += 1;
            }
            // Repeat for each of the 6 faces.
            // (Because each set of 4 vertices is a separate face with 4 corners.)

            return new Mesh
            {
                VertexCount = 24,
                Vertices = vertices,
                Texcoords = texcoords,
                Normals = normals,
                Indices = indices
            };
        }
        
        /// <summary>
        /// Centered on the origin in the XY plane and facing +Z, with UV (0, 0) at the bottom-left.
        /// </summary>
        public Mesh GenMeshQuad(float width, float height)
        {
            // Quad in XY (z=0), two tri => 4 vertices
            float[] vertices = new float[]
            {
                // bottom-left, bottom-right, top-right, top-left
                -width / 2, -height / 2, 0,
                 width / 2, -height / 2, 0,
                 width / 2,  height / 2, 0,
                -width / 2,  height / 2, 0,
            };

            float[] texcoords = new float[]
            {
                0f, 0f,
                1f, 0f,
                1f, 1f,
                0f, 1f,
            };
            
            float[] normals = new float[]
            {
                0f, 0f, 1f,
                0f, 0f, 1f,
                0f, 0f, 1f,
                0f, 0f, 1f,
            };

            ushort[] indices = new ushort[]
            {
                // Tri1 => (0,1,2)
                // Tri2 => (0,2,3)
                0, 1, 2,
                0, 2, 3
            };
            
            return new Mesh
            {
                VertexCount = 4,
                Vertices = vertices, 
                Texcoords = texcoords,
                Normals =  normals,
                Indices = indices
            };
        }
        
        // ----------------------- 3D TEXTURE RENDERING -----------------------
        /// <summary>
        /// A convenient helper that sets up both the render-texture and a 3D perspective
        /// inside that texture, so you can draw 3D objects into a 2D-rendered UI.
        /// </summary>
        public void BeginViewport3D(int width, int height, ViewportTexture viewportTexture, Camera camera)
        {
            // 1) Update layout so aspectRatio is correct
            viewportTexture.UpdateLayout(width, height);
            
            // 2) Enter the RenderTexture
            BeginTextureMode(viewportTexture.RenderTexture);
            
            // Begin3D must come after BeginTextureMode. It reads _viewportWidth and
            // _viewportHeight, which BeginTextureMode has just set to the render texture's size,
            // so the aspect ratio matches the texture.
            Begin3D(camera);
        }

        public void EndViewport3D()
        {
            // Reverse order of BeginViewport3D. End3D flushes the 3D batch into the render texture
            // and pops the projection before EndTextureMode switches the framebuffer back.
            End3D();
            EndTextureMode();
        }
    }
}
