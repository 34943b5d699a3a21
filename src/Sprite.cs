/*
 * Sprite carries an Animation plus position, velocity, acceleration and draw settings. Each Update
 * adds acceleration to velocity, then velocity to position, then advances the animation. Draw
 * rounds the position down to whole pixels and draws only while visible, passing colour, rotation,
 * scale, depth and mirroring to the animation. Particle adds a frame countdown that clears
 * IsActive, but it keeps moving and drawing afterwards, so whoever holds it has to check the flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Underwater
{
    public class Sprite
    {
        public Animation Animation
        {
            get { return animation; }
            set { animation = value; }
        }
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
        public Vector2 Acceleration
        {
            get { return acceleration; }
            set { acceleration = value; }
        }
        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        public Color Colour
        {
            get { return colour; }
            set { colour = value; }
        }
        public float Depth
        {
            get { return depth; }
            set { depth = value; }
        }
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }
        public int TimeLeft
        {
            get { return timeLeft; }
            set { timeLeft = value; }
        }
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }
        public bool IsMirrored
        {
            get { return isMirrored; }
            set { isMirrored = value; }
        }

        protected Vector2 position, velocity, acceleration, scale;
        protected Color colour = Color.White;
        
        protected Animation animation;

        protected float depth;
        protected float rotation;
        protected bool isVisible;
        protected bool isMirrored;
        /// <summary>
        /// No constructor sets this, so it starts at 0, and this class never reads it.
        /// </summary>
        private int timeLeft;

        public Sprite(Texture2D Texture, Vector2 Position)
        {
            // Wraps the whole texture in an Animation, passing its width and height for both size
            // pairs.
            animation = new Animation(Texture, Vector2.Zero, Texture.Width, Texture.Height, Texture.Width, Texture.Height, 0, false);
            position = Position;
            velocity = Vector2.Zero;
            acceleration = Vector2.Zero;
            scale = Vector2.One;
            isVisible = true;
        }

        /// <summary>
        /// Constructors that do not take Depth or IsMirrored leave depth at 0 and mirroring off.
        /// </summary>
        public Sprite(Animation Animation, Vector2 Position)
        {
            animation = Animation;
            position = Position;
            velocity = Vector2.Zero;
            acceleration = Vector2.Zero;
            scale = Vector2.One;
            isVisible = true;
        }

        public Sprite(Animation Animation, Vector2 Position, float Depth)
        {
            animation = Animation;
            position = Position;
            scale = Vector2.One;
            depth = Depth;
            velocity = Vector2.Zero;
            acceleration = Vector2.Zero;
            isVisible = true;
        }

        public Sprite(Animation Animation, Vector2 Position, float Depth, bool IsMirrored)
        {
            animation = Animation;
            position = Position;
            velocity = Vector2.Zero;
            acceleration = Vector2.Zero;
            scale = Vector2.One;
            depth = Depth;
            isMirrored = IsMirrored;
            isVisible = true;
        }

        public virtual void Update()
        {
            // Velocity is updated before position, so a new acceleration already moves the sprite
            // on the same frame.
            velocity += acceleration;
            position += velocity;

            animation.Update();
        }

        public virtual void Draw(SpriteBatch SpriteBatch)
        {
            // Math.Floor also rounds negative coordinates down, so -0.5 becomes -1 rather than 0.
            Vector2 adjustedPosition = new Vector2((int)Math.Floor(position.X), (int)Math.Floor(position.Y));

            if (isVisible) animation.Draw(SpriteBatch, adjustedPosition, colour, rotation, scale, depth, isMirrored);
        }
    }

    public class Particle : Sprite
    {
        public bool IsActive { get { return isActive; } set { isActive = value; } }
        
        protected int lifeSpan;

        protected bool isActive;

        /// <summary>
        /// Uses the three-argument Sprite constructor, so a particle starts unmirrored.
        /// </summary>
        public Particle(Animation Animation, Vector2 Position, float Depth, int LifeSpan)
            :base (Animation, Position, Depth)
        {
            lifeSpan = LifeSpan;
            isActive = true;
        }

        /// <summary>
        /// Repeats the base movement instead of calling base.Update, so the countdown runs first.
        /// LifeSpan 40 deactivates on the 40th call, and LifeSpan 0 or 1 on the first.
        /// </summary>
        public override void Update()
        {
            lifeSpan--;
            if (lifeSpan <= 0) isActive = false;
            
            velocity += acceleration;
            position += velocity;

            animation.Update();
        }

        public override void Draw(SpriteBatch SpriteBatch)
        {
            base.Draw(SpriteBatch);
        }

    }
}
