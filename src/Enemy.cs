/*
 * Base enemy with a position, health pool and circular hit area. Its Update takes at most one
 * projectile hit per call: it finds the first projectile inside the hit circle and plays the hit
 * sound scaled by distance from the camera. It then subtracts that projectile's Power, spawns its
 * impact, removes it from the shared list and marks the enemy inactive once health reaches zero.
 * The overload taking lines forwards to it and ignores them, and LoadContent and Draw are empty
 * hooks for subclasses.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Underwater
{
    public class Enemy
    {
        public Vector2 Position { get { return position; } }
        public float Health
        {
            get { return health; }
            set { health = value; }
        }
        public float Radius
        {
            get { return radius; }
            set { radius = value; }
        }
        public bool IsActive
        {
            get { return isActive; }
        }

        protected Vector2 position;
        protected float maxHealth;
        protected float health;
        protected bool isActive;

        protected float radius;

        public Enemy(Vector2 Position, float Health, float Radius)
        {
            position = Position;
            maxHealth = Health;
            health = Health;
            radius = Radius;
            isActive = true;
        }

        public virtual void LoadContent(ContentManager Content)
        {
        }

        public virtual void Update(Controller Control, List<Projectile> Projectiles, Guy Guy)
        {
            bool intersected = false;
            int i = 0;
            for (i = 0; i < Projectiles.Count; i++)
            {
                Vector2 offset = Vector2.Zero;
                if(this is Slime) offset = new Vector2(10, 0);

                // The hit centre is position moved up and left by radius, shifted 10 pixels right
                // for a Slime, and the test allows 4 pixels of slack. With radius 8 at (100, 100)
                // the test point is (92, 92).
                if (Vector2.Distance(Projectiles[i].Position, position - new Vector2(radius) + offset) <= Projectiles[i].Radius + radius + 4)
                {
                    intersected = true;

                    float volume = 0, distance = Vector2.Distance(Control.camera.Position, position), pan = 0;

                    // Volume falls linearly to 0 at HearingRange, and pan is the horizontal offset
                    // divided by that range; outside the range both stay 0.
                    if (distance <= Constants.HearingRange)
                    {
                        volume = 1 - distance / Constants.HearingRange;
                        pan = (position.X - Control.camera.Position.X) / Constants.HearingRange;
                    }

                    Control.soundDictionary["Hit"].Play(volume * Constants.SFXVolume, 0f, pan);
                    // Leaving the loop here keeps i on the hit projectile, which the block below
                    // reads and removes.
                    break;
                }
            }
            if (intersected)
            {
                health -= Projectiles[i].Power;
                Projectiles[i].CreateImpact(Control);
                Projectiles.RemoveAt(i);
            }

            if (health <= 0)
            {
                // Nothing in this class sets isActive back to true.
                isActive = false;
            }
        }

        public virtual void Update(Controller Control, List<Projectile> Projectiles, Guy Guy, List<Line> Lines)
        {
            Update(Control, Projectiles, Guy);
        }

        /// <summary>
        /// Unlike Update, this tests plain centre distance with no offset or slack and does not
        /// change the list.
        /// </summary>
        public bool Intersects(List<Projectile> Projectiles)
        {
            bool intersected = false;
            for (int i = 0; i < Projectiles.Count; i++)
            {
                if (Vector2.Distance(Projectiles[i].Position, position) <= Projectiles[i].Radius + radius)
                {
                    intersected = true;
                    break;
                }
            }
            return intersected;
        }

        public virtual void Draw(SpriteBatch SpriteBatch)
        {
        }
    }
}
