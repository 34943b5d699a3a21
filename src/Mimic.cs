/*
 * An enemy that follows Guy sideways, jumps when its projected position meets Guy's, and relocates
 * by shrinking away and regrowing next to Guy. Each Update sets the direction and jump flags from
 * Guy's motion. It then either animates scale with physics paused, or runs friction, ResolveInput,
 * gravity, ResolveIntersection against the lines, movement and ResolveAnimation in that order.
 * Once base.Update leaves it inactive, it turns into a death sequence that floats up and shrinks
 * before it finally goes inactive. Draw picks one of ten strips cut from a single sheet and scales
 * it by scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;

namespace Underwater
{
    public class Mimic : Enemy
    {
        public float Scale { get { return scale; } }

        /* Private Variables */
        bool isLeft;
        /// <summary>
        /// isLeft and isRight come from Guy's X with a dead zone of half the radius on each side,
        /// so both cannot be true at once; with neither, the mimic only loses speed to friction.
        /// </summary>
        bool isRight;
        /// <summary>
        /// Set in Update when the mimic's projected X falls within radius of Guy's projected X;
        /// ResolveInput jumps on it while grounded.
        /// </summary>
        bool isZ;

        /// <summary>
        /// Marks that the death sequence has finished, so neither the dying branch nor the revive
        /// in the living branch runs again.
        /// </summary>
        bool isAlreadyDead = false;

        /* Protected Variables */
        protected AnimationEffect[] animation;

        /// <summary>
        /// Pixels per call, added to position once per physics step.
        /// </summary>
        protected Vector2 velocity;
        /// <summary>
        /// Runs 0 to 1 and starts at 0, so after spawning the mimic grows in over 20 calls.
        /// </summary>
        protected float scale;
         
        /// <summary>
        /// gravity and fallSpeed are set back to 0.2 and 4 on every physics step.
        /// </summary>
        protected float gravity = 0.2f;
        protected float fallSpeed;
        protected float acceleration;
        protected float maxSpeed;

        /// <summary>
        /// Subtracted before acceleration, so holding a direction nets 0.12 - 0.06 = 0.06 per call:
        /// about 25 calls from standing to maxSpeed 1.5.
        /// </summary>
        protected float friction;
        
        /// <summary>
        /// Upward launch speed; with gravity 0.2 a jump rises for 20 calls and is back at its
        /// starting height after 40.
        /// </summary>
        protected float jumpHeight;

        protected float rotation;

        /// <summary>
        /// Index into animation of the strip that is updated and drawn.
        /// </summary>
        protected int animationIndex;

        protected int jumpTimer;

        protected int timer;
        /// <summary>
        /// Type of the last line landed on; picks which step sound plays.
        /// </summary>
        protected int stepType;

        /// <summary>
        /// Index into Lines of the line last landed on; compared with Guy's to decide when to
        /// relocate.
        /// </summary>
        protected int lineIndex;

        protected bool isMirrored;

        protected bool isTouchingGround;

        protected bool isSpawning;
        /// <summary>
        /// True on the ground while accelerating against the current motion; selects the slide
        /// strip.
        /// </summary>
        protected bool isSliding;
        /// <summary>
        /// isWaning shrinks and isWaxing grows the mimic; while either is set the physics step is
        /// skipped, so the mimic neither moves nor advances its frames.
        /// </summary>
        protected bool isWaning;
        protected bool isWaxing;
        /// <summary>
        /// Set once base.Update leaves the mimic inactive; switches Update to the death branch and
        /// Draw to even scaling.
        /// </summary>
        protected bool isDead;

        /// <summary>
        /// Starts waxing from scale 0, so the mimic appears by growing in place before it moves.
        /// </summary>
        public Mimic(Vector2 Position, float Health)
            : base(Position, Health, 16)
        {
            timer = 0;
            radius = 7;

            rotation = 0;
            animationIndex = 0;

            gravity = 0.2f;
            jumpHeight = 4;
            maxSpeed = 1.5f;
            fallSpeed = 4;
            acceleration = 0.12f;
            friction = 0.06f;

            stepType = 0;

            isSpawning = true;
            isWaning = false;
            isWaxing = true;
            isDead = false;
        }   // End Mimic Constructor

        public override void LoadContent(ContentManager Content)
        {
            // Y 28 equals the tile height, so position marks the tile's bottom edge and vertical
            // scaling shrinks and grows the sprite from its feet.
            Vector2 origin = new Vector2(12f, 28f);

            animation = new AnimationEffect[10];

            Texture2D texture = Content.Load<Texture2D>("Enemies/Mimic");

            // Tile and strip sizes set the frame counts: idle 8 frames stepping every 10 calls,
            // running 10 every 5, in-transit 2 every 5, strip 7 gives 8 and strip 8 gives 2, both
            // every 3; the rest are single frames.
            animation[0] = new AnimationEffect(texture, origin, 25, 28, 200, 28, 10, true);               //Idle
            animation[1] = new AnimationEffect(texture, new Vector2(200, 0), origin, 25, 28, 250, 28, 5, true); //Running
            animation[2] = new AnimationEffect(texture, new Vector2(474, 0), origin, 24, 27, 24, 27, 0, false); //Jump
            animation[3] = new AnimationEffect(texture, new Vector2(498, 0), origin, 24, 27, 24, 27, 0, false); //Fall
            animation[4] = new AnimationEffect(texture, new Vector2(522, 0), origin, 24, 27, 48, 27, 5, true);  //InTransit
            animation[5] = new AnimationEffect(texture, origin, 25, 28, 25, 28, 0, false);             //Land
            animation[6] = new AnimationEffect(texture, new Vector2(450, 0), origin, 24, 28, 24, 28, 0, false); //Slide
            animation[7] = new AnimationEffect(texture, new Vector2(1, 114), origin + new Vector2(4, 4), 32, 32, 256, 32, 3, true);
            animation[8] = new AnimationEffect(texture, new Vector2(26, 28), origin + new  Vector2(0, - 2), 24, 27, 54, 27, 3, true);   //Death
            animation[9] = new AnimationEffect(texture, new Vector2(75, 28), origin + new Vector2(0, -2), 30, 27, 30, 27, 0, false);   //Death

            // All strips share one texture, so recolouring through strip 0 changes the pixels
            // every strip draws from.
            animation[0].ColourConvert(new Color(192, 0, 0), new Color(1, 1, 60));
            animation[0].ColourConvert(new Color(155, 188, 15), new Color(1, 1, 60));
            animation[0].ColourConvert(new Color(139, 172, 15), new Color(1, 1, 60));
            animation[0].ColourConvert(new Color(224, 180, 150), new Color(0, 0, 0));

            base.LoadContent(Content);
        }   // End LoadContent()

        public override void Update(Controller Control, List<Projectile> Projectiles, Guy Guy, List<Line> Lines)
        {
            // Only the living branch calls base.Update; the dying branch runs on its own.
            if (!isDead)
            {
                isLeft = Guy.Position.X < position.X - radius / 2;
                isRight = Guy.Position.X > position.X + radius / 2;

                // Looks 40 calls ahead, as long as a jump from the ground lasts. With Guy at X 100
                // moving 1 per call, xp is 140; a mimic at 120 moving 0.5 projects to 140, within
                // radius 7, so isZ is set.
                float time = 8 / gravity;
                float xp = Guy.Position.X + Guy.Velocity.X * time;

                isZ = position.X + velocity.X * time >= xp - radius && position.X + velocity.X * time <= xp + radius;

                // Starts a relocation when Guy is more than 160 pixels away sideways, or when both
                // stand on ground on different lines.
                if (Math.Abs(Guy.Position.X - position.X) > 160 || (Guy.LineIndex != lineIndex && Guy.IsTouchingGround
                    && isTouchingGround))
                {
                    isWaning = true;
                }

                // A scale short of 1 with neither flag set restarts waning.
                if (!isWaxing && !isWaning && scale != 1f)
                {
                    isWaning = true;
                }

                if (isWaxing || isWaning)
                {
                    if (isWaning)
                    {
                        // From 1 this reaches 0.1 after about 45 calls.
                        scale -= 0.02f;

                        // Held at 0 while waiting, so the sprite never flips and regrowth still
                        // takes about 20 frames.
                        if (scale < 0)
                        {
                            scale = 0;
                        }

                        if (scale <= 0.1)
                        {
                            isWaning = false;

                            // Runs every frame while scale is at or below 0.1 and the player is
                            // airborne; the relocation only happens once the player is grounded,
                            // and scale falls to 0 and stays there until then.
                            SetPosition(Guy, Lines);
                        }
                    }

                    if (isWaxing)
                    {
                        // Waxing runs after waning in the same call, so a relocation that sets
                        // isWaxing starts regrowing at once.
                        scale += 0.05f;

                        if (scale >= 1)
                        {
                            scale = 1;
                            isWaxing = false;

                            // Finishing growth clears any waning set alongside it; the distance
                            // check on the next call can set it again.
                            isWaning = false;
                        }
                    }
                }
                else
                {
                    // Restored before ResolveInput and ResolveIntersection read them.
                    gravity = 0.2f;
                    fallSpeed = 4;

                    // Friction never pushes speed past zero: anything smaller than 0.06 in size is
                    // set straight to 0.
                    if (Math.Abs(velocity.X) >= friction)
                    {
                        velocity.X -= friction * Math.Sign(velocity.X);
                    }
                    else
                    {
                        velocity.X = 0;
                    }

                    // Gravity is added after input, so a jump set here already starts at -3.8 this
                    // call.
                    ResolveInput(Control);

                    velocity.Y += gravity;

                    // Collision runs on the velocity before it is added, so a landing snaps
                    // position to the line and zeroes velocity.Y before the move.
                    ResolveIntersection(Lines, Control, Guy);

                    // The fall cap comes after collision, so ResolveIntersection tests landings
                    // with the uncapped speed.
                    if (velocity.Y > fallSpeed)
                    {
                        velocity.Y = fallSpeed;
                    }

                    position += velocity;

                    ResolveAnimation(Control);

                    animation[animationIndex].Update();
                }

                base.Update(Control, Projectiles, Guy, Lines);

                // When base.Update has left the mimic inactive, it is made active again with
                // health 2 and switched to the death branch, so the dying animation can play
                // before it goes inactive for good.
                if (!isActive && !isAlreadyDead)
                {
                    isActive = true;
                    health = 2;
                    isDead = true;
                }
            }   // End !isDead
            else
            {
                if (!isAlreadyDead)
                {
                    radius = 0;

                    // From scale 1 this takes about 67 calls, drifting up 1 pixel each call while
                    // the two-frame death strip steps every 3 calls.
                    scale -= 0.015f;

                    animationIndex = 8;
                    animation[animationIndex].Update();
                    position.Y -= 1f;

                    // isAlreadyDead stops both this branch and the revive above; the mimic goes
                    // inactive with health 0.
                    if (scale <= 0f)
                    {
                        isAlreadyDead = true;
                        isActive = false;
                        health = 0;
                    }
                }
            }   // End isDead
        }   // End Update()

        /// <summary>
        /// Places the mimic 100 pixels to one side of Guy, on Guy's line, and starts waxing. With
        /// Guy at X 1250 and IsMirrored set, +100 would give 1350, past 1280, so it flips to 1150.
        /// </summary>
        private void SetPosition(Guy Guy, List<Line> Lines)
        {
            if (scale <= 0.1)
            {
                int direction = -1;
                if (Guy.IsMirrored) { direction = 1; }

                direction *= 100;

                if (Guy.Position.X + direction <= 0 || Guy.Position.X + direction >= 1280)
                { direction *= -1; }

                if (Guy.IsTouchingGround)
                {
                    float finalPositionX = Guy.Position.X + direction;

                    // X is held between Point0.X + radius and Point1.X - radius of Guy's line; on
                    // a line shorter than two radii the lower bound wins because it is applied
                    // second.
                    if (finalPositionX > Lines[Guy.LineIndex].Point1.X - radius)
                    { finalPositionX = Lines[Guy.LineIndex].Point1.X - radius; }
                    if (finalPositionX < Lines[Guy.LineIndex].Point0.X + radius)
                    { finalPositionX = Lines[Guy.LineIndex].Point0.X + radius; }

                    position.X = finalPositionX;
                    // Taking Guy's Y and line index puts the mimic on the same line, so the line
                    // check in Update does not start another relocation at once.
                    position.Y = Guy.Position.Y;

                    lineIndex = Guy.LineIndex;

                    isWaxing = true;
                }
            }
        }   // End SetPosition()

        /// <summary>
        /// Finds the line with the smallest Y beneath the mimic, lands on it when falling onto it,
        /// plays a landing step, and keeps the mimic within X 0 to 1280.
        /// </summary>
        private void ResolveIntersection(List<Line> Lines, Controller Control, Guy Guy)
        {
            float containsPositionY = float.MaxValue;

            // This local shadows the lineIndex field; the field is written only on a landing.
            int lineIndex = 0;

            for (int i = 0; i < Lines.Count; i++)
            {
                if (position.X + 3 >= Lines[i].Point0.X && position.X - 3 <= Lines[i].Point1.X)
                {
                    if (position.Y - velocity.Y - 1 < Lines[i].Point0.Y)
                    {
                        // Keeps the smallest Y, the topmost qualifying line.
                        if (Lines[i].Point0.Y < containsPositionY)
                        {
                            lineIndex = i;

                            containsPositionY = Lines[i].Point0.Y;
                        }
                    }
                }
            }   // End For

            // The mimic lands only if Guy is no more than 1 pixel below that line; otherwise it
            // falls through towards a lower Guy.
            if (containsPositionY != float.MaxValue && Guy.Position.Y <= containsPositionY + 1)
            {
                // Lands when this call's move would reach or pass the line and the mimic is not
                // rising.
                if (position.Y + velocity.Y >= containsPositionY && velocity.Y >= 0)
                {
                    isTouchingGround = true;

                    ////////////////////////// SFX //////////////////////////
                    stepType = Lines[lineIndex].Type;
                    position.Y = containsPositionY;

                    float volume = 0;
                    float distance = Vector2.Distance(Control.camera.Position, position);
                    float panning = 0;

                    // Volume falls linearly from 1 at the camera to 0 at HearingRange, and panning
                    // runs -1 to 1 across that range; beyond it both stay 0.
                    if (distance <= Constants.HearingRange)
                    {
                        volume = 1 - (distance / Constants.HearingRange);
                        panning = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                    }



                    // A mimic resting on its line has velocity.Y exactly equal to gravity here, so
                    // only a real fall plays a step.
                    if (velocity.Y > gravity)
                    {
                        // Stone, 0, Metal, 1, Marble, 2, Wood, 3

                        if (stepType == 0)
                        {
                            Control.soundDictionary["StepStone"].Play(volume * Constants.SFXVolume, 0, panning);
                        }

                        else if (stepType == 1)
                        {
                            Control.soundDictionary["StepMetal"].Play(volume * Constants.SFXVolume, 0, panning);
                        }

                        else if (stepType == 2)
                        {
                            Control.soundDictionary["StepMarble"].Play(volume * Constants.SFXVolume, 0, panning);
                        }

                        else if (stepType == 3)
                        {
                            Control.soundDictionary["StepWood"].Play(volume * Constants.SFXVolume, 0, panning);
                        }
                    }

                    this.lineIndex = lineIndex;

                    velocity.Y = 0;
                }
            }

            // Falling faster than one call of gravity means the mimic left the line; a resting
            // mimic stays grounded.
            if (velocity.Y > gravity)
            {
                isTouchingGround = false;
            }

            // Stops horizontal motion at either screen edge, keeping the whole radius inside 0 to
            // 1280.
            if (position.X - radius < 0)
            {
                velocity.X = 0;
                position.X = radius;
            }
            if (position.X + radius > 1280)
            {
                velocity.X = 0;
                position.X = 1280 - radius;
            }

        }   // End ResolveIntersection()

        /// <summary>
        /// Turns isLeft, isRight and isZ into velocity: accelerate towards Guy up to maxSpeed, mark
        /// sliding when that push works against ground motion, and jump when grounded with isZ set.
        /// </summary>
        private void ResolveInput(Controller Control)
        {
            Vector2 directionInput = Vector2.Zero;

            if (isLeft)
            {
                if (velocity.X > -maxSpeed)
                {
                    velocity.X -= acceleration;

                    if (isTouchingGround)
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

                directionInput.X = -1;
            }

            if (isRight)
            {
                if (velocity.X < maxSpeed)
                {
                    velocity.X += acceleration;

                    if (isTouchingGround)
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

                directionInput.X = 1;
            }

            if (directionInput == Vector2.Zero)
            {
                if (isMirrored)
                {
                    directionInput.X = -1;
                }
                else
                {
                    directionInput.X = 1;
                }
            }

            // A jump also clears isTouchingGround, so sliding is cleared below and
            // ResolveAnimation picks an air strip.
            if (isTouchingGround)
            {
                if (isZ)
                {
                    velocity.Y = -jumpHeight;

                    isTouchingGround = false;
                }
            }

            if (velocity.Y > fallSpeed)
            {
                velocity.Y = fallSpeed;
            }

            if (!isTouchingGround)
            {
                isSliding = false;
            }
        }   // End ResolveInput

        /// <summary>
        /// Picks the strip in rising priority: idle or running by direction, slide over those, then
        /// an air strip over all; it also plays running footsteps.
        /// </summary>
        public void ResolveAnimation(Controller Control)
        {
            if (velocity.X == 0 && isTouchingGround)
            {
                isSliding = false;
                animationIndex = 0;
            }

            if (isLeft)
            {
                isMirrored = true;
                animationIndex = 1;
            }
            else if (isRight)
            {
                isMirrored = false;
                animationIndex = 1;
            }
            else
            {
                animationIndex = 0;

            }

            if (isSliding)
            {
                animationIndex = 6;
            }

            // In the air the strip follows vertical speed: rising faster than 1 uses strip 2, from
            // -1 up to 1 strip 3, and falling at 1 or more strip 4.
            if (!isTouchingGround)
            {
                animationIndex = 2;
                if (velocity.Y < -1) { animationIndex = 2; }
                else if (velocity.Y < 1) { animationIndex = 3; }
                else { animationIndex = 4; }
            }

            int heightIndex = 0;
            heightIndex *= 28;

            // Index 0 keeps its own tile row; the living strips 1 to 6 are forced to row Y 0,
            // and strips 7 to 9 keep the rows they were built with.
            for (int i = 1; i < 7; i++)
            {
                animation[i].TilePosition = new Vector2(animation[i].TilePosition.X, heightIndex);
            }

            // A step plays when the running strip is on frame 0 or 5 with its timer at 0, just
            // after it steps onto that frame: two steps per 10-frame cycle, one every 25 calls.
            if (animationIndex == 1)
            {
                if (animation[animationIndex].ImageIndex == 0 || animation[animationIndex].ImageIndex == 5)
                {
                    if (animation[animationIndex].Timer == 0)
                    {
                        // Stone, 0, Metal, 1, Marble, 2, Wood, 3

                        if (stepType == 0)
                        {
                            // Unlike landing steps, these play at fixed volume 0.6 and lowered
                            // pitch, centred, whatever the distance from the camera.
                            Control.soundDictionary["StepStone"].Play(0.6f, -0.5f, 0);
                        }

                        else if (stepType == 1)
                        {
                            Control.soundDictionary["StepMetal"].Play(0.6f, -0.5f, 0);
                        }

                        else if (stepType == 2)
                        {
                            Control.soundDictionary["StepMarble"].Play(0.6f, -0.5f, 0);
                        }

                        else if (stepType == 3)
                        {
                            Control.soundDictionary["StepWood"].Play(0.6f, -0.5f, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While alive only the height is scaled, and with the origin at the tile's bottom edge the
        /// mimic shrinks into and grows out of the ground; while dying it shrinks evenly.
        /// </summary>
        public override void Draw(SpriteBatch SpriteBatch)
        {
            if (isDead)
            {
                animation[animationIndex].Draw(SpriteBatch, position, Color.White, rotation, new Vector2(scale, scale), 0.11f, isMirrored);
            }
            else
            {
                animation[animationIndex].Draw(SpriteBatch, position, Color.White, rotation, new Vector2(1, scale), 0.11f, isMirrored);
            }

            base.Draw(SpriteBatch);
        }   // End Draw()
    }       // End Mimic Class
}           // End Namespace
