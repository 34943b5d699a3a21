/*
 * Follows the player and turns a world position into the view matrix used for drawing.
 * TrackPosition recentres on the Guy each frame, clamps to fixed level bounds and adds a random
 * shake set up by SetTremor. BindPosition can then pull the view inside a rectangle given to
 * SetCameraLock. Transform reads the resulting position, so moves made after it in a frame do not
 * reach that frame's matrix. DrawWindow is a separate helper that draws a stretchable nine-slice
 * panel with a SpriteBatch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Underwater
{
    public class Camera
    {
        /// <summary>
        /// BindPosition does not check this flag; callers decide whether to apply the lock.
        /// </summary>
        public bool IsLocked { get { return isLocked; } set { isLocked = value; } }
        #region Fields

        List<Vector2> mapData;

        Vector2 shift = Vector2.Zero;
        Matrix transform;
        Rectangle lockRectangle;
        bool oldRegen = false;
        float dist = 0f;

        Vector2 u = Vector2.Zero;
        
        /// <summary>
        /// BindPosition reads only Width and Height from this, as the view size. The constructor
        /// sets it to 320 by 160, and TrackPosition sets it to 320 by 200.
        /// </summary>
        Rectangle rectangle;
        Vector2 position;
        Vector2 velocity;

        Random random;

        float friction;
        float zoom;

        int vtimer = 0;

        /// <summary>
        /// Shake strength, per-axis direction scale and remaining frames, all set by SetTremor;
        /// longTremor keeps the shake going without a countdown.
        /// </summary>
        float tremor;
        Vector2 tremorDirection;
        int timeSpan;
        bool longTremor;

        bool isLocked;

        int timer;

        KeyboardState oldKeys;

        /// <summary>
        /// No method here changes spin, so the rotation in Transform stays at 0 degrees.
        /// </summary>
        float spin = 0;
        int spinDir = 1;
        float spinSpeed = 4;

        KeyboardState keys = Keyboard.GetState();

        #endregion

        #region Properties

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        #endregion

        #region Methods

        public Camera(Vector2 Position)
        {
            mapData = new List<Vector2>();

            position = Position;
            zoom = 1f;
            rectangle = new Rectangle((int)position.X, (int)position.Y, 320, 160);
            random = new Random();

            isLocked = true;
        }

        public void SetCameraLock(Rectangle LockRectangle)
        {
            lockRectangle = LockRectangle;
        }

        public void SetTremor(float Violence, Vector2 Direction, int TimeSpan)
        {
            tremor = Violence;
            tremorDirection = Direction;
            timeSpan = TimeSpan;
            
            // A TimeSpan of 0 toggles an endless tremor, so a second call with 0 switches it off.
            // Any other value starts a timed shake and cancels the endless one.
            if (timeSpan == 0) longTremor = !longTremor;
            else longTremor = false;
        }

        public void TrackPosition(Guy Guy)
        {
            // Built from the position left by the previous call, before it is replaced below.
            rectangle = new Rectangle((int)-position.X - 160, (int)-position.Y - 100, 320, 200);

            position = Guy.Position;

            // These level limits are applied before the shake, so the shake offset can still move
            // the view past them.
            if (position.X <= 160) position.X = 160;
            if (position.X >= 1120) position.X = 1120;
            if (position.Y <= -140) position.Y = -140; //Keeps the camera from going too high

            if (timeSpan > 0 || longTremor)
            {
                // True only when timeSpan is even, so each random offset is held for two frames.
                // In an endless tremor timeSpan keeps counting below zero and the same rule
                // applies.
                if ((float)timeSpan / 2 == timeSpan / 2)
                {
                    // random.Next returns an int and dividing by 100 is integer division, so each
                    // axis gets a whole-number step before tremor is subtracted. With tremor 2,
                    // Next(0, 400) / 100 gives 0 to 3, so the offset is -2 to 1, then scaled per
                    // axis by tremorDirection.
                    shift = new Vector2(random.Next(0, (int)(tremor * 200)) / 100 - tremor, random.Next(0, (int)(tremor * 200)) / 100 - tremor) * tremorDirection;
                }
                
                timeSpan--;
            }
            else
            {
                // Clearing the shift once the countdown ends keeps the last offset from staying
                // applied.
                shift = Vector2.Zero;
            }

            position += shift;

        }

        /// <summary>
        /// Pushes position so the 320 by 200 view around it stays inside lockRectangle. If the lock
        /// is narrower or shorter than the view, the last two lines centre on that axis instead: a
        /// lock at X 0 with Width 200 gives position.X 100.
        /// </summary>
        public void BindPosition()
        {
            Vector2 offset = new Vector2(160, 100);

            if (position.X - offset.X < lockRectangle.X) position.X = lockRectangle.X + offset.X;
            if (position.X + offset.X > lockRectangle.X + lockRectangle.Width) position.X = lockRectangle.X + lockRectangle.Width - offset.X;
            if (position.Y - offset.Y < lockRectangle.Y) position.Y = lockRectangle.Y + offset.Y;
            if (position.Y + offset.Y > lockRectangle.Y + lockRectangle.Height) position.Y = lockRectangle.Y + lockRectangle.Height - offset.Y;
            if (lockRectangle.Width < rectangle.Width) position.X = lockRectangle.X + lockRectangle.Width / 2f;
            if (lockRectangle.Height < rectangle.Height) position.Y = lockRectangle.Y + lockRectangle.Height / 2f;
        }

        public Matrix Transform(GraphicsDevice GraphicsDevice, Guy Guy)
        {
            float width = GraphicsDevice.Viewport.Width;
            float height = GraphicsDevice.Viewport.Height;

            // zoom is reset to 1 on each call, so the scale step leaves sizes unchanged.
            zoom = 1;

            Vector2 pos = -position;

            // Translating by -position puts the camera point at the origin, where scale and
            // rotation act. The final translation by half the viewport moves it to the screen
            // centre: a camera at (500, 300) on an 800 by 480 viewport maps to (400, 240).
            transform = Matrix.CreateTranslation(new Vector3(pos, 0)) *
                Matrix.CreateScale(new Vector3(zoom, zoom, 0)) *
                Matrix.CreateRotationZ(MathHelper.ToRadians(spin)) *
                Matrix.CreateTranslation(new Vector3(width * 0.5f, height * 0.5f, 0));
            
            return transform;
        }

        /// <summary>
        /// Recursion shifts the angle by 360 until it lies in [0, 360): 725 becomes 365 then 5, and
        /// -30 becomes 330.
        /// </summary>
        public float normalizeDegrees(float Degrees)
        {
            if (Degrees >= 360) Degrees = normalizeDegrees(Degrees - 360);
            if (Degrees < 0) Degrees = normalizeDegrees(Degrees + 360);
            return Degrees;
        }

        /// <summary>
        /// Draws Texture as a nine-slice panel, Width by Height, at Position. The texture is cut
        /// into a 3 by 3 grid: corners keep their size, edge pieces stretch along one axis and the
        /// middle along both. With a 24 by 24 texture each piece is 8 pixels; for Width 100 the top
        /// middle scale is (100 - 16) / 8 = 10.5 and the right column starts at X 92.
        /// </summary>
        public void DrawWindow(SpriteBatch SpriteBatch, Texture2D Texture, Vector2 Position, int Width, int Height, float Depth)
        {
            Vector2 size = new Vector2(Texture.Width, Texture.Height) / 3;

            Rectangle[] blockList = new Rectangle[9];
            blockList[0] = new Rectangle(0, 0, (int)size.X, (int)size.Y);
            blockList[1] = new Rectangle((int)size.X, 0, (int)size.X, (int)size.Y);
            blockList[2] = new Rectangle((int)(size.X * 2), 0, (int)size.X, (int)size.Y);
            blockList[3] = new Rectangle(0, (int)size.Y, (int)size.X, (int)size.Y);
            blockList[4] = new Rectangle((int)size.X, (int)size.Y, (int)size.X, (int)size.Y);
            blockList[5] = new Rectangle((int)(size.X * 2), (int)size.Y, (int)size.X, (int)size.Y);
            blockList[6] = new Rectangle(0, (int)(size.Y * 2), (int)size.X, (int)size.Y);
            blockList[7] = new Rectangle((int)size.X, (int)(size.Y * 2), (int)size.X, (int)size.Y);
            blockList[8] = new Rectangle((int)(size.X * 2), (int)(size.Y * 2), (int)size.X, (int)size.Y);

            Vector2[] scaleList = new Vector2[9];
            scaleList[0] = Vector2.One;
            scaleList[1] = new Vector2((Width - size.X * 2) / size.X, 1);
            scaleList[2] = Vector2.One;
            scaleList[3] = new Vector2(1, (Height - size.Y * 2) / size.Y);
            scaleList[4] = new Vector2((Width - size.X * 2) / size.X, (Height - size.Y * 2) / size.Y);
            scaleList[5] = new Vector2(1, (Height - size.Y * 2) / size.Y);
            scaleList[6] = Vector2.One;
            scaleList[7] = new Vector2((Width - size.X * 2) / size.X, 1);
            scaleList[8] = Vector2.One;

            Vector2[] positionList = new Vector2[9];
            positionList[0] = Position;
            positionList[1] = Position + new Vector2(size.X, 0);
            positionList[2] = Position + new Vector2(Width - size.X, 0);
            positionList[3] = Position + new Vector2(0, size.Y);
            positionList[4] = Position + new Vector2(size.X, size.Y);
            positionList[5] = Position + new Vector2(Width - size.X, size.Y);
            positionList[6] = Position + new Vector2(0, Height - size.Y);
            positionList[7] = Position + new Vector2(size.X, Height - size.Y);
            positionList[8] = Position + new Vector2(Width - size.X, Height - size.Y);

            for (int x = 0; x < 9; x++)
            {
                SpriteBatch.Draw(Texture, positionList[x], blockList[x], Color.White, 0, Vector2.Zero, scaleList[x], SpriteEffects.None, Depth);
            }
        }

        #endregion
    }
}
