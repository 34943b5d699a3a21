/*
 * A shot that moves by a constant velocity each Update and switches itself off once it is more
 * than 480 units from the Guy. Draw turns the sprite to face its direction of travel. Enemies read
 * Position, Radius and Power for hits and then call CreateImpact, which hands the impact animation
 * to the Controller at the shot's position and heading.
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
    public class Projectile
    {
        public Vector2 Position { get { return position; } }
        public float Radius { get { return radius; } }
        public float Power { get { return power; } }
        public bool IsActive { get { return isActive; } set { isActive = value; } }

        Animation animation;
        Animation impact;
        
        Vector2 position;
        Vector2 velocity;
        
        float power;
        float radius;
        bool isActive;

        public Projectile(Animation Animation, Animation Impact, Vector2 Position, Vector2 Velocity, float Power, float Radius)
        {
            animation = Animation;
            impact = Impact;
            position = Position;
            velocity = Velocity;
            power = Power;
            radius = Radius;
            isActive = true;
        }

        public void Update(Guy Guy, Controller Control)
        {
            // With no acceleration or drag, the path is a straight line.
            position += velocity;

            if (Vector2.Distance(position, Guy.Position) > 480) isActive = false;

            animation.Update();
        }

        public void Draw(SpriteBatch SpriteBatch)
        {
            // Flooring to whole pixels keeps the sprite on the pixel grid.
            Vector2 adjustedPosition = new Vector2((int)Math.Floor(position.X), (int)Math.Floor(position.Y));

            // Atan2 of the velocity gives the heading in radians: a velocity of (0, 3) points down
            // at pi/2.
            animation.Draw(SpriteBatch, adjustedPosition, Color.White, (float)Math.Atan2(velocity.Y, velocity.X), 1, 0f, false);
        }

        internal void CreateImpact(Controller Control)
        {
            Particle particle = new Particle(impact, position, -0.621f, 40);
            particle.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);
            Control.AddParticle(impact, position, (float)Math.Atan2(velocity.Y, velocity.X), -0.600f, 4);
        }
    }
}
