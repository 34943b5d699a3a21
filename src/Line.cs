/*
 * Stores a segment as two points plus an integer type and gives its midpoint. It also draws any
 * two given points with Bresenham's integer line algorithm, placing a one-pixel texture at each
 * step through a SpriteBatch. DrawLine uses its arguments rather than the stored points, and calls
 * Swap first to put the endpoints in a form the loop can walk.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Underwater
{
    public class Line
    {
        #region Properties

        private Vector2 point0;
        private Vector2 point1;
        private int type;

        public Vector2 Point0
        {
            get { return point0; }
            set { point0 = value; }
        }

        public Vector2 Point1
        {
            get { return point1; }
            set { point1 = value; }
        }

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        #endregion

        // Constructor #1: Initializes line with default values
        public Line(float X0, float Y0, float X1, float Y1)
        {
            point0 = new Vector2(X0, Y0);
            point1 = new Vector2(X1, Y1);
            type = 0;
        }

        // Constructor #2: Initializes line with arguments
        public Line(float X0, float Y0, float X1, float Y1, int Type)
        {
            point0 = new Vector2(X0, Y0);
            point1 = new Vector2(X1, Y1);
            type = Type;
        }

        // Finds midpoint of line
        public Vector2 Midpoint()
        {
            // Adds half the offset to the start; for (0,0) and (4,2) this gives (2,1).
            return (((point1 - point0) / 2f) + point0);
        }

        // Draws line
        public void DrawLine(SpriteBatch SpriteBatch, Texture2D Pixel, Color Colour, Vector2 Point0, Vector2 Point1, float Depth)
        {
            // Floors to whole pixels so the stepping below works in integers only.
            int x0 = (int)Math.Floor(Point0.X);
            int x1 = (int)Math.Floor(Point1.X);
            int y0 = (int)Math.Floor(Point0.Y);
            int y1 = (int)Math.Floor(Point1.Y);

            // For steep lines x and y trade places so the loop walks the longer axis and leaves no
            // gaps; each drawn pixel swaps them back.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

            if (steep)
            {
                Swap(ref x0, ref y0);
                Swap(ref x1, ref y1);
            }
            // Orders the endpoints so x increases through the loop.
            if (x0 > x1)
            {
                Swap(ref x0, ref x1);
                Swap(ref y0, ref y1);
            }

            int deltax = x1 - x0;
            int deltay = Math.Abs(y1 - y0);
            // Error starts at half of deltax so y steps near the midpoint; with deltax 4 and
            // deltay 2 it goes 2, 0, then -2, which steps y and resets it to 2, so y rises once
            // every two pixels.
            int error = deltax / 2;
            int y = y0;
            int stepy;
            if (y0 < y1)
                stepy = 1;
            else
                stepy = -1;

            // The bound is exclusive, so deltax pixels are drawn and the end pixel is left out;
            // equal endpoints draw nothing.
            for (int x = x0; x < x1; x++)
            {
                if (steep)
                    SpriteBatch.Draw(Pixel, new Vector2(y, x), null, Colour, 0, Vector2.Zero, 1f, SpriteEffects.None, Depth);
                else
                    SpriteBatch.Draw(Pixel, new Vector2(x, y), null, Colour, 0, Vector2.Zero, 1f, SpriteEffects.None, Depth);

                error -= deltay;
                if (error < 0)
                {
                    y += stepy;
                    error += deltax;
                }
            }
        }

        // Swaps integers
        public void Swap(ref int Integer0, ref int Integer1)
        {
            int t = Integer0;
            Integer0 = Integer1;
            Integer1 = t;
        }
    }
}
