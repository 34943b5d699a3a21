/*
 * Runs a MonoGame game loop for a side-view level. It loads sounds and textures, lays out the
 * level's walkable lines, and each frame advances either a title menu or live play, then draws
 * everything. Initialize and ReInitialize share the setup of the player, camera, entity lists and
 * spawner, and BuildWorld must fill a fresh lines list because the spawn points index into it.
 * Update moves from the menu through an 80-tick start zoom into play, then to a post-death score
 * screen that counts down and calls Reset. Draw renders at 320x200 and scales the result by four
 * onto the 1280x800 back buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;

namespace Underwater
{
    /// <summary>
    /// Holds all game state in fields. menuAlpha, menuScale, startTimer and tabletPosition drive
    /// the title and score screens. highscore starts at zero and is never reset, so it carries
    /// across runs.
    /// </summary>
    public class Controller : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Filled once in Initialize with Dictionary.Add, which throws on a repeated key, so
        /// ReInitialize never rebuilds it.
        /// </summary>
        public Dictionary<string, SoundEffect> soundDictionary;
        List<Projectile> projectiles;
        public List<Enemy> enemies;
        public List<Particle> particles;
        public List<Powerup> powerups;
        public List<Line> lines;
        Guy guy;
        public Camera camera;
        Animation backgroundMenu;
        Spawner spawner;
        SpriteFont font;
        SpriteFont outlineFont;
        Texture2D levelTexture;
        Texture2D instructions;
        Texture2D background0;
        Texture2D background1;
        Texture2D background2;
        Texture2D background3;
        Texture2D backgroundSky;
        Texture2D background8;
        Texture2D background9;
        Texture2D backgroundLighthouse;
        SoundEffectInstance bgm;
        private SoundEffect music;
        /// <summary>
        /// Vertical offset of the instructions tablet. Update tests for exactly -150 to mean stowed
        /// and at rest, and 20 is the floor it lands on.
        /// </summary>
        float tabletPosition;
        float tabletSpeed;
        float menuScale;
        float menuAlpha;
        float highscore;
        /// <summary>
        /// Counts 1 to 80 during the start zoom and back down to 0 after death. A value of 0 with
        /// isStarted false means the menu is waiting for Z.
        /// </summary>
        int startTimer;
        bool isStarted;
        bool isFinished;
        /// <summary>
        /// Whether the menu animation is drawn. Draw clears it once play has begun and the
        /// animation reaches frame 6.
        /// </summary>
        bool drawBG = true;
        /// <summary>
        /// The previous frame's keyboard state is kept here so Update can detect keys that have
        /// just gone down.
        /// </summary>
        KeyboardState keyboard;

        public Controller()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            /*
             * These values are the ones we used to display the game, 
             * however they can be changed for windowed or different resolutions
             */
            graphics.IsFullScreen = true;
            // The 320x200 render target scaled by 4 in Draw gives exactly 1280x800, so a smaller
            // buffer crops the image and a larger one leaves empty space.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 800;
            graphics.ApplyChanges();
        }

        protected override void Initialize()
        {
            //Build our sound dictionary which will contain all sounds used in the game
            soundDictionary = new Dictionary<string, SoundEffect>();

            //Guy is our player
            guy = new Guy(new Vector2(0, -700));

            //Track the camera's position
            camera = new Camera(Vector2.Zero);

            // These lists start empty. BuildWorld appends to lines, and the spawn indices below
            // assume it starts from nothing.
            projectiles = new List<Projectile>();
            enemies = new List<Enemy>();
            particles = new List<Particle>();
            powerups = new List<Powerup>();
            lines = new List<Line>();
            spawner = new Spawner();

            //Add all sounds to the sound dictionary
            soundDictionary.Add("StepStone", Content.Load<SoundEffect>("Sounds/StepStone"));
            soundDictionary.Add("StepMarble", Content.Load<SoundEffect>("Sounds/StepMarble"));
            soundDictionary.Add("StepMetal", Content.Load<SoundEffect>("Sounds/StepMetal"));
            soundDictionary.Add("StepWood", Content.Load<SoundEffect>("Sounds/StepWood"));
            soundDictionary.Add("Gun", Content.Load<SoundEffect>("Sounds/Gun"));
            soundDictionary.Add("Explosion0", Content.Load<SoundEffect>("Sounds/Explosion0"));
            soundDictionary.Add("Explosion1", Content.Load<SoundEffect>("Sounds/Explosion1"));
            soundDictionary.Add("Bounce1", Content.Load<SoundEffect>("Sounds/Bounce1"));
            soundDictionary.Add("Bounce2", Content.Load<SoundEffect>("Sounds/Bounce2"));
            soundDictionary.Add("Bounce3", Content.Load<SoundEffect>("Sounds/Bounce3"));
            soundDictionary.Add("WhaloonJump0", Content.Load<SoundEffect>("Sounds/WhaloonJump0"));
            soundDictionary.Add("WhaloonJump1", Content.Load<SoundEffect>("Sounds/WhaloonJump1"));
            soundDictionary.Add("WhaloonJump2", Content.Load<SoundEffect>("Sounds/WhaloonJump2"));
            soundDictionary.Add("Die", Content.Load<SoundEffect>("Sounds/Die"));
            // The SlimeLand key loads the asset Sounds/Land, so callers must use the key rather
            // than the file name.
            soundDictionary.Add("SlimeLand", Content.Load<SoundEffect>("Sounds/Land"));
            soundDictionary.Add("SlimeDie", Content.Load<SoundEffect>("Sounds/SlimeDie"));
            soundDictionary.Add("Pickup", Content.Load<SoundEffect>("Sounds/Pickup"));
            soundDictionary.Add("Bump", Content.Load<SoundEffect>("Sounds/Bump"));
            soundDictionary.Add("Splash", Content.Load<SoundEffect>("Sounds/Splash"));
            soundDictionary.Add("Hit", Content.Load<SoundEffect>("Sounds/Hit"));

            // Must run after lines is created and before the spawn choice, which reads lines[30]
            // and so needs at least 31 entries.
            BuildWorld();
            isFinished = false;
            isStarted = false;
            
            //Spawn the player on a random Line object to start
            int random = Constants.Random.Next(6);
            // Next(6) yields 0 to 5, so exactly one branch always runs and the (0, -700) start
            // position never survives. The picks are BuildWorld entries 0 (0..1280 at 597), 1
            // (689..972 at 512), 5 (315..507 at 482), 9 (0..184 at 563), 21 (52..578 at 44) and 30
            // (527..1029 at 258).
            if (random == 0)
            {
                guy.Position = lines[0].Midpoint();
            }
            else if (random == 1)
            {
                guy.Position = lines[1].Midpoint();
            }
            else if (random == 2)
            {
                guy.Position = lines[5].Midpoint();
            }
            else if (random == 3)
            {
                guy.Position = lines[9].Midpoint();
            }
            else if (random == 4)
            {
                guy.Position = lines[21].Midpoint();
            }
            else if (random == 5)
            {
                guy.Position = lines[30].Midpoint();
            }

            // Menu start values: no zoom in progress, an opaque and unscaled menu, and the tablet
            // stowed at rest.
            startTimer = 0;
            menuAlpha = 1;
            menuScale = 1;
            tabletPosition = -150;
            tabletSpeed = 0;

            // base.Initialize calls LoadContent, which loads guy's content, so guy must already
            // exist at this point.
            base.Initialize();
        }

        /// <summary>
        /// Re initialize the game without reloading the content
        /// </summary>
        public void ReInitialize()
        {
            // LoadContent does not run again, so the new Guy loads its own content here. Sounds,
            // textures, music and highscore carry over unchanged.
            guy = new Guy(new Vector2(0, -700));
            guy.LoadContent(Content);

            //Track the camera's position
            camera = new Camera(Vector2.Zero);

            projectiles = new List<Projectile>();
            enemies = new List<Enemy>();
            particles = new List<Particle>();
            powerups = new List<Powerup>();
            lines = new List<Line>();
            spawner = new Spawner();

            // Same order as Initialize: lines must be the fresh list above before BuildWorld
            // appends to it.
            BuildWorld();
            isFinished = false;
            isStarted = false;
            
            //Spawn the player on a random Line object to start
            int random = Constants.Random.Next(6);
            // This repeats the spawn choice in Initialize. Both copies must change together if
            // BuildWorld reorders its entries.
            if (random == 0)
            {
                guy.Position = lines[0].Midpoint();
            }
            else if (random == 1)
            {
                guy.Position = lines[1].Midpoint();
            }
            else if (random == 2)
            {
                guy.Position = lines[5].Midpoint();
            }
            else if (random == 3)
            {
                guy.Position = lines[9].Midpoint();
            }
            else if (random == 4)
            {
                guy.Position = lines[21].Midpoint();
            }
            else if (random == 5)
            {
                guy.Position = lines[30].Midpoint();
            }

            startTimer = 0;
            menuAlpha = 1;
            menuScale = 1;
            tabletPosition = -150;
            tabletSpeed = 0;
        }

        /// <summary>
        /// Appends only and does not clear, so lines must be set to a fresh list first. The
        /// insertion order fixes the spawn indices. A Line's optional fifth argument takes 0 to 3.
        /// </summary>
        public void BuildWorld()
        {
            //Horizontal Surfaces
            //  Bottom
            lines.Add(new Line(0, 597, 1280, 597));
            //  Layer 2
            lines.Add(new Line(689, 512, 972, 512));
            lines.Add(new Line(489, 572, 555, 572));
            lines.Add(new Line(419, 542, 467, 542, 3));
            lines.Add(new Line(354, 513, 405, 513, 3));
            // Index 5, one of the spawn lines picked in Initialize and ReInitialize.
            lines.Add(new Line(315, 482, 507, 482));
            lines.Add(new Line(232, 527, 297, 527, 2));
            lines.Add(new Line(234, 506, 260, 506, 2));
            lines.Add(new Line(269, 487, 297, 487, 2));
            //  Layer 3
            lines.Add(new Line(0, 563, 184, 563));
            lines.Add(new Line(71, 538, 159, 538));
            lines.Add(new Line(60, 519, 94, 519, 3));
            lines.Add(new Line(32, 495, 62, 495, 3));
            lines.Add(new Line(59, 467, 95, 467, 3));
            //  Layer 4
            lines.Add(new Line(0, 427, 96, 427, 1));
            lines.Add(new Line(0, 400, 32, 400));
            //Layer 5
            lines.Add(new Line(0, 160, 54, 160, 1));
            lines.Add(new Line(0, 220, 54, 220, 1));
            lines.Add(new Line(0, 280, 54, 280, 1));
            lines.Add(new Line(0, 340, 54, 340, 1));
            //Layer 6
            lines.Add(new Line(0, 100, 632, 100, 1));
            // Index 21, one of the spawn lines.
            lines.Add(new Line(52, 44, 578, 44, 1));
            lines.Add(new Line(318, 81, 338, 81, 1));
            lines.Add(new Line(3, 86, 37, 86, 1));
            //Layer 7
            lines.Add(new Line(0, 13, 64, 13, 1));
            //  Middle
            lines.Add(new Line(502, 403, 575, 403, 0));
            lines.Add(new Line(515, 374, 533, 374, 2));
            lines.Add(new Line(592, 403, 637, 403, 0));
            lines.Add(new Line(663, 403, 707, 403, 0));
            lines.Add(new Line(732, 403, 777, 403, 0));
            // Index 30, the highest spawn index read, so at least this many entries must precede
            // it.
            lines.Add(new Line(527, 258, 1029, 258, 0));
            //Layer 3
            lines.Add(new Line(1103, 463, 1177, 463, 1));
            //Layer 2
            lines.Add(new Line(1088, 493, 1149, 493, 1));
            //Layer 1
            lines.Add(new Line(424, 436, 475, 436, 3));
            lines.Add(new Line(478, 459, 506, 459, 3));
            // Right
            lines.Add(new Line(810, 378, 880, 378, 2));
            lines.Add(new Line(853, 345, 923, 345, 2));
            lines.Add(new Line(810, 312, 880, 312, 2));
            lines.Add(new Line(853, 278, 923, 278, 2));
            //Layer 2
            lines.Add(new Line(753, 245, 867, 245, 0));
            lines.Add(new Line(725, 182, 907, 182, 1));
            //Layer 3
            lines.Add(new Line(818, 143, 867, 143, 0));
            lines.Add(new Line(818, 109, 855, 109, 0));
            lines.Add(new Line(774, 234, 813, 234, 0));
            //Layer 4
            lines.Add(new Line(548, 200, 736, 200, 0));
            lines.Add(new Line(286, 211, 369, 211, 1));
            lines.Add(new Line(299, 182, 356, 182, 1));
            //Ladders
            lines.Add(new Line(640, 541, 692, 541, 2));
            lines.Add(new Line(689, 568, 738, 568, 2));
            lines.Add(new Line(1002, 533, 1061, 533, 2));
            lines.Add(new Line(985, 568, 1044, 568, 2));
        }

        /// <summary>
        /// Restarts a run through ReInitialize. Update calls it on the frame after the post-death
        /// countdown reaches 0.
        /// </summary>
        public void Reset()
        {
            ReInitialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("PixelFont");
            outlineFont = Content.Load<SpriteFont>("OutlineFont");
            levelTexture = Content.Load<Texture2D>("level");
            background0 = Content.Load<Texture2D>("Background0");
            background1 = Content.Load<Texture2D>("Background1");
            background2 = Content.Load<Texture2D>("Background2");
            background3 = Content.Load<Texture2D>("Background3");
            backgroundSky = Content.Load<Texture2D>("Sky");
            background8 = Content.Load<Texture2D>("Background8");
            background9 = Content.Load<Texture2D>("Background9");
            backgroundLighthouse = Content.Load<Texture2D>("Lighthouse");
            backgroundMenu = new Animation(Content.Load<Texture2D>("Menu"), new Vector2(160, 180), 320, 200, 320, 200, 0, false);
            instructions = Content.Load<Texture2D>("InstructionsTablet");
            //Load the music and play it
            music = Content.Load<SoundEffect>("Sounds/UnderwaterTrouble");
            // A single looping instance is started here and keeps playing across ReInitialize,
            // since nothing else stops or recreates it.
            bgm = music.CreateInstance();
            bgm.IsLooped = true;
            bgm.Volume = Constants.BGMVolume;
            bgm.Play();

            //Load all of guy's animations
            guy.LoadContent(Content);
        }

        protected override void UnloadContent()
        {
            
        }

        protected override void Update(GameTime gameTime)
        {
            // Pressing Back on the first gamepad quits at once, in any state.
            GamePadState gamepad = GamePad.GetState(PlayerIndex.One);
            GamePadButtons gamePadButtons = gamepad.Buttons;
            if (gamePadButtons.Back == ButtonState.Pressed) Exit();

            // The previous state is copied before the new one is read. Comparing the two makes Z
            // and X act once per press rather than on every held frame.
            KeyboardState lastKeyboard = keyboard;
            keyboard = Keyboard.GetState();

            //If the game has started, update each part of the game including Guy, enemies, the camera, pickups, and spawns
            if (isStarted)
            {
                // Guy updates first, so the spawner, projectiles and enemies all act on his
                // updated position this frame.
                guy.Update(this, lines, camera);
                spawner.Update(this, Content, guy);

                //Update projectiles
                for (int i = 0; i < projectiles.Count; i++)
                {
                    // Projectiles update before enemies, so each enemy receives the list after
                    // this frame's moves and removals.
                    projectiles[i].Update(guy, this);

                    //Remove projectiles when they are no longer active
                    if (!projectiles[i].IsActive)
                    {
                        projectiles.RemoveAt(i);
                    }
                }

                //Update enemies
                for (int i = 0; i < enemies.Count; i++)
                {
                    enemies[i].Update(this, projectiles, guy, lines);
                    // The hit test compares the distance between centres with the sum of the
                    // radii: radii 6 and 8 collide below 14 units. The Mimic clause reduces to
                    // excluding any Mimic whose Scale is not exactly 1, while every other enemy
                    // always counts.
                    Vector2 offset = Vector2.Zero;

                    //Whaloons hit from the top because of transparency
                    if(enemies[i] is Whaloon)
                    {
                        // This shifts the Whaloon's hit centre down by one radius: with radius 8
                        // at (100, 50), the test uses (100, 58).
                        offset = new Vector2(0, enemies[i].Radius);
                    }
                    //Take care of enemy collisions with Guy
                    if (Vector2.Distance(guy.Position, enemies[i].Position + offset) < guy.Radius + enemies[i].Radius && !(enemies[i] is Mimic && !(enemies[i] is Mimic && ((Mimic)enemies[i]).Scale == 1)))
                    {
                        //Kill Guy and follow him through the end of the game
                        if (!guy.IsDead)
                        {
                            //Don't play the death sound when the player is already hurt
                            if(!guy.IsHurt)
                                soundDictionary["Die"].Play(1, 0, 0);
                            // Math.Sign passes -1 when Guy is left of the enemy, 1 when he is
                            // right of it, and 0 when their X values are equal.
                            guy.Kill(Math.Sign(guy.Position.X - enemies[i].Position.X));

                            //Update highscore if necessary
                            if (guy.Score > highscore)
                                highscore = guy.Score;

                            // Only the first contact reaches the sound, highscore and tremor
                            // steps, because the IsDead check above skips every later overlap.
                            camera.SetTremor(2, new Vector2(1, 1), 115);
                        }
                    }

                    // An inactive enemy is removed in this same pass. Health at 1 or below counts
                    // as a kill; higher Health is a despawn with no drops and no kill count.
                    if (!enemies[i].IsActive)
                    {
                        //Spawn powerups if the enemy wasn't despawned
                        if (enemies[i].Health <= 1)
                        {
                            // Each of the first numberOfGuns iterations adds kinds 1, 2 and 3 plus
                            // a kind 0, and the remaining iterations add only kind 0. That gives
                            // 3*4 = 12 drops by default, 3*4 + 2 = 14 for a Whaloon and 5*4 + 5 =
                            // 25 for a Mimic.
                            int numberOfPowerups = 3;
                            int numberOfGuns = 3;
                            if(enemies[i] is Whaloon)
                            {
                                numberOfPowerups = 5;
                            }
                            else if (enemies[i] is Mimic)
                            {
                                numberOfPowerups = 10;
                                numberOfGuns = 5;
                            }
                            for (int j = 0; j < numberOfPowerups; j++)
                            {
                                if (j < numberOfGuns)
                                {
                                    // X speed is (a random value from -2 to 1.95 in steps of 0.05,
                                    // plus 2 - j) / 3, so j = 0 gives 0..1.32 and j = 2 gives
                                    // -0.67..0.65, fanning drops by index. Y is always negative,
                                    // from -1 to -0.02.
                                    powerups.Add(new Powerup(Content, enemies[i].Position, new Vector2((((Constants.Random.Next(80) / 20f) - 2f) + ((2f - j))) / 3f, (Constants.Random.Next(50) / 50f) - 1f), 1));
                                    powerups.Add(new Powerup(Content, enemies[i].Position, new Vector2((((Constants.Random.Next(80) / 20f) - 2f) + ((2f - j))) / 3f, (Constants.Random.Next(50) / 50f) - 1f), 2));
                                    powerups.Add(new Powerup(Content, enemies[i].Position, new Vector2((((Constants.Random.Next(80) / 20f) - 2f) + ((2f - j))) / 3f, (Constants.Random.Next(50) / 50f) - 1f), 3));
                                }
                                // Kind 0 divides by 5 instead of 3, giving a narrower spread: j =
                                // 0 gives 0..0.79.
                                powerups.Add(new Powerup(Content, enemies[i].Position, new Vector2((((Constants.Random.Next(80) / 20f) - 2f) + ((2f - j))) / 5f, (Constants.Random.Next(50) / 50f) - 1f), 0));
                            }
                            guy.EnemiesKilled++;
                        }
                        enemies.RemoveAt(i);
                    }
                }
                //Update particles
                for (int i = 0; i < particles.Count; i++)
                {
                    particles[i].Update();

                    //Remove a particle when it is no longer active
                    if (!particles[i].IsActive)
                    {
                        particles.RemoveAt(i);
                    }
                }
                //Update powerups
                for (int i = 0; i < powerups.Count; i++)
                {
                    powerups[i].Update(this, guy, lines);

                    //Remove a powerup when it is no longer active
                    if (!powerups[i].IsActive)
                    {
                        powerups.RemoveAt(i);
                    }
                }

                //Move the tablet out of view
                tabletSpeed = -14;
                // Speed is reset to -14 every frame before gravity is added, so during play the
                // tablet rises a steady 13.7 per frame. From the floor at 20 it passes -150 on the
                // 13th frame and is parked there.
                tabletSpeed += 0.3f;
                tabletPosition += tabletSpeed;
                if(tabletPosition < -150)
                {
                    tabletPosition = -150;
                    tabletSpeed = 0;
                }
            }
            else //Game has yet to start
            {
                // Z only arms the start countdown from the idle menu. A second press while the
                // countdown runs is ignored, because startTimer is no longer 0.
                if (keyboard.IsKeyDown(Keys.Z) && !lastKeyboard.IsKeyDown(Keys.Z))
                {
                    if (!isStarted && startTimer == 0)
                    {
                        startTimer = 1;
                        soundDictionary["Splash"].Play(0.4f, 0, 0);
                    }
                }
                if (keyboard.IsKeyDown(Keys.X) && !lastKeyboard.IsKeyDown(Keys.X))
                {
                    // Nudging the tablet off -150 by one starts the fall in the block below, which
                    // only runs while the tablet is away from exactly -150. A press while the
                    // tablet is out flings it up instead.
                    if (tabletPosition == -150)
                    {
                        tabletPosition = tabletPosition + 1;
                    }
                    else
                    {
                        tabletSpeed = -14; //Fling it upwards
                    }
                }
                if (tabletPosition != -150)
                {
                    // Gravity is 0.3 per frame. Released at -149, the tablet passes 20 on frame 34
                    // moving at about 10.2, so it bounces back at -3. The next landing, at about
                    // 3, stops it, and both landings play Bump.
                    tabletSpeed += 0.3f;
                    tabletPosition += tabletSpeed;
                    if (tabletPosition >= 20)
                    {
                        tabletPosition = 20;
                        if(tabletSpeed > .5)
                            soundDictionary["Bump"].Play(1, 0, 0);
                        if (tabletSpeed > 4)
                        {
                            tabletSpeed = -3;
                        }
                        else
                        {
                            tabletSpeed = 0;
                        }
                    }
                }
                // A fling at -14 rises about 320 units before its peak, well past -150, so it is
                // caught here and parked at rest.
                if (tabletPosition < -150)
                {
                    tabletPosition = -150;
                    tabletSpeed = 0;
                }

                //Start the game after 80 ticks
                if (startTimer > 0 && !isStarted)
                {
                    // During the zoom, scale grows by startTimer/100 on ticks 2 to 80, about 32.4
                    // in total. The last 20 ticks each take 0.05 alpha, fading from 1 to about 0.
                    // On the next tick play starts, with startTimer held at 80.
                    startTimer++;
                    if (startTimer > 80)
                    {
                        startTimer = 80;
                        isStarted = true;
                        isFinished = false;
                    }
                    else
                    {
                        menuScale += startTimer / 100f;
                        if (startTimer > 60)
                        {
                            menuAlpha -= 0.05f;
                        }
                    }
                }
            }

            //Victory Lap!
            if (guy.IsDead)
            {
                // Death is the only way into the finished state. isStarted stays true, so play
                // keeps updating behind the score screen.
                isFinished = true;
            }

            if (isFinished)
            {
                // The score screen waits at startTimer 80 until a Z press, checked below, drops it
                // to 79. From there it counts down one per frame, reversing the zoom, and once it
                // hits 0 the next frame calls Reset.
                if (startTimer > 0)
                {
                    if (startTimer < 80)
                    {
                        startTimer--;
                        if (startTimer > 60)
                        {
                            // Alpha climbs 0.05 per frame while the timer runs from 78 down to 61,
                            // then snaps to 1. The scale loss of startTimer/80 per frame is
                            // clamped, so the menu never shrinks below its normal size.
                            menuAlpha += 0.05f;
                        }
                        else
                        {
                            menuAlpha = 1;
                        }
                        menuScale -= startTimer / 80f;
                        if (menuScale < 1)
                        {
                            menuScale = 1;
                        }
                    }
                }
                else
                {
                    Reset();
                }
                // This check runs after the countdown above, so the press takes effect on the next
                // frame. The startTimer >= 80 condition makes any press after the first do
                // nothing.
                if (keyboard.IsKeyDown(Keys.Z) && !lastKeyboard.IsKeyDown(Keys.Z) && startTimer >= 80)
                {
                    startTimer--;
                }
            }

            //Track Guy with the camera
            camera.TrackPosition(guy);

            base.Update(gameTime);
        }

        /// <summary>
        /// Appends to the list that the projectile loop in Update advances and prunes once each
        /// projectile goes inactive.
        /// </summary>
        public void AddProjectile(Animation Animation, Animation Impact, Vector2 Position, Vector2 Velocity, float Power, float Radius)
        {
            projectiles.Add(new Projectile(Animation, Impact, Position, Velocity, Power, Radius));
        }

        /// <summary>
        /// This constructor call takes no rotation, so Rotation is set on the object afterwards.
        /// </summary>
        public void AddParticle(Animation Animation, Vector2 Position, float Rotation, float Depth, int LifeSpan)
        {
            Particle p = new Particle(Animation, Position, Depth, LifeSpan);
            p.Rotation = Rotation;
            particles.Add(p);
        }

        protected override void Draw(GameTime gameTime)
        {
            /*
             * Normally we would be able to draw everything normally, however the animations add a problem
             * We can solve this by rendering to a smaller target (320 x 200) and drawing that scaled up
             * This looks much nicer and resolves any animation issues with resolutions greater than 320x200
             */
            RenderTarget2D target = new RenderTarget2D(GraphicsDevice, 320, 200);
            // A new 320x200 target is created on every frame. The Dispose after the final draw
            // releases it.
            GraphicsDevice.SetRenderTarget(target);

            GraphicsDevice.Clear(new Color(49, 60, 111));

            //Draw all objects that appear in the game and are affected by the camera's transform
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, null, null, camera.Transform(GraphicsDevice, guy));

            // This batch sorts by the layer depth passed to each draw, so depth rather than call
            // order decides what covers what.
            guy.Draw(spriteBatch);

            for (int i = 0; i < projectiles.Count; i++)
            {
                projectiles[i].Draw(spriteBatch);
            }
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].Draw(spriteBatch);
            }
            for (int i = 0; i < particles.Count; i++)
            {
                particles[i].Draw(spriteBatch);
            }
            for (int i = 0; i < powerups.Count; i++)
            {
                powerups[i].Draw(spriteBatch);
            }
            
            // Five tiles are placed per repeated layer: background0 starts from x -640 to 1920,
            // background1 from -768 to 2304, and background9 from -2304 to 2304. Each is placed by
            // DrawBackground with its own parallax factor.
            for (int i = 0; i < 5; i++)
            {
                DrawBackground(background0, new Vector2(640 * (i - 1), 104), 0.5f, 0.6f);
                DrawBackground(background1, new Vector2(768 * (i - 1), 0), 0.6f, 0.61f);
                DrawBackground(background9, new Vector2(1152 * (i - 2), 480), 0.9f, 0.68f);
            }
            DrawBackground(background2, new Vector2(640, 256), 0.7f, 0.62f);
            DrawBackground(background3, new Vector2(240, 256), 0.8f, 0.63f);
            DrawBackground(backgroundLighthouse, new Vector2(640, -1280), 0.9f, 0.69f);

            // Menu text is shown only while idle at the title, before Z is pressed.
            if (!isStarted && startTimer == 0)
            {
                // Each string is drawn twice, in the outline font in black and the pixel font in
                // gold, at neighbouring depths of -0.99 and -0.991. Subtracting (150, -80) places
                // it 150 left of and 80 below camera.Position.
                spriteBatch.DrawString(outlineFont, "Press 'Z' to Play!", camera.Position - new Vector2(150, -80), Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, -0.99f);
                spriteBatch.DrawString(font, "Press 'Z' to Play!", camera.Position - new Vector2(150, -80), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, -0.991f);

                spriteBatch.DrawString(outlineFont, "Press 'X' for Instructions.", camera.Position - new Vector2(150, -64), Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, -0.99f);
                spriteBatch.DrawString(font, "Press 'X' for Instructions.", camera.Position - new Vector2(150, -64), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, -0.991f);

                // The high score is right-aligned: subtracting (-150 + width) puts its right edge
                // at camera X + 150, mirroring the left-hand text. A 60-wide string starts at
                // camera X + 90.
                spriteBatch.DrawString(outlineFont, highscore + " :High Score", camera.Position - new Vector2(-150 + (font.MeasureString(highscore + " :High Score").X), -80), Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, -0.99f);
                spriteBatch.DrawString(font, highscore + " :High Score", camera.Position - new Vector2(-150 + (font.MeasureString(highscore + " :High Score").X), -80), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, -0.991f);
            }

            // The level art is a single texture drawn at world position (-2, -240).
            spriteBatch.Draw(levelTexture, new Vector2(-2, -240), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            spriteBatch.DrawString(outlineFont, "Score: " + guy.Score.ToString(), camera.Position - new Vector2(150, 90), Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, -0.9f);
            spriteBatch.DrawString(font, "Score: " + guy.Score.ToString(), camera.Position - new Vector2(150, 90), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, -0.91f);

            if (isFinished && isStarted)
            {
                string scoreBoard = "Score: " + guy.Score.ToString();

                // Update already raised highscore when the killing hit landed, so this >= test is
                // what still shows the message for the run that set it. It also shows on a tie.
                if (guy.Score >= highscore)
                {
                    scoreBoard += Environment.NewLine + "New High Score!";
                    highscore = guy.Score;
                }

                scoreBoard += Environment.NewLine + "Enemies Killed: " + guy.EnemiesKilled;

                scoreBoard += Environment.NewLine + Environment.NewLine + "Press 'Z' to continue.";

                // LineSpacing is changed on the shared font objects and stays at 12 for later
                // text. It is set before MeasureString so that the centring uses it.
                outlineFont.LineSpacing = 12;
                font.LineSpacing = 12;
                // Half the measured size, floored to whole pixels, is subtracted to centre the
                // block on camera.Position. Both draws are measured with font, so the outline
                // lines up with the fill.
                spriteBatch.DrawString(outlineFont, scoreBoard, camera.Position - new Vector2((float)Math.Floor(font.MeasureString(scoreBoard).X / 2), (float)Math.Floor(font.MeasureString(scoreBoard).Y / 2)), Color.Black, 0, Vector2.Zero, 1, SpriteEffects.None, -0.9f);
                spriteBatch.DrawString(font, scoreBoard, camera.Position - new Vector2((float)Math.Floor(font.MeasureString(scoreBoard).X / 2), (float)Math.Floor(font.MeasureString(scoreBoard).Y / 2)), Color.Gold, 0, Vector2.Zero, 1, SpriteEffects.None, -0.91f);
            }

            // drawBG returns to true whenever play has not started, so a new run shows the menu
            // again.
            if (!isStarted)
            {
                drawBG = true;
            }
            if (isStarted)
            {
                // Once play runs, the menu animation is hidden after it reaches frame 6 with Timer
                // at 2 or more, and it stays hidden until the next run.
                if (backgroundMenu.ImageIndex == 6 && backgroundMenu.Timer >= 2)
                {
                    drawBG = false;
                }
            }
            
            // The animation advances once per Draw call, whether or not it is shown.
            backgroundMenu.Update();
            if (drawBG)
            {
                backgroundMenu.Draw(spriteBatch, camera.Position + new Vector2(0, 80), Color.White * menuAlpha, 0, menuScale, -0.96f, false);
            }

            // The tablet's top sits at camera Y - 100 + tabletPosition: 250 above the camera when
            // stowed at -150, and 80 above it when landed at 20.
            spriteBatch.Draw(instructions, camera.Position + new Vector2(-50, -100 + tabletPosition), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, -0.9999f);

            /*
             * Stop our normal drawing, switch to the render target and draw it upscaled
             * There are no animations here so this won't appear distorted
             */
            spriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);
            // Scale 4 maps the 320x200 target onto 1280x800, and PointClamp keeps the pixels
            // hard-edged.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, null, null, Matrix.CreateScale(4));
            spriteBatch.Draw(target, Vector2.Zero, Color.White);
            spriteBatch.End();
            target.Dispose();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Parallax: the result equals Position + (camera - Position) * Distance, so a Distance of
        /// 0 stays fixed in the world and 1 follows the camera. For example, Position (640, 104),
        /// camera (100, 0) and Distance 0.5 give (370, 52).
        /// </summary>
        public void DrawBackground(Texture2D Texture, Vector2 Position, float Distance, float Depth)
        {
            // The camera position and the result are both rounded, so each layer lands on whole
            // pixels of the 320x200 target.
            Vector2 camPos = new Vector2((int)Math.Round(camera.Position.X), (int)Math.Round(camera.Position.Y));
            Vector2 diffPos = Position - camPos;
            diffPos *= Distance;
            Vector2 finalPos = new Vector2((int)Math.Round(Position.X - diffPos.X), (int)Math.Round(Position.Y - diffPos.Y));
            spriteBatch.Draw(Texture, finalPos, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, Depth);
        }
    }
}
