/*
 * A collectible that falls under gravity, bounces on the highest platform line below it, and
 * either gives the player a bonus on contact or expires after a random lifetime. Each frame Update
 * adds gravity, resolves landing against the lines before moving, counts down the timer, then
 * tests pickup distance. It uses the Controller's sound dictionary, particle list and camera.
 * Pickup and expiry both just clear isActive, and Draw makes the sprite blink as the timer runs
 * out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Underwater
{
    public class Powerup
    {
        #region Fields

        Animation animation;
        Animation flash;

        Vector2 position;
        Vector2 velocity;
        float radius;
        int type;
        /// <summary>
        /// Frames left to live, set to 180 through 199 because Random.Next excludes its upper
        /// bound; once below zero the powerup deactivates.
        /// </summary>
        int timer;

        bool isActive;

        #endregion

        #region Properties

        public Vector2 Position
        {
            get { return position; }
        }

        public float Radius
        {
            get { return radius; }
        }

        public int Type
        {
            get { return type; }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        #endregion

        #region Constructor

        public Powerup(ContentManager Content, Vector2 Position, Vector2 Velocity, int Type)
        {
            position = Position;
            velocity = Velocity;
            type = Type;
            isActive = true;
            timer = Constants.Random.Next(180, 200);

            flash = new Animation(Content.Load<Texture2D>("Powerups/PowerupFlash"), new Vector2(5, 11), 16, 16, 16, 16, 0, false);

            // Type picks the sprite and, in Update, the matching bonus: 0 score, 1 power, 2
            // reload, 3 bullet speed.
            if (type == 0)
                animation = new Animation(Content.Load<Texture2D>("Powerups/Money"), new Vector2(1, 3), 3, 3, 9, 3, 2, true);
            else if (type == 1)
                animation = new Animation(Content.Load<Texture2D>("Powerups/Power"), new Vector2(5, 11), 11, 11, 33, 11, 2, true);
            else if (type == 2)
                animation = new Animation(Content.Load<Texture2D>("Powerups/Reload"), new Vector2(5, 11), 11, 11, 33, 11, 2, true);
            else if (type == 3)
                animation = new Animation(Content.Load<Texture2D>("Powerups/Speed"), new Vector2(5, 11), 11, 11, 33, 11, 2, true);
        }

        #endregion

        public void Update(Controller Control, Guy Guy, List<Line> Lines)
        {
            velocity.Y += 0.1f;

            // Resolving before moving lets a landing snap the position onto the line and replace
            // velocity, so this frame's step cannot carry it through.
            ResolveIntersection(Lines, Control);
            position += velocity;

            timer--;

            if (Vector2.Distance(Guy.Position, position) < Guy.Radius + this.radius + 6)
            {
                isActive = false;

                if (type == 0)
                    Guy.Score += 100;
                else if (type == 1)
                    Guy.Power += Constants.PowerUp;
                else if (type == 2)
                    Guy.ReloadSpeed -= Constants.ReloadUp;
                else if (type == 3)
                    Guy.BulletSpeed += Constants.SpeedUp;

                Control.soundDictionary["Pickup"].Play(Constants.SFXVolume, 0f, 0f);
                Control.particles.Add(new Particle(flash, position, -0.1099f, 3));
            }

            if (timer < 0)
                isActive = false;

            animation.Update();
        }

        // Collision resolver
        private void ResolveIntersection(List<Line> Lines, Controller Control)
        {
            // Tracks the smallest Point0.Y among candidate lines, which is the highest on screen
            // since y grows downward. Candidates overlap horizontally within 3 units, taking
            // Point0.X as the left end and Point1.X as the right.
            float point = float.MaxValue;
            int line = 0;

            // Finds nearest candidate point and line
            for (int i = 0; i < Lines.Count; i++)
            {
                if ((position.X + 3) >= Lines[i].Point0.X && (position.X - 3) <= Lines[i].Point1.X)
                    if (position.Y - velocity.Y - 1 < Lines[i].Point0.Y)
                        if (Lines[i].Point0.Y < point)
                        {
                            line = i;
                            point = Lines[i].Point0.Y;
                        }
            }

            // If there exists any collisions
            if (point != float.MaxValue)
            {
                // Lands only while moving down and when the next step would reach the line; rising
                // through a line is allowed.
                if (position.Y + velocity.Y >= point && velocity.Y >= 0)
                {
                    position.Y = point;
                    // Rebound speed grows with type: type 0 rises at 2 and type 3 at 2.375,
                    // because the cast makes the division floating point.
                    velocity.Y = -2 -(float)type / 8;

                    int sound = 0;
                    sound = Constants.Random.Next(0, 3);

                    float volume = 0f, distance = Vector2.Distance(Control.camera.Position, position), pan = 0f;

                    // Volume falls off linearly and pan follows horizontal offset; 90 units away
                    // and 90 to the right with range 360 give volume 0.75 and pan 0.25. Beyond
                    // range both stay 0, so the bounce is silent.
                    if (distance <= Constants.HearingRange)
                    {
                        volume = 1f - (distance / Constants.HearingRange);
                        pan = ((position.X - Control.camera.Position.X) / Constants.HearingRange);
                    }

                    if (sound == 0)
                        Control.soundDictionary["Bounce1"].Play(volume * Constants.SFXVolume, 0f, pan);
                    else if (sound == 1)
                        Control.soundDictionary["Bounce2"].Play(volume * Constants.SFXVolume, 0f, pan);
                    else if (sound == 2)
                        Control.soundDictionary["Bounce3"].Play(volume * Constants.SFXVolume, 0f, pan);
                }
            }
        }

        public void Draw(SpriteBatch SpriteBatch)
        {
            // In the last 60 frames it is drawn only when the timer is divisible by 3, which makes
            // it blink.
            if (!(timer <= 60 && timer % 3 != 0))
                animation.Draw(SpriteBatch, position, Color.White, 0f, 1f, 0f, false);
        }
    }
}
