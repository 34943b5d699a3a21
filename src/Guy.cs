/*
 * The class simulates a keyboard-driven player that walks, jumps, fires and lands on horizontal
 * floor lines. LoadContent must run before Update or Draw, because it fills the animation array
 * those methods index. Update keeps a fixed order each frame: friction, ResolveInput, gravity,
 * ResolveIntersection, fall-speed clamp, moving the position, camera tracking, then
 * ResolveAnimation. Shots, muzzle-flare particles and sounds all go through the Controller passed
 * in. Kill switches on a hurt state that blocks input, and the next landing while hurt sets the
 * dead state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Underwater
{
    public class Guy
    {
        /// <summary>
        /// Ten slots chosen by animationIndex, as ResolveAnimation assigns them. 0 is used with no
        /// horizontal key, 1 with Left or Right, 2 to 4 in the air by vertical speed, 5 for firing
        /// on the ground, 6 for pressing against a slide, 7 for the spin, 8 once hurt and 9 once
        /// dead.
        /// </summary>
        private AnimationEffect[] animation;

        private Animation bullet;
        private Animation muzzleFlare;
        private Animation impact;

        /// <summary>
        /// The previous frame's state is kept beside the current one so a jump starts only on the
        /// frame Z goes from up to down.
        /// </summary>
        private KeyboardState keyboard;
        private KeyboardState oldKeyboard;

        private Vector2 position;
        private Vector2 velocity;
        private Vector2 origin;

        /// <summary>
        /// Reset to 0.2 at the start of every Update, so any reduction made by ResolveInput lasts
        /// only for frames where Down and X stay held.
        /// </summary>
        private float gravity;
        private float maxSpeed;
        private float fallSpeed;
        private float jumpHeight;
        private float acceleration;
        /// <summary>
        /// Subtracted from the size of velocity.X every frame. Update sets it to 0 while hurt and
        /// to 0.05 once dead, and it keeps that value on later frames.
        /// </summary>
        private float friction;
        private float projectileSize;
        private float bulletSpeed;
        private float power;
        private float radius;
        /// <summary>
        /// Number of frames X must be held before a shot. The timer must exceed it, so with 15 the
        /// first shot comes on the 16th held frame and then every 16 frames after that.
        /// </summary>
        private float reloadSpeed;

        private int animationIndex;
        private int timer;
        private int score;
        /// <summary>
        /// Type of the floor line last landed on, which chooses the step sound: 0 stone, 1 metal, 2
        /// marble, 3 wood; other values play nothing.
        /// </summary>
        private int stepType;
        /// <summary>
        /// Index into the Lines list of the floor last landed on; it stays 0 until the first
        /// landing.
        /// </summary>
        private int lineIndex;
        private int enemiesKilled;

        private bool isMirrored;
        private bool isTouchingGround;
        /// <summary>
        /// True while on the ground and still moving against the pressed direction; jumping in this
        /// state starts a spin.
        /// </summary>
        private bool isSliding;
        private bool isSpinning;
        private bool isFiring;
        /// <summary>
        /// Set only by Kill; it stops input processing and makes the next landing set isDead.
        /// </summary>
        private bool isHurt;
        private bool isDead;

        /// <summary>
        /// After a landing, Y equals the floor line's height, so this point marks the character's
        /// feet.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Vector2 Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }
        public float Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        public float Power
        {
            get { return power; }
            set { power = value; }
        }

        public float ReloadSpeed
        {
            get { return reloadSpeed; }
            set { reloadSpeed = value; }
        }

        public float BulletSpeed
        {
            get { return bulletSpeed; }
            set { bulletSpeed = value; }
        }
        public int Score
        {
            get { return score; }
            set { score = value; }
        }

        /// <summary>
        /// True means facing left; Left sets it, Right clears it, and Kill sets it against the
        /// knockback.
        /// </summary>
        public bool IsMirrored
        {
            get { return isMirrored; }
            set { isMirrored = value; }
        }
        public bool IsTouchingGround
        {
            get { return isTouchingGround; }
            set { isTouchingGround = value; }
        }

        public bool IsDead
        {
            get { return isDead; }
        }
        public bool IsHurt
        {
            get { return isHurt; }
        }

        public int LineIndex
        {
            get { return lineIndex;}
        }

        public int EnemiesKilled
        {
            get { return enemiesKilled; }
            set { enemiesKilled = value; }
        }

        /// <summary>
        /// Starts at rest, not hurt or dead. Origin (12, 28) matches the 28-pixel frame height, so
        /// sprites are anchored at their bottom edge, where the feet-based position sits.
        /// </summary>
        public Guy(Vector2 Position)
        {
            position = Position;
            velocity = Vector2.Zero;
            origin = new Vector2(12, 28);

            acceleration = 0.12f;
            friction = 0.06f;
            reloadSpeed = 15;
            jumpHeight = 4;
            maxSpeed = 2;
            fallSpeed = 4;
            radius = 12;
            power = 1;
            animationIndex = 0;
            bulletSpeed = 3;
            stepType = 0;
            enemiesKilled = 0;

            isHurt = false;
            isDead = false;
        }

        /// <summary>
        /// Loads the shared sheet and builds all animation slots. ResolveAnimation overwrites
        /// TilePosition.Y for slots 1 to 9 every frame, so the row those slots start on only
        /// matters before the first Update; slot 0 keeps the row it is built with.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            animation = new AnimationEffect[10];

            Texture2D animationSheet = Content.Load<Texture2D>("Player");

            animation[0] = new AnimationEffect(animationSheet, origin, 25, 28, 200, 28, 10, true);
            animation[1] = new AnimationEffect(animationSheet, new Vector2(200,0) ,origin, 25, 28, 250, 28, 5, true);
            animation[2] = new AnimationEffect(animationSheet, new Vector2(474, 0), origin, 24, 27, 24, 27, 0, false);
            animation[3] = new AnimationEffect(animationSheet, new Vector2(498, 0), origin, 24, 27, 24, 27, 0, false);
            animation[4] = new AnimationEffect(animationSheet, new Vector2(522, 0), origin, 24, 27, 48, 27, 5, true);
            animation[5] = new AnimationEffect(animationSheet, origin, 25, 28, 25, 28, 0, false);
            animation[6] = new AnimationEffect(animationSheet, new Vector2(450, 0), origin, 24, 28, 24, 28, 0, false);
            animation[7] = new AnimationEffect(animationSheet, new Vector2(1, 114), origin + new Vector2(4,4), 32, 32, 256, 32, 3, true);
            animation[8] = new AnimationEffect(animationSheet, new Vector2(26,28), origin + new Vector2(0,-2), 24, 27, 54, 27, 3, true);
            animation[9] = new AnimationEffect(animationSheet, new Vector2(75, 28), origin + new Vector2(0,-2), 30, 27, 30, 27, 0, false);


            animation[0].ColourConvert(new Color(238,244,0), new Color(200,200,200));

            bullet = new Animation(Content.Load<Texture2D>("Bullet"), new Vector2(0,2), 11, 5, 55, 5, 2, true);
            muzzleFlare = new Animation(animationSheet, new Vector2(80, 80), new Vector2(0, 2), 7, 5, 28, 5, 0, false);
            impact = new Animation(animationSheet, new Vector2(80,86), new Vector2(12,6), 12, 12, 12, 12, 0, false);
        }

        /// <summary>
        /// ResolveInput runs after friction, so this frame's acceleration is not eaten by friction.
        /// Gravity is added before ResolveIntersection, so a character standing on a line always
        /// arrives with a small downward speed and gets snapped back onto it.
        /// </summary>
        public void Update(Controller Control, List<Line> Lines, Camera Camera)
        {
            oldKeyboard = keyboard;
            keyboard = Keyboard.GetState();

            gravity = 0.2f;
            fallSpeed = 4;


            // Hurt and dead override the normal friction so a knocked-back body keeps or slowly
            // loses its horizontal speed.
            if (isHurt == true)
                friction = 0;

            if (isDead == true)
                friction = 0.05f;

            // Speeds smaller than one friction step snap to zero so the value cannot flip sign
            // around zero. For example, 0.05 with friction 0.06 becomes 0.
            if (Math.Abs(velocity.X) >= friction)
                velocity.X -= friction * Math.Sign(velocity.X);
            else
                velocity.X = 0;

            ResolveInput(Control);

            // A jump sets velocity.Y to -4 in ResolveInput, and this makes it -3.8 before the
            // position moves.
            velocity.Y += gravity;

            ResolveIntersection(Lines,Control);



            // Clamped again because gravity was added after ResolveInput's clamp. For example, 4
            // plus 0.2 gives 4.2, which is clamped back to 4.
            if (velocity.Y > fallSpeed)
                velocity.Y = fallSpeed;


            position += velocity;


            Camera.TrackPosition(this);

            ResolveAnimation(Control);
            animation[animationIndex].Update();
        }

        /// <summary>
        /// Treats each line as a flat floor at Point0.Y spanning Point0.X to Point1.X, widened by 3
        /// pixels on each side. It runs before the position moves, so it tests the position
        /// predicted for after the move. It also keeps the character inside the 0 to 1280
        /// horizontal range.
        /// </summary>
        private void ResolveIntersection(List<Line> Lines, Controller Control)
        {
            float Height = float.MaxValue;
            int index = 0;

            for (int i = 0; i < Lines.Count; i++)
            {
                if (position.X + 3 >= Lines[i].Point0.X && position.X - 3 <= Lines[i].Point1.X)
                {
                    // Only lines below a point one step back and one pixel up are candidates, so a
                    // floor already passed from below is ignored. Of those, the loop keeps the
                    // highest, meaning the smallest Y.
                    if (position.Y - velocity.Y - 1 < Lines[i].Point0.Y)
                    {
                        if (Lines[i].Point0.Y < Height)
                        {
                            index = i;
                            Height = Lines[i].Point0.Y;
                        }
                    }
                }
            }

            if (Height != float.MaxValue)
            {
                // Lands only while falling or at rest. For example, Y 100 with velocity 3 against
                // a line at 102: 100 - 3 - 1 = 96 is below 102, and 100 + 3 = 103 reaches 102, so
                // Y snaps to 102 and the velocity becomes 0.
                if (position.Y + velocity.Y >= Height  && velocity.Y >= 0)
                {
                    isTouchingGround = true;
                  

                    stepType = Lines[index].Type;
                    position.Y = Height;
                    // A character standing still arrives here each frame with exactly one gravity
                    // step of speed (0.2), so this test plays the step sound only on a real fall,
                    // not every frame.
                    if (velocity.Y > gravity)
                    {
                        if (stepType == 0)
                            Control.soundDictionary["StepStone"].Play(Constants.SFXVolume, 0, 0);
                        else if (stepType == 1)
                            Control.soundDictionary["StepMetal"].Play(Constants.SFXVolume, 0, 0);
                        else if (stepType == 2)
                            Control.soundDictionary["StepMarble"].Play(Constants.SFXVolume, 0, 0);
                        else if (stepType == 3)
                            Control.soundDictionary["StepWood"].Play(Constants.SFXVolume, 0, 0);
                    }

                    lineIndex = index;

                    velocity.Y = 0;

                    // Landing after Kill turns the hurt state into death. The first frame after
                    // Kill has velocity.Y at -2.8, so no landing can happen until the body starts
                    // to fall.
                    if (isHurt == true)
                    {
                        isDead = true;
                    }
                }
            }

            // Walking off a ledge leaves velocity.Y at 0.2 on the first frame, which is not above
            // gravity. The ground flag therefore clears one frame later, when velocity.Y reaches
            // 0.4.
            if (velocity.Y > gravity)
            {
                isTouchingGround = false;
            }

            // Radius is used only as half-width against the screen edges. A hurt body bounces by
            // reversing its horizontal speed; otherwise it just stops.
            if (position.X - radius < 0)
            {
                if (isHurt == true)
                {
                    velocity.X = -velocity.X;
                }
                else
                    velocity.X = 0;
                position.X = radius;
            }
            if (position.X + radius > 1280)
            {
                if (isHurt == true)
                {
                    velocity.X = -velocity.X;
                }
                else
                {
                    velocity.X = 0;
                }
                position.X = 1280 - radius;
            }
        }

        /// <summary>
        /// Does nothing while hurt or dead. Builds an aim vector from the arrow keys, applies
        /// acceleration, fires, and handles jumps and the Down+X slow fall.
        /// </summary>
        private void ResolveInput(Controller Control)
        {
            if (isHurt == false && isDead == false)
            {
                Vector2 Aim = Vector2.Zero;

                if (keyboard.IsKeyDown(Keys.Left))
                {


                    // Acceleration is added only while under the speed limit, so one step can
                    // overshoot: -1.96 becomes -2.08, and the else branch clamps it to -2 on the
                    // next frame.
                    if (velocity.X > -maxSpeed)
                    {
                        velocity.X -= acceleration;

                        if (isTouchingGround == true)
                        {
                            if (velocity.X > 0)
                            {
                                isSliding = true;
                            }
                            else
                            {
                                isSliding = false;
                            }
                        }
                    }
                    else
                    {
                        velocity.X = -maxSpeed;
                    }
                    Aim.X = -1;
                }
                // Checked after Left, so with both keys held the two accelerations roughly cancel
                // and the aim points right.
                if (keyboard.IsKeyDown(Keys.Right))
                {
                    if (velocity.X < maxSpeed)
                    {
                        velocity.X += acceleration;

                        if (isTouchingGround == true)
                        {
                            if (velocity.X < 0)
                            {
                                isSliding = true;
                            }
                            else
                            {
                                isSliding = false;
                            }
                        }
                    }
                    else
                    {
                        velocity.X = maxSpeed;
                    }
                    Aim.X = 1;
                }

                // Vertical keys clear the horizontal aim. Up is checked last, so it wins when Up
                // and Down are both held.
                if (keyboard.IsKeyDown(Keys.Down))
                {
                    Aim.Y = 1;
                    Aim.X = 0;
                }
                if (keyboard.IsKeyDown(Keys.Up))
                {
                    Aim.Y = -1;
                    Aim.X = 0;
                }

                // With no arrow held, shots go the way the character faces.
                if (Aim == Vector2.Zero)
                {
                    if (isMirrored == true)
                    {
                        Aim.X = -1;
                    }
                    else
                    {
                        Aim.X = 1;
                    }
                }

                // The timer counts only while X is held. While spinning, the reload check is
                // skipped and shots are timed by the spin animation instead.
                if (keyboard.IsKeyDown(Keys.X))
                {
                    isFiring = true;
                    timer++;

                    if (isSpinning == false)
                    {
                        if (timer > reloadSpeed)
                        {

                            Vector2 BulletOffset = Vector2.Zero;

                            // Pixel offsets from the feet to the gun barrel for each pose and aim,
                            // set separately for each facing.
                            if (animationIndex == 1)
                            {
                                BulletOffset = new Vector2(0, -10);

                                if (keyboard.IsKeyDown(Keys.Up))
                                {
                                    if (isMirrored == false)
                                    {
                                        BulletOffset = new Vector2(-3, -14);
                                    }
                                    else
                                    {
                                        BulletOffset = new Vector2(3, -15);
                                    }
                                }
                                if (keyboard.IsKeyDown(Keys.Down))
                                {
                                    if (isMirrored == false)
                                    {
                                        BulletOffset = new Vector2(2, -6);
                                    }
                                    else
                                    {
                                        BulletOffset = new Vector2(1, -7);
                                    }
                                }
                                // These running frames sit one pixel higher, so the barrel offset
                                // follows them.
                                if (animation[animationIndex].ImageIndex == 3 || animation[animationIndex].ImageIndex == 4 || animation[animationIndex].ImageIndex == 8 || animation[animationIndex].ImageIndex == 9)
                                {
                                    BulletOffset.Y -= 1;
                                }
                            }
                            if (animationIndex == 5)
                            {
                                BulletOffset = new Vector2(0, -10);

                                if (keyboard.IsKeyDown(Keys.Up))
                                {
                                    if (isMirrored == false)
                                    {
                                        BulletOffset = new Vector2(-6, -14);
                                    }
                                    else
                                    {
                                        BulletOffset = new Vector2(7, -15);
                                    }
                                }
                                if (keyboard.IsKeyDown(Keys.Down))
                                {
                                    if (isMirrored == false)
                                    {
                                        BulletOffset = new Vector2(2, -6);
                                    }
                                    else
                                    {
                                        BulletOffset = new Vector2(1, -7);
                                    }
                                }
                            }
                            if (animationIndex == 6)
                            {
                                BulletOffset = new Vector2(0, -10);
                            }
                            if (animationIndex >= 2 && animationIndex <= 4)
                            {
                                BulletOffset = new Vector2(0, -11);

                                if (keyboard.IsKeyDown(Keys.Up))
                                {
                                    if (isMirrored == false)
                                    {
                                        BulletOffset = new Vector2(-6, -14);
                                    }
                                    else
                                    {
                                        BulletOffset = new Vector2(7, -15);
                                    }
                                }
                                if (keyboard.IsKeyDown(Keys.Down))
                                {
                                    if (isMirrored == false)
                                    {
                                        BulletOffset = new Vector2(-1, -10);
                                    }
                                    else
                                    {
                                        BulletOffset = new Vector2(2, -11);
                                    }
                                }
                            }

                            if (isMirrored == true)
                            {
                                BulletOffset.Y += 1;
                            }

                            if (isSpinning == false)
                            {

                                Control.AddProjectile(bullet, impact, position + BulletOffset + Aim * 8, Aim * bulletSpeed, power, projectileSize);
                                
                                // Volume falls off linearly with distance from the camera. Pan is
                                // the horizontal offset over the same range, so it stays between
                                // -1 and 1. For example, at half the hearing range the volume is
                                // 0.5. Beyond the range, both stay 0.
                                float Volume = 0;
                                float DistanceFrom = Vector2.Distance(Control.camera.Position, position);
                                float Pan = 0;
                                if (DistanceFrom <= Constants.HearingRange)
                                {
                                    Volume = 1 - DistanceFrom / Constants.HearingRange;
                                    Pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                                }


                                // Picks one of the flare frames 0 to 3 at random for each shot.
                                muzzleFlare.ImageIndex = Constants.Random.Next(4);
                                if (Aim.X != 0)
                                {
                                    // A horizontal flare is pushed 4 pixels further out than the
                                    // bullet spawn point.
                                    BulletOffset.X += 4 * Math.Sign(Aim.X);
                                }
                                Particle MuzzleFlare = new Particle(muzzleFlare, position + BulletOffset + Aim * 8, -0.12f, 3);
                                MuzzleFlare.Rotation = (float)Math.Atan2(Aim.Y, Aim.X);
                                Control.particles.Add(MuzzleFlare);

                                Control.soundDictionary["Gun"].Play(Volume * Constants.SFXVolume, 0, Pan); 
                            }
                            timer = 0;

                        }
                    }
                    else
                    {
                        // Fires on frames where slot 7's Timer equals 1. The spin frame modulo 4
                        // picks the axis: down, down-right, right, then down-left. The diagonal
                        // vectors have a length of about 1.22, so those shots move faster than the
                        // axis-aligned ones.
                        if (animation[7].Timer == 1)
                        {
                            if (animation[7].ImageIndex % 4 == 0)
                            {
                                Aim = new Vector2(0, 1);
                            }
                            else if (animation[7].ImageIndex % 4 == 1)
                            {
                                Aim = new Vector2(0.866f, 0.866f);
                            }
                            else if (animation[7].ImageIndex % 4 == 2)
                            {
                                Aim = new Vector2(1, 0f);
                            }
                            else if (animation[7].ImageIndex % 4 == 3)
                            {
                                Aim = new Vector2(-0.866f, 0.866f);
                            }

                            

                            // Each spin shot sends a pair of bullets in opposite directions, each
                            // with a flare. The second flare is turned half a circle to match its
                            // bullet.
                            Control.AddProjectile(bullet, impact, position + Aim * 8, Aim * bulletSpeed, power, projectileSize);
                            Control.AddProjectile(bullet, impact, position + Aim * -8, Aim * -bulletSpeed, power, projectileSize);

                            Particle MuzzleFlare = new Particle(muzzleFlare, position + Aim * 8, -0.12f, 3);
                            MuzzleFlare.Rotation = (float)Math.Atan2(Aim.Y, Aim.X);
                            Control.particles.Add(MuzzleFlare);

                            MuzzleFlare = new Particle(muzzleFlare, position + Aim * -8, -0.12f, 3);
                            MuzzleFlare.Rotation = (float)Math.Atan2(Aim.Y, Aim.X) + MathHelper.Pi;
                            Control.particles.Add(MuzzleFlare);


                            float Volume = 0;
                            float DistanceFrom = Vector2.Distance(Control.camera.Position, position);
                            float Pan = 0;
                            if (DistanceFrom <= Constants.HearingRange)
                            {
                                Volume = 1 - DistanceFrom / Constants.HearingRange;
                                Pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                            }
                            Control.soundDictionary["Gun"].Play(Volume * Constants.SFXVolume, 0, Pan);
                        }
                    }
                }
                else
                {
                    // Releasing X resets the count, so the next press waits the full reload time
                    // again.
                    isFiring = false;
                    timer = 0;
                }

                if (isTouchingGround == true)
                {
                    // A jump needs both ground contact and a fresh press of Z. Jumping from a
                    // slide adds 1.5 to the jump speed (5.5 instead of 4), starts the spin and
                    // rewinds slot 7 to its first frame.
                    if (keyboard.IsKeyDown(Keys.Z) && !oldKeyboard.IsKeyDown(Keys.Z))
                    {
                        if (isSliding == true)
                        {
                            velocity.Y = -jumpHeight-1.5f;
                            isSpinning = true;
                            isTouchingGround = false;
                            animation[7].ImageIndex = 0;
                        }
                        else
                        {
                            velocity.Y = -jumpHeight;
                            isTouchingGround = false;
                        }
                    }
                }
                if (keyboard.IsKeyDown(Keys.Down) == true && isSpinning == false)
                {
                    if (keyboard.IsKeyDown(Keys.X))
                    {

                        // Holding Down and X slows the fall according to power. Power 1 changes
                        // nothing. Power 3 would bring gravity to 0 before the 0.1 floor applies,
                        // and the fall cap to 3. Power 7 or more gives a fall cap of 1.
                        gravity -= (power - 1) / 10;
                        if (gravity < 0.1)
                            gravity = 0.1f;

                        fallSpeed = 4 - (power - 1) / 2;
                        if (fallSpeed < 1)
                            fallSpeed = 1;
                    }
                }


                if (velocity.Y > fallSpeed)
                {
                    velocity.Y = fallSpeed;
                }

                // Sliding exists only on the ground, and touching the ground ends a spin. The flag
                // here comes from the previous frame's collision, or was just cleared by a jump.
                if (isTouchingGround == false)
                {
                    isSliding = false;
                }
                else
                {
                    isSpinning = false;
                }
            }
        }

        /// <summary>
        /// Later assignments override earlier ones, giving a priority order. Pressed direction
        /// first, then slide, airborne, firing, and spin last. The tile row is then written into
        /// slots 1 to 9.
        /// </summary>
        public void ResolveAnimation(Controller Control)
        {
            if (isDead == false && isHurt == false)
            {
                if (velocity.X == 0 && isTouchingGround == true && isFiring == false)
                {
                    isSliding = false;
                    animationIndex = 0;
                }


                if (keyboard.IsKeyDown(Keys.Left))
                {
                    isMirrored = true;
                    animationIndex = 1;
                }
                else if (keyboard.IsKeyDown(Keys.Right))
                {
                    isMirrored = false;
                    animationIndex = 1;
                }
                else
                {
                    animationIndex = 0;
                }

                if (keyboard.IsKeyDown(Keys.Left) && keyboard.IsKeyDown(Keys.Right))
                {
                    animationIndex = 0;
                }

                if (isSliding == true)
                {
                    if ((keyboard.IsKeyDown(Keys.Left) && velocity.X > 0) || (keyboard.IsKeyDown(Keys.Right) && velocity.X < 0))
                    {
                        animationIndex = 6;
                    }
                    else
                    {
                        animationIndex = 0;
                    }
                }

                // In the air, the thresholds -1 and 1 pick rising, apex or falling. For example,
                // velocity.Y -0.5 gives slot 3.
                if (isTouchingGround == false)
                {
                    animationIndex = 2;

                    if (velocity.Y < -1)
                    {
                        animationIndex = 2;
                    }
                    else if (velocity.Y < 1)
                    {
                        animationIndex = 3;
                    }
                    else
                    {
                        animationIndex = 4;
                    }

                }
                // Firing selects sheet row 1, 2 or 3 for forward, up or down. Multiplied by 28,
                // these give tile Y 28, 56 or 84. Standing fire switches to slot 5, while running
                // keeps slot 1 and only changes the row.
                int animationSelect = 0;

                if (isFiring == true)
                {
                    if (keyboard.IsKeyDown(Keys.Down))
                    {
                        animationSelect = 3;
                        if (isTouchingGround == true && animationIndex != 1)
                        {
                            animationIndex = 5;
                        }
                    }
                    else if (keyboard.IsKeyDown(Keys.Up))
                    {
                        animationSelect = 2;
                        if (isTouchingGround == true && animationIndex != 1)
                        {
                            animationIndex = 5;
                        }
                    }
                    else
                    {
                        animationSelect = 1;
                        if (isTouchingGround == true && animationIndex != 1)
                        {
                            animationIndex = 5;
                        }
                    }
                }

                animationSelect *= 28;

                // The spin uses its own row at Y 114 and overrides every earlier choice.
                if (isSpinning == true)
                {
                    animationSelect = 114;
                    animationIndex = 7;
                }

                if (animationIndex == 8 || animationIndex == 9)
                {
                    animationSelect = 28;
                }

                // Starts at 1, so slot 0 always keeps its original row.
                for (int i = 1; i < animation.Length; ++i)
                {
                    animation[i].TilePosition = new Vector2(animation[i].TilePosition.X, animationSelect);
                }

                // Footsteps play on running frames 0 and 5, at the start of each frame, using the
                // last floor's type.
                if (animationIndex == 1)
                {
                    if (animation[animationIndex].ImageIndex == 0 || animation[animationIndex].ImageIndex == 5)
                    {
                        if (animation[animationIndex].Timer == 0)
                        {
                            if (stepType == 0)
                                Control.soundDictionary["StepStone"].Play(Constants.SFXVolume, 0, 0);
                            else if (stepType == 1)
                                Control.soundDictionary["StepMetal"].Play(Constants.SFXVolume, 0, 0);
                            else if (stepType == 2)
                                Control.soundDictionary["StepMarble"].Play(Constants.SFXVolume, 0, 0);
                            else if (stepType == 3)
                                Control.soundDictionary["StepWood"].Play(Constants.SFXVolume, 0, 0);
                        }
                    }
                }


            }
            else
            {
                // Dead is checked after hurt, so once both are set the dead slot wins.
                if (isHurt == true)
                {
                    animationIndex = 8;
                    animation[animationIndex].TilePosition = new Vector2(animation[animationIndex].TilePosition.X, 28);
                }
                if (isDead == true)
                {
                    animationIndex = 9;
                    animation[animationIndex].TilePosition = new Vector2(animation[animationIndex].TilePosition.X, 28);
                }
            }
        }

        /// <summary>
        /// Knocks the character up at speed 3 and sideways at twice Direction. It turns the
        /// character to face against the push, so a negative Direction makes it face right.
        /// </summary>
        public void Kill(int Direction)
        {
            isHurt = true;

            velocity.Y = -3;
            velocity.X = Direction * 2;

            if (Direction < 0)
            {
                isMirrored= false;
            }
            else
            {
                isMirrored = true;
            }
        }



        /// <summary>
        /// Draws whichever slot ResolveAnimation last chose, flipped by the facing flag.
        /// </summary>
        public void Draw(SpriteBatch Spritebatch)
        {
            animation[animationIndex].Draw(Spritebatch, position, Color.White, 0, 1, 0.01f, isMirrored);
        }


    }
}
