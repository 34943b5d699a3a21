/*
 * Cuts a region of a sprite sheet into equal tiles and steps through them as a frame animation. A
 * constructor lays out the tile rectangles once. Update advances imageIndex on a call-count timer,
 * and Draw hands the current tile, shifted by tilePosition, to a SpriteBatch. The tile rectangles
 * stay relative to the strip, so changing TilePosition moves the whole strip across the sheet
 * without rebuilding them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Underwater
{
    public class Animation
    {
        /// <summary>
        /// Index into sprites of the frame Draw shows; Update brings it back into 0 to
        /// sprites.Count - 1 when it steps past either end.
        /// </summary>
        protected int imageIndex;

        protected List<Rectangle> sprites;

        protected Texture2D texture;

        /// <summary>
        /// Top-left of the strip on the sheet, added to each tile rectangle at draw time and
        /// truncated to whole pixels.
        /// </summary>
        protected Vector2 tilePosition;
        /// <summary>
        /// Rotation and scaling point in source pixels, relative to the tile, passed to
        /// SpriteBatch.Draw unchanged.
        /// </summary>
        protected Vector2 origin;

        protected int tileWidth;
        protected int tileHeight;
        protected int stripWidth;
        protected int stripHeight;
        /// <summary>
        /// Calls per frame step; the sign sets the direction and 0 freezes the animation.
        /// </summary>
        protected int imageSpeed;
        protected bool isLooping;

        /// <summary>
        /// Calls counted since the last frame step.
        /// </summary>
        protected int timer;

        public Texture2D Texture { get { return texture; } set { texture = value;  } }

        public Vector2 TilePosition { get { return tilePosition; } set { tilePosition = value; } }
        public int TileWidth { get { return tileWidth; } }
        public int TileHeight { get { return tileHeight; } }

        public int ImageIndex { get { return imageIndex; } set { imageIndex = value; } }
        public int Timer { get { return timer; } set { timer = value; } }
        public int ImageSpeed { get { return imageSpeed; } set { imageSpeed = value; } }

        public Animation(Texture2D Texture, Vector2 TilePosition, Vector2 Origin, int TileWidth, int TileHeight, int StripWidth, int StripHeight, int ImageSpeed, bool IsLooping)
        {
            texture = Texture;
            tileWidth = TileWidth;
            tileHeight = TileHeight;
            stripWidth = StripWidth;
            stripHeight = StripHeight;
            imageSpeed = ImageSpeed;
            isLooping = IsLooping;
            tilePosition = TilePosition;
            origin = Origin;
            imageIndex = 0;

            sprites = new List<Rectangle>();

            // Tiles go left to right, then top to bottom. Integer division drops partial tiles: a
            // 200 by 28 strip of 25 by 28 tiles gives 8 frames, while a strip smaller than one
            // tile gives none, and Draw needs at least one.
            for (int j = 0; j < StripHeight / TileHeight; j++)
            {
                for (int i = 0; i < StripWidth / TileWidth; i++)
                {
                    sprites.Add(new Rectangle(i * TileWidth, j * TileHeight, TileWidth, TileHeight));
                }
            }   // End For
        }   // End Tile Constructor

        /// <summary>
        /// Same layout, with the strip at the sheet's top-left corner.
        /// </summary>
        public Animation(Texture2D Texture, Vector2 Origin, int TileWidth, int TileHeight, int StripWidth, int StripHeight, int ImageSpeed, bool IsLooping)
        {
            texture = Texture;
            tileWidth = TileWidth;
            tileHeight = TileHeight;
            stripWidth = StripWidth;
            stripHeight = StripHeight;
            imageSpeed = ImageSpeed;
            isLooping = IsLooping;
            origin = Origin;
            imageIndex = 0;
            tilePosition = Vector2.Zero;

            sprites = new List<Rectangle>();

            for (int j = 0; j < StripHeight / TileHeight; j++)
            {
                for (int i = 0; i < StripWidth / TileWidth; i++)
                {
                    sprites.Add(new Rectangle(i * TileWidth, j * TileHeight, TileWidth, TileHeight));
                }
            }   // End For
        }   // End Tile Constructor

        public virtual void Update()
        {
            timer++;

            // With imageSpeed 5 or -5 the frame changes on every fifth call; with 0 the timer
            // keeps counting but the frame never changes.
            if (timer >= Math.Abs(imageSpeed) && imageSpeed != 0)
            {
                timer = 0;

                if (imageSpeed >= 0)
                    imageIndex++;
                else
                    imageIndex--;

                // Stepping past the end wraps to 0 when looping and otherwise holds on the last
                // frame; stepping below 0 wraps to the last frame or holds on 0.
                if (imageIndex >= sprites.Count)
                {
                    if (isLooping)
                        imageIndex = 0;
                    else
                        imageIndex = sprites.Count - 1;
                }
                if (imageIndex <= -1)
                {
                    if (isLooping)
                        imageIndex = sprites.Count - 1;
                    else
                        imageIndex = 0;
                }
            }   // End if
        }   // End Update()

        public virtual void Draw(SpriteBatch SpriteBatch, Vector2 Position, Color Colour, float Rotation, float Scale, float Depth, bool IsMirrored)
        {
            SpriteEffects effect = SpriteEffects.None;

            if (IsMirrored)
            {
                effect = SpriteEffects.FlipHorizontally;
            }

            // The tile rectangle is relative to the strip, so tilePosition is added here to find
            // it on the sheet.
            Rectangle clipRectangle = new Rectangle(sprites[imageIndex].X + (int)tilePosition.X, sprites[imageIndex].Y + (int)tilePosition.Y, sprites[imageIndex].Width, sprites[imageIndex].Height);
            SpriteBatch.Draw(texture, Position, clipRectangle, Colour, Rotation, origin, Scale, effect, Depth);
        }   // End Draw()
        /// <summary>
        /// Same as the overload above, but with separate horizontal and vertical scale.
        /// </summary>
        public virtual void Draw(SpriteBatch SpriteBatch, Vector2 Position, Color Colour, float Rotation, Vector2 Scale, float Depth, bool IsMirrored)
        {
            SpriteEffects effect = SpriteEffects.None;

            if (IsMirrored)
            {
                effect = SpriteEffects.FlipHorizontally;
            }

            Rectangle clipRectangle = new Rectangle(sprites[imageIndex].X + (int)tilePosition.X, sprites[imageIndex].Y + (int)tilePosition.Y, sprites[imageIndex].Width, sprites[imageIndex].Height);
            SpriteBatch.Draw(texture, Position, clipRectangle, Colour, Rotation, origin, Scale, effect, Depth);
        }   // End Draw()
    }   // End Animation Class
}       // End Namespace
