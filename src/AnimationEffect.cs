/*
 * Extends the frame animation with a path that copies the current frame into a texture of its own,
 * and with in-place recolouring of the sheet. Update(Controller, ...) advances frames by the same
 * rules as the base Update, then cuts the current tile out with ClipTexture into renderTexture,
 * which Draw(Controller, ...) draws whole. The base Update and Draw still work directly on the
 * shared sheet. ColourConvert rewrites the sheet's pixels, so its change reaches every animation
 * built on that texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Linq;

namespace Underwater
{
    public class AnimationEffect : Animation
    {
        /// <summary>
        /// Starts as the sheet itself, so a Draw(Controller, ...) before any Update(Controller,
        /// ...) draws the whole sheet.
        /// </summary>
        protected Texture2D renderTexture;
        /// <summary>
        /// Holds the last four positions passed to Draw(Controller, ...), newest at index 0.
        /// </summary>
        Vector2[] oldPositions = new Vector2[4] { Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero};
        public AnimationEffect(Texture2D Texture, Vector2 TilePosition, Vector2 Origin, int TileWidth, int TileHeight, int StripWidth, int StripHeight, int ImageSpeed, bool IsLooping)
            : base(Texture, TilePosition, Origin, TileWidth, TileHeight, StripWidth, StripHeight, ImageSpeed, IsLooping)
        {
            renderTexture = Texture;
        }

        public AnimationEffect(Texture2D Texture, Vector2 Origin, int TileWidth, int TileHeight, int StripWidth, int StripHeight, int ImageSpeed, bool IsLooping)
            : base(Texture, Origin, TileWidth, TileHeight, StripWidth, StripHeight, ImageSpeed, IsLooping)
        {
            renderTexture = Texture;
        }

        /// <summary>
        /// Steps frames with the same rules as Animation.Update, so the clip below uses the settled
        /// index.
        /// </summary>
        public void Update(Controller Control, Vector2 Position, bool IsMirrored, bool IsUnderwater)
        {
            timer++;

            if (timer >= Math.Abs(imageSpeed) && imageSpeed != 0)
            {
                timer = 0;

                if (imageSpeed >= 0)
                    imageIndex++;
                else
                    imageIndex--;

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

            Rectangle clipRectangle = new Rectangle(sprites[imageIndex].X + (int)tilePosition.X, sprites[imageIndex].Y + (int)tilePosition.Y, sprites[imageIndex].Width, sprites[imageIndex].Height);
            // Reads the whole sheet and creates a new texture every frame this overload runs, so
            // the last frame's texture is released first; the sheet itself is shared and stays.
            if (renderTexture != texture)
            {
                renderTexture.Dispose();
            }
            renderTexture = ClipTexture(texture, clipRectangle);
        }   // End Update()

        // Draw(Control) overload
        public void Draw(SpriteBatch SpriteBatch, Controller Control, Vector2 Position, Color Colour, float Rotation, float Scale,
            float Depth, bool IsMirrored, bool IsUnderwater)
        {
            // Walks from the end so each slot takes its neighbour's old value before that
            // neighbour is overwritten; slot 0 then gets the new position.
            for (int i = oldPositions.Length - 1; i >= 0; i--)
            {
                if (i == 0)
                {
                    oldPositions[i] = Position;
                }
                else
                {
                    oldPositions[i] = oldPositions[i - 1];
                }
            }

            SpriteEffects effect = SpriteEffects.None;

            if (IsMirrored)
            {
                effect = SpriteEffects.FlipHorizontally;
            }

            // A null source rectangle draws all of renderTexture, which already holds only the
            // current frame.
            SpriteBatch.Draw(renderTexture, new Vector2(Position.X, Position.Y), null, Colour, Rotation, origin, Scale, effect, Depth);
        }   // End Draw()

        /// <summary>
        /// Returns a new texture that the caller owns; the source is read whole through GetData on
        /// each call.
        /// </summary>
        public Texture2D ClipTexture(Texture2D Texture, Rectangle ClipRectangle)
        {
            Color[] data = new Color[Texture.Width * Texture.Height];
            Color[] dataResult = new Color[ClipRectangle.Width * ClipRectangle.Height];

            Texture.GetData(data);

            for (int j = 0; j < ClipRectangle.Height; j++)
            {
                for (int i = 0; i < ClipRectangle.Width; i++)
                {
                    // Row j of the clip starts at sheet pixel (X, Y + j): for a clip at (200, 0)
                    // 25 wide on a 1000-wide sheet, pixel (3, 2) comes from data[200 + 3 + 2 *
                    // 1000].
                    dataResult[i + j * ClipRectangle.Width] = data[ClipRectangle.X + i + ((j + ClipRectangle.Y) * Texture.Width)];
                }
            }

            Texture2D result;

            // A zero width or height gives a 1 by 1 texture with no data set, since Texture2D
            // needs positive dimensions.
            if (ClipRectangle.Height == 0 || ClipRectangle.Width == 0)
            {
                result = new Texture2D(Texture.GraphicsDevice, 1, 1);
            }
            else
            {
                result = new Texture2D(Texture.GraphicsDevice, ClipRectangle.Width, ClipRectangle.Height);
                result.SetData(dataResult);
            }

            return result;
        }   // End ClipTexture()

        // ColourConvert() Function
        public void ColourConvert(Color ColourOld, Color ColourNew)
        {
            // Only exact matches on all four channels, alpha included, are replaced, and the
            // result is written back to the texture every animation built on it shares.
            Color[] data = new Color[texture.Width * texture.Height];

            texture.GetData(data);

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == ColourOld)
                {
                    data[i] = ColourNew;
                }
            }

            texture.SetData(data);
        }   // End ColourConvert
    }   // End AnimationEffect Class
}       // End Namespace
