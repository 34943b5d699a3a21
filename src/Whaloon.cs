/*
 * A floating enemy that drifts toward the player in timed impulses, swells through three sizes as
 * its health falls, and bursts when the player comes close. Update runs one of two modes chosen by
 * isDetonating. The normal mode steers, applies an impulse every jumpTimer ticks with constant
 * downward acceleration between, picks size and frame, runs the Enemy base update and explodes at
 * low health. The detonating mode only advances the inflate animation until the blast frame. Both
 * modes then work out whether the Whaloon lies outside the camera view and save the camera
 * position for Draw, which picks the sprite by health and draws the edge pointer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Underwater
{
    public class Whaloon : Enemy
    {
        /// <summary>
        /// Small, medium and large sprites match health tiers. Taking maxHealth 90, health 61-90
        /// uses small (radius 8), 31-60 medium (radius 10), and 30 or less large (radius 15); the
        /// jump sound and Draw use the same cut points.
        /// </summary>
        protected Animation animationSmall, animationMedium, animationLarge, animationInflate, animationDetonate, animationExplode, pointer;
        protected Vector2 point, velocity;
        protected int jumpTimer, timer;
        /// <summary>
        /// isDetonating starts false, and once set the normal movement branch never runs again.
        /// </summary>
        protected bool isMirrored, isDetonating;

        //Camera position
        Vector2 cPos = Vector2.Zero;

        /// <summary>
        /// jumpTimer of 60 is the number of ticks between impulses; it is also passed, divided by
        /// 4, to the three body animations and sets the per-tick downward acceleration.
        /// </summary>
        public Whaloon(Vector2 Position, float Health)
            : base(Position, Health, 16)
        {
            jumpTimer = 60;
            timer = 0;
        }

        public void LoadContent(ContentManager Content)
        {
            animationSmall = new Animation(Content.Load<Texture2D>("Enemies/Whaloon/WhaloonSmall"),
                new Vector2(13, 8), 21, 16, 84, 16, jumpTimer/4, true);
            animationMedium = new Animation(Content.Load<Texture2D>("Enemies/Whaloon/WhaloonMedium"),
                new Vector2(17, 10), 27, 20, 108, 20, jumpTimer/4, true);
            animationLarge = new Animation(Content.Load<Texture2D>("Enemies/Whaloon/WhaloonLarge"),
                new Vector2(31, 15), 46, 30, 184, 30, jumpTimer/4, true);
            animationInflate = new Animation(Content.Load<Texture2D>("Enemies/Whaloon/WhaloonExplode"),
                new Vector2(31, 15), 41, 30, 164, 30, 5, false);
            animationExplode = new Animation(Content.Load<Texture2D>("Explosion"),
                new Vector2(24, 24), 48, 48, 432, 48, 4, false);
            animationDetonate = new Animation(Content.Load<Texture2D>("ExplosionFire"),
                new Vector2(24, 24), 48, 48, 432, 48, 4, false);
            pointer = new Animation(Content.Load<Texture2D>("Enemies/Whaloon/WhaloonPointer"),
                Vector2.Zero, 25, 25, 200, 25, 0, false);

            // Frame 3 is the pose Update shows at the start of each impulse cycle.
            animationSmall.ImageIndex = 3;
            animationMedium.ImageIndex = 3;
            animationLarge.ImageIndex = 3;
        }

        /// <summary>
        /// Detonation starts when the player's position, raised by 15, is within 30 of the Whaloon.
        /// The inflate animation's starting frame depends on health tier: 0 in the healthiest tier,
        /// 1 in the middle, 2 in the lowest. A more damaged Whaloon therefore starts fewer frames
        /// from frame 3, where the blast happens.
        /// </summary>
        public override void Update(Controller Control, List<Projectile> Projectiles, Guy Guy)
        {
            //If it is not detonating
            if (!isDetonating)
            {
                //If close enough
                if (Vector2.Distance(Guy.Position + new Vector2(0, -15), position) < 30)
                {
                    //Start detonating during next animation
                    isDetonating = true;

                    //Detonate on final frame
                    if (health <= maxHealth / 3)
                        animationInflate.ImageIndex = 2;
                    //Detonate on second-to-last frame
                    else if (health <= maxHealth / 3 * 2)
                        animationInflate.ImageIndex = 1;
                    //Detonate on third-to-last frame
                    else if (health <= maxHealth)
                        animationInflate.ImageIndex = 0;
                }

                //Rotate horizontally
                if (Guy.Position.X > position.X + radius)
                {
                    // Facing and velocity.X change only when the player is more than radius away
                    // horizontally; inside that band both are left as they were.
                    isMirrored = false;
                    velocity.X = 1;
                }
                else if (Guy.Position.X < position.X - radius)
                {
                    isMirrored = true;
                    velocity.X = -1;
                }

                //Increment timer
                timer++;

                //Jump once
                if (timer > jumpTimer)
                {
                    //Reset velocity
                    velocity.Y = -0.5f;

                    //Track on vertical axis
                    if (Guy.Position.Y - radius < position.Y - radius)
                        velocity.Y -= 0.3f;
                    else if(Guy.Position.Y - radius > position.Y + radius)
                        velocity.Y += 0.3f;

                    //Set the sound's pan stereo
                    float Volume = 0, Distance = Vector2.Distance(Control.camera.Position, position), Pan = 0;
                    // Reached just after an impulse. velocity.Y was reset to -0.5, then made -0.8
                    // if the player is higher, or -0.2 if the player is more than twice radius
                    // lower. Adding 1/60 per tick for 60 ticks adds 1.0, so a -0.5 impulse ends at
                    // +0.5, and a -0.8 one at +0.2, when the next fires.
                    if (Distance <= Constants.HearingRange)
                    {
                        // Linear falloff: volume is 1 at the camera and 0 at HearingRange; pan is
                        // the horizontal offset over the range, so it lies between -1 and 1 inside
                        // it.
                        Volume = 1 - Distance / Constants.HearingRange;
                        Pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                    }

                    //Play a jump sound
                    if (health <= maxHealth / 3)
                        Control.soundDictionary["WhaloonJump2"].Play(Volume * Constants.SFXVolume, 0, Pan);
                    else if (health <= maxHealth / 3 * 2)
                        Control.soundDictionary["WhaloonJump1"].Play(Volume * Constants.SFXVolume, 0, Pan);
                    else if (health <= maxHealth)
                        Control.soundDictionary["WhaloonJump0"].Play(Volume * Constants.SFXVolume, 0, Pan);

                    //Reset timer
                    timer = 0;
                }

                //Increment downward velocity
                velocity.Y += 1f / jumpTimer;

                //Move by velocity
                position += velocity;

                //Grow larger with health
                if (health <= maxHealth / 3)
                    radius = 15;
                else if (health <= maxHealth / 3 * 2)
                    radius = 10;
                else if (health <= maxHealth)
                    radius = 8;

                //Update animations
                animationSmall.Update();
                // The frame index is advanced here, but the phase checks below overwrite it, so
                // the pose follows timer.
                animationMedium.Update();
                animationLarge.Update();

                //Charge up
                if (timer < jumpTimer / 6)
                {
                    // With jumpTimer 60 the integer cut points are 10, 10 + 50 / 3 = 26 and 10 +
                    // 16 * 2 = 42. Ticks 0-9 show frame 3, 10-25 frame 0, 26-41 frame 1, and 42-59
                    // frame 2; timer 60 matches none and keeps the last frame.
                    animationLarge.ImageIndex = 3;
                    animationMedium.ImageIndex = 3;
                    animationSmall.ImageIndex = 3;
                }
                //Launch out
                else if (timer < jumpTimer / 6 + (jumpTimer - jumpTimer / 6) / 3)
                {
                    animationLarge.ImageIndex = 0;
                    animationMedium.ImageIndex = 0;
                    animationSmall.ImageIndex = 0;
                }
                //Coast
                else if (timer < jumpTimer / 6 + (jumpTimer - jumpTimer / 6) / 3 * 2)
                {
                    animationLarge.ImageIndex = 1;
                    animationMedium.ImageIndex = 1;
                    animationSmall.ImageIndex = 1;
                }
                //Stab down
                else if (timer < jumpTimer)
                {
                    animationLarge.ImageIndex = 2;
                    animationMedium.ImageIndex = 2;
                    animationSmall.ImageIndex = 2;
                }

                //Update base
                base.Update(Control, Projectiles, Guy);

                //Die
                if (health <= 1)
                {
                    //Death explosion
                    Control.particles.Add(new Particle(animationExplode, position, -0.01f, 36));

                    //Set the sound's pan stereo
                    float Volume = 0, Distance = Vector2.Distance(Control.camera.Position, position), Pan = 0;
                    if (Distance <= Constants.HearingRange)
                    {
                        Volume = 1 - Distance / Constants.HearingRange;
                        Pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                    }

                    //Explode
                    Control.soundDictionary["Explosion1"].Play(Volume * Constants.SFXVolume, 0, Pan);
                    // Death is checked after the base update and triggers at health 1 or below,
                    // spawning the explosion particle and playing its sound before deactivating.
                    isActive = false;
                }
            }
            //If it is detonating
            else if (isDetonating)
            {
                //Detonate on final animation frame
                animationInflate.Update();

                //Increase radius
                if (animationInflate.ImageIndex == 2)
                {
                    // At the second-to-last inflate frame the radius jumps to 20.
                    radius = 20;
                }

                // Frame 3 is the blast: a fire explosion scaled by 1.5 and a sound, then
                // deactivation. base.Update is not called anywhere on this path.
                if (animationInflate.ImageIndex == 3)
                {
                    Particle Detonation = new Particle(animationDetonate, position, -0.01f, 36);
                    Detonation.Scale = new Vector2(1.5f, 1.5f);
                    Control.particles.Add(Detonation);

                    //Set the sound's pan stereo
                    float Volume = 0, Distance = Vector2.Distance(Control.camera.Position, position), Pan = 0;
                    if (Distance <= Constants.HearingRange)
                    {
                        Volume = 1 - Distance / Constants.HearingRange;
                        Pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                    }

                    //Play detonate sound
                    Control.soundDictionary["Explosion0"].Play(Volume * Constants.SFXVolume, 0, Pan);
                    isActive = false;
                }
            }
            
            //Check if offscreen
            point = Vector2.Zero;
            // The view box is 160 either side and 100 up or down from the camera; each axis of
            // point becomes -1, 0 or 1.
            if(position.X < Control.camera.Position.X - 160)
                point.X = -1;
            if (position.X > Control.camera.Position.X + 160)
                point.X = 1;
            if (position.Y < Control.camera.Position.Y - 100)
                point.Y = -1;
            if (position.Y > Control.camera.Position.Y + 100)
                point.Y = 1;
            // Frozen so the chosen direction frame holds.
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
                // Reached only when point is zero, that is inside the view, since all eight
                // outside directions are matched above.
                point = Vector2.Zero;
                pointer.ImageSpeed = 1;
            }
            
            // Saved for Draw, which has no Controller.
            cPos = Control.camera.Position;
        }

        /// <summary>
        /// The body sprite follows the health tier; if health exceeds maxHealth no tier matches and
        /// no body sprite is drawn.
        /// </summary>
        public override void Draw(SpriteBatch SpriteBatch)
        {
            //If it isn't detonating
            if(!isDetonating)
            {
                //Draw main sprite
                if (health <= maxHealth / 3)
                    animationLarge.Draw(SpriteBatch, position, Color.White, 0, 1, 0, isMirrored);
                else if (health <= maxHealth / 3 * 2)
                    animationMedium.Draw(SpriteBatch, position, Color.White, 0, 1, 0, isMirrored);
                else if (health <= maxHealth)
                    animationSmall.Draw(SpriteBatch, position, Color.White, 0, 1, 0, isMirrored);
            }
            //If it is detonating
            else if(isDetonating)
                animationInflate.Draw(SpriteBatch, position, Color.White, 0, 1, 0, isMirrored);

            //If offscreen, point to it
            if (point != Vector2.Zero)
            {
                Vector2 Position = point * 50;
                float BaseScale = 1;
                float Distance = Vector2.Distance(cPos, position);
                float Limit = 0.5f;

                // With Limit 0.5 the thresholds run 400, 360, 320 … 120. A Whaloon 300 away (over
                // 280) gets scale 0.43, and one within 120 gets full size.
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

                // Clamped into the view with the scaled 25-pixel pointer size taken off the right
                // and bottom limits; at scale 0.43 the right limit is camera X + 160 - 10.75.
                Position.X = MathHelper.Clamp(position.X, cPos.X - 160, cPos.X + 160 - (25 * BaseScale));
                Position.Y = MathHelper.Clamp(position.Y, cPos.Y - 100, cPos.Y + 100 - (25 * BaseScale));
                pointer.Draw(SpriteBatch, Position, Color.White, 0, BaseScale, -0.81f, false);
            }

            base.Draw(SpriteBatch);
        }
    }
}
