/*
 * A ground-hopping enemy: it rests on a line for jumpTimer ticks, leaps toward the player, falls
 * under gravity and lands on the nearest line beneath it. Update runs in a fixed order each tick:
 * frame choice, jump, gravity, ResolveIntersection for landing and screen bounds, then the move.
 * It then works out whether the slime is outside the camera view and calls the Enemy base update.
 * Draw relies on state Update leaves behind: isSpawning picks the falling sprite until the first
 * landing, and point and cPos place a pointer at the view edge when the slime is off view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Underwater
{
    public class Slime : Enemy
    {
        protected Animation animationFall, animationSlime, animationDie, pointer;
        protected Vector2 velocity, point;
        protected int jumpTimer, timer;
        /// <summary>
        /// Added to velocity.Y every tick, and also the threshold ResolveIntersection uses for a
        /// real fall. A resting slime has velocity.Y equal to gravity each tick (0 after landing
        /// plus 0.2), so only a larger downward speed counts.
        /// </summary>
        protected float gravity = .2f;
        protected bool isMirrored, isTouchingGround, isSpawning;

        /// <summary>
        /// Camera position saved at the end of Update, because Draw has no Controller to read it
        /// from.
        /// </summary>
        Vector2 cPos = Vector2.Zero;

        /// <summary>
        /// jumpTimer of 60 is the number of grounded ticks between hops; isSpawning stays true
        /// until ResolveIntersection reports the first landing.
        /// </summary>
        public Slime(Vector2 Position, float Health) : base(Position, Health, 12f)
        {
            timer = 0;
            jumpTimer = 60;
            isTouchingGround = false;
            isSpawning = true;
        }

        public override void LoadContent(ContentManager Content)
        {
            animationFall = new Animation(Content.Load<Texture2D>("Enemies/Slime/SlimeFall"),
                new Vector2(15, 27), 31, 27, 62, 27, 4, true);
            animationSlime = new Animation(Content.Load<Texture2D>("Enemies/Slime/Slime"),
                new Vector2(15, 27), 31, 27, 155, 27, 0, true);
            pointer = new Animation(Content.Load<Texture2D>("Enemies/Slime/SlimePointer"),
                Vector2.Zero, 25, 25, 200, 25, 0, true);
            animationDie = new Animation(Content.Load<Texture2D>("Enemies/Slime/ExplosionInverted"),
                new Vector2(24, 40), 48, 48, 336, 48, 3, false);

            base.LoadContent(Content);
        }

        /// <summary>
        /// velocity is changed first and only added to position after ResolveIntersection, which
        /// tests position plus velocity so the slime stops on a surface instead of stepping through
        /// it.
        /// </summary>
        public override void Update(Controller Control, List<Projectile> Projectiles, Guy Guy, List<Line> Lines)
        {
            timer++;

            //If it is on the ground
            if (isTouchingGround)
            {
                //Slow down horizontal movement
                if (Math.Abs(velocity.X) > .2f)
                {
                    // Friction of 0.2 per tick while grounded; once speed is within 0.2 it is
                    // zeroed outright so it cannot flip sign around zero.
                    velocity.X -= .2f * Math.Sign(velocity.X);
                }
                else
                    velocity.X = 0;

                //Play scrunch animation when landed
                if(timer < jumpTimer / 6)
                {
                    // With jumpTimer 60, 60 / 6 = 10 and 60 / 6 * 5 = 50 in integer math. Ticks
                    // 0-9 after landing show frame 4, 10-49 frame 0, and 50 onward frame 1 until
                    // the jump. ResolveIntersection resets timer on a hard landing, so this
                    // sequence restarts each time.
                    animationSlime.ImageIndex = 4;
                }
                else if(timer < jumpTimer / 6 * 5)
                {
                    animationSlime.ImageIndex = 0;
                }
                else
                {
                    animationSlime.ImageIndex = 1;
                }
            }
            //If it is in the air
            else
            {
                // In the air the frame alternates every four ticks: timer 0-3 gives frame 2, 4-7
                // frame 3, 8-11 frame 2 again.
                if (timer / 4 % 2 == 0)
                {
                    animationSlime.ImageIndex = 2;
                }
                else
                {

                    animationSlime.ImageIndex = 3;
                }
            }

            //Jump when on the ground
            if (timer > jumpTimer && isTouchingGround)
            {
                //Reset the timer
                timer = 0;

                // Fires on the first grounded tick where timer exceeds 60; negative Y is upward,
                // and gravity of 0.2 per tick brings this -4 back to zero in about 20 ticks.
                velocity.Y = -4;

                //It is no longer touching the ground
                isTouchingGround = false;
                
                //Move towards guy
                if (Guy.Position.X > position.X + radius)
                {
                    // Horizontal speed is set only when the player is more than radius away on
                    // either side; within that band velocity.X keeps whatever friction left it
                    // with, and isMirrored keeps its old facing.
                    velocity.X = 1;
                    isMirrored = false;
                }
                if (Guy.Position.X < position.X - radius)
                {
                    velocity.X = -1;
                    isMirrored = true;
                }

                animationSlime.ImageIndex = 2;
            }

            // Capping before gravity is added means fall speed tops out at 4 + 0.2 = 4.2 per tick.
            if (velocity.Y >= 4)
            {
                velocity.Y = 4;
            }

            velocity.Y += gravity;
            ResolveIntersection(Lines, Control);

            position += velocity;

            animationSlime.Update();
            animationFall.Update();

            //Check if offscreen
            point = Vector2.Zero;
            // The view is treated as 160 either side and 100 up or down from the camera position.
            // Each axis of point becomes -1, 0 or 1, giving one of eight outside directions, or
            // zero when inside.
            if (position.X < Control.camera.Position.X - 160)
                point.X = -1;
            if (position.X > Control.camera.Position.X + 160)
                point.X = 1;
            if (position.Y < Control.camera.Position.Y - 100)
                point.Y = -1;
            if (position.Y > Control.camera.Position.Y + 100)
                point.Y = 1;
            // While pointing, the pointer animation is frozen so ImageIndex stays on the chosen
            // direction frame.
            pointer.ImageSpeed = 0;

            //Set proper image
            if (point == new Vector2(-1, 0))
                pointer.ImageIndex = 0;
            else if (point == new Vector2(-1, 1))
                pointer.ImageIndex = 1;
            else if (point == new Vector2(0, 1))
                pointer.ImageIndex = 2;
            else if (point == new Vector2(1, 1))
                pointer.ImageIndex = 3;
            else if (point == new Vector2(1, 0))
                pointer.ImageIndex = 4;
            else if (point == new Vector2(1, -1))
                pointer.ImageIndex = 5;
            else if (point == new Vector2(0, -1))
                pointer.ImageIndex = 6;
            else if (point == new Vector2(-1, -1))
                pointer.ImageIndex = 7;
            else
            {
                point = Vector2.Zero;
                // All eight non-zero combinations are matched above, so this branch is reached
                // only when the slime is inside the view; point stays zero and Draw skips the
                // pointer.
                pointer.ImageSpeed = 1;
            }

            cPos = Control.camera.Position;

            // The base update runs after movement, and isActive is read right after it to spawn
            // the death effects.
            base.Update(Control, Projectiles, Guy);

            //If it is dead, create a death animation
            if (!isActive)
            {
                Control.particles.Add(new Particle(animationDie, position, -.1f, 21));

                //Set the sound's pan stereo
                float Volume = 0, Distance = Vector2.Distance(Control.camera.Position, position), Pan = 0;
                // Volume falls linearly with distance: at half of HearingRange it is 0.5, and
                // beyond the range both volume and pan stay 0. Pan is the horizontal offset
                // divided by the range, so within range it lies between -1 and 1.
                if (Distance <= Constants.HearingRange)
                {
                    Volume = 1 - Distance / Constants.HearingRange;
                    Pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                }

                //Die sound
                Control.soundDictionary["SlimeDie"].Play(Volume * Constants.SFXVolume, 0, Pan);
            }

        }

        /// <summary>
        /// Finds the nearest surface beneath the slime, lands it there, then clamps its horizontal
        /// position.
        /// </summary>
        private void ResolveIntersection(List<Line> Lines, Controller Control)
        {
            float height = float.MaxValue;
            int line = 0;

            for (int index = 0; index < Lines.Count; index++)
            {

                // A line is a candidate when its span from Point0.X to Point1.X overlaps the
                // slime's X widened by 3 on each side; only Point0.Y is used as its height.
                if (position.X + 3 >= Lines[index].Point0.X && position.X - 3 <= Lines[index].Point1.X)
                {
                    // Only lines whose height lies below position.Y - velocity.Y - 1 are kept, so
                    // surfaces above the slime are ignored; among them the smallest Y, the highest
                    // one, wins.
                    if (position.Y - velocity.Y - 1 < Lines[index].Point0.Y)
                    {
                        //Anticipates the distance from the ground
                        if (Lines[index].Point0.Y < height)
                        {
                            line = index;
                            height = Lines[index].Point0.Y;
                        }
                    }
                }
            }

            // float.MaxValue stays as the marker when no line qualified, in which case the slime
            // just keeps falling.
            if (height != float.MaxValue)
            {
                // Landing needs the coming step to reach the surface while the slime is not moving
                // upward, so a rising slime passes up through lines. On landing the slime is
                // snapped exactly onto the height.
                if (position.Y + velocity.Y >= height && velocity.Y >= 0)
                {
                    isTouchingGround = true;
                    position.Y = height;
                    // A resting slime arrives here with velocity.Y of exactly 0.2 each tick, so
                    // the sound and timer reset are not repeated while it sits still.
                    if (velocity.Y > gravity)
                    {
                        timer = 0;
                        //Set the sound's pan stereo
                        float Volume = 0, Distance = Vector2.Distance(Control.camera.Position, position), Pan = 0;
                        if (Distance <= Constants.HearingRange)
                        {
                            Volume = 1 - Distance / Constants.HearingRange;
                            Pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                        }

                        Control.soundDictionary["SlimeLand"].Play(Volume * Constants.SFXVolume, 0, Pan);
                    }
                    velocity.Y = 0;

                    isSpawning = false;
                }
            }

            // After a landing velocity.Y is 0, so this clears the grounded flag only when the
            // slime is still falling, for example after walking off the end of a line.
            if (velocity.Y > gravity)
            {
                isTouchingGround = false;
            }

            //Keep it on the screen
            if (position.X - radius < 0)
            {
                // Keeps the centre between radius and 1280 - radius, stopping horizontal motion at
                // either bound.
                velocity.X = 0;
                position.X = radius;
            }
            if (position.X + radius > 1280)
            {
                velocity.X = 0;
                position.X = 1280 - radius;
            }
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            if(isSpawning)
                animationFall.Draw(SpriteBatch, position, Color.White, 0, 1, 0, isMirrored);
            else
                animationSlime.Draw(SpriteBatch, position, Color.White, 0, 1, 0, isMirrored);
            
            //If offscreen, point to it
            if (point != Vector2.Zero)
            {
                Vector2 Position = point * 50;
                float BaseScale = 1;
                float Distance = Vector2.Distance(cPos, position);
                float Limit = 0.75f;

                // Steps the pointer scale down with distance: with Limit 0.75 the thresholds run
                // 600, 540, 480 … 180. A slime 500 away (over 480) gets 0.32, and one within 180
                // gets full size.
                if (Distance > 800 * Limit)
                    BaseScale = 0.1f;
                else if (Distance > 720 * Limit)
                    BaseScale = 0.21f;
                else if (Distance > 640 * Limit)
                    BaseScale = 0.32f;
                else if (Distance > 560 * Limit)
                    BaseScale = 0.43f;
                else if (Distance > 480 * Limit)
                    BaseScale = 0.55f;
                else if (Distance > 400 * Limit)
                    BaseScale = 0.67f;
                else if (Distance > 320 * Limit)
                    BaseScale = 0.83f;
                else if (Distance > 240 * Limit)
                    BaseScale = 0.95f;
                else
                    BaseScale = 1.0f;

                // Clamped into the view rectangle, with the scaled 25-pixel pointer size taken off
                // the right and bottom limits so it stays fully inside; at scale 1 the farthest
                // right is camera X + 135.
                Position.X = MathHelper.Clamp(position.X, cPos.X - 160, cPos.X + 160 - (25 * BaseScale));
                Position.Y = MathHelper.Clamp(position.Y, cPos.Y - 100, cPos.Y + 100 - (25 * BaseScale));
                pointer.Draw(SpriteBatch, Position, Color.White, 0, BaseScale, -0.8f, false);
            }

            base.Draw(SpriteBatch);
        }
    }
}
