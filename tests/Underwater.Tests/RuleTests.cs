/*
 * Checks the rules beneath the jobs by updating the game's objects one at a time instead of
 * running whole frames. Player and Step build a Guy and move it with keys held on lines the test
 * makes, the same way Frames holds keys for the game. A Camera, an Animation, enemies, powerups
 * and a Spawner are each updated directly, and some pass in the shared Controller for its content
 * and lists. Tests that read or change those lists start with Round or Title, so the state left by
 * earlier tests does not spill in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Underwater.Tests
{
    /// <summary>
    /// The rules the jobs rest on, each on the game's own objects.
    /// </summary>
    public partial class GameTests
    {
        /// <summary>
        /// An empty shot list passed to enemy updates, so no projectile ever hits them.
        /// </summary>
        private static readonly List<Projectile> noShots = new List<Projectile>();

        /// <summary>
        /// A player of its own, with the game's content, moved by Update as the Controller moves its
        /// player.
        /// </summary>
        private Guy Player(Vector2 Position, List<Line> Lines, int Updates, params Keys[] Held)
        {
            Guy guy = new Guy(Position);
            // Content comes from the shared Controller; Step with zero updates leaves the player
            // where it was placed.
            guy.LoadContent(controller.Content);
            Step(guy, Lines, Updates, Held);
            return guy;
        }

        private void Step(Guy Guy, List<Line> Lines, int Updates, params Keys[] Held)
        {
            keys.Clear();
            keys.AddRange(Held);
            for (int i = 0; i < Updates; i++)
            {
                // A new Camera at the origin on each update; these tests never read it.
                Guy.Update(controller, Lines, new Camera(Vector2.Zero));
            }
            keys.Clear();
        }

        [Fact]
        public void PlayerLandsOnTheHighestLineBelowItOnlyWhileFalling()
        {
            // A lower line at height 150 and an upper one at 100; the player starts at 120,
            // between them, moving up at 4 px a frame.
            List<Line> lines = new List<Line> { new Line(0, 150, 200, 150), new Line(0, 100, 200, 100, 3) };
            Guy guy = Player(new Vector2(100, 120), lines, 0);
            guy.Velocity = new Vector2(0, -4);

            // Rising from between the lines, it passes up through the upper one.
            Step(guy, lines, 8);
            // Eight updates take it above 100 without catching the upper line, since it is rising.
            Assert.True(guy.Position.Y < 100);
            Assert.False(guy.IsTouchingGround);

            // On the way down it lands on the upper line at 100, the highest one below it, which
            // is index 1 in the list.
            Step(guy, lines, 40);
            Assert.Equal(100, guy.Position.Y);
            Assert.True(guy.IsTouchingGround);
            Assert.Equal(1, guy.LineIndex);
        }

        [Fact]
        public void PlayerStopsAtTheMapEdgesAndBouncesOffThemWhenHurt()
        {
            // A single floor spanning the full 1280 px width.
            List<Line> lines = new List<Line> { new Line(0, 300, 1280, 300) };
            // The edge check comes before the move, so a player pushing on an edge stands within
            // one acceleration step of it.
            Guy guy = Player(new Vector2(20, 300), lines, 30, Keys.Left);
            // Thirty updates pushing left from x 20 leave the player between 11.88 and 12, still
            // moving at no more than one 0.12 step.
            Assert.InRange(guy.Position.X, 11.88f, 12);
            Assert.InRange(guy.Velocity.X, -0.12f, 0);

            Guy hurt = Player(new Vector2(1260, 300), lines, 1);
            // Kill(1) leaves this player hurt.
            hurt.Kill(1);
            Step(hurt, lines, 8);
            // Hurt at the right edge, it moves left at 2 px a frame and never goes past x 1268,
            // which is 1280 - 12.
            Assert.Equal(-2, hurt.Velocity.X);
            Assert.True(hurt.Position.X <= 1268);
        }

        [Fact]
        public void CameraStaysOnTheMapAndShakesForTheTremorSpan()
        {
            Camera camera = new Camera(Vector2.Zero);
            Guy guy = new Guy(new Vector2(40, -300));
            camera.TrackPosition(guy);
            // A player at (40, -300) is clamped to the camera's limits of (160, -140).
            Assert.Equal(new Vector2(160, -140), camera.Position);

            guy.Position = new Vector2(1250, 500);
            // The tremor's (1, 0) direction keeps the shake on X, so Y stays at 500 throughout.
            camera.SetTremor(2, new Vector2(1, 0), 40);
            List<float> shifts = new List<float>();
            for (int i = 0; i < 40; i++)
            {
                camera.TrackPosition(guy);
                shifts.Add(camera.Position.X - 1120);
                Assert.Equal(500, camera.Position.Y);
            }
            // Over the 40 calls the offset from the 1120 clamp stays between -2 and 1, and at
            // least one call moves it.
            Assert.All(shifts, Shift => Assert.InRange(Shift, -2, 1));
            Assert.Contains(shifts, Shift => Shift != 0);

            // On the 41st call the shake is over and the camera sits exactly on the clamp.
            camera.TrackPosition(guy);
            Assert.Equal(new Vector2(1120, 500), camera.Position);
        }

        [Theory]
        [InlineData(2, true, 0, 8, 1)]
        [InlineData(2, false, 0, 10, 2)]
        [InlineData(-2, true, 0, 4, 1)]
        [InlineData(-2, false, 2, 8, 0)]
        [InlineData(0, true, 1, 5, 1)]
        public void AnimationStepsLoopsHoldsAndPlaysBackwards(int ImageSpeed, bool IsLooping, int Start, int Updates, int Frame)
        {
            // Three 10-pixel frames; the texture plays no part in stepping.
            Animation animation = new Animation(null, Vector2.Zero, 10, 10, 30, 10, ImageSpeed, IsLooping);
            // The start frame is set directly, before any update.
            animation.ImageIndex = Start;
            for (int i = 0; i < Updates; i++)
            {
                animation.Update();
            }
            // The cases fit one step every two updates with speed 2 or -2. For example, a speed of
            // 2 with looping takes four steps from frame 0 (0, 1, 2, 0, 1) and ends on 1, while
            // without looping it holds on frame 2.
            Assert.Equal(Frame, animation.ImageIndex);
        }

        [Theory]
        [InlineData(9, 16)]
        [InlineData(6, 11)]
        [InlineData(3, 6)]
        public void WhaloonDetonatesSoonerWithLessHealthAndDropsNothing(float Health, int FramesToBlast)
        {
            Round();
            // A Whaloon 15 px above the player, with its health then overridden by the case.
            Whaloon whaloon = new Whaloon(Guy.Position + new Vector2(0, -15), 9);
            whaloon.LoadContent(controller.Content);
            whaloon.Health = Health;
            controller.enemies.Add(whaloon);

            int frames = 0;
            // Counts frames until the Whaloon leaves the list, capped at 30.
            while (controller.enemies.Contains(whaloon) && frames < 30)
            {
                Frames(1);
                frames++;
            }
            // Every 3 health lost takes 5 frames off the wait: 16 frames at 9 health, 11 at 6 and
            // 6 at 3.
            Assert.Equal(FramesToBlast, frames);
            // The blast leaves a particle at scale 1.5, drops no powerups and counts no kill.
            Assert.Contains(controller.particles, Particle => Particle.Scale == new Vector2(1.5f));
            Assert.Empty(controller.powerups);
            Assert.Equal(0, Guy.EnemiesKilled);
        }

        [Theory]
        [InlineData(false, 14)]
        [InlineData(true, 25)]
        public void KilledWhaloonsAndMimicsDropTheirPowerups(bool IsMimic, int Drops)
        {
            Round();
            // Placed 100 px toward the middle and 100 px up, so the enemy does not touch the
            // player.
            Vector2 position = Guy.Position + new Vector2(Guy.Position.X > 640 ? -100 : 100, -100);
            Enemy enemy;
            if (IsMimic)
            {
                Mimic mimic = new Mimic(position, 20);
                mimic.LoadContent(controller.Content);
                enemy = mimic;
            }
            else
            {
                Whaloon whaloon = new Whaloon(position, 9);
                whaloon.LoadContent(controller.Content);
                enemy = whaloon;
            }
            // With zero health it dies on its first update.
            enemy.Health = 0;
            controller.enemies.Add(enemy);

            for (int i = 0; i < 30 && controller.enemies.Contains(enemy); i++)
            {
                Frames(1);
            }
            Assert.Empty(controller.enemies);
            // A killed Whaloon drops 14 powerups and a killed Mimic 25, each counted as one kill.
            Assert.Equal(Drops, controller.powerups.Count);
            Assert.Equal(1, Guy.EnemiesKilled);
        }

        [Fact]
        public void MimicShrinksAwayComesBackBesideThePlayerAndDiesInTwoSteps()
        {
            Guy guy = Player(controller.lines[0].Midpoint(), controller.lines, 2);
            Mimic mimic = new Mimic(guy.Position + new Vector2(60, 0), 20);
            mimic.LoadContent(controller.Content);
            // Grows from its start size to a scale of 1 within 25 updates.
            for (int i = 0; i < 25 && mimic.Scale < 1; i++)
            {
                mimic.Update(controller, noShots, guy, controller.lines);
            }
            Assert.Equal(1, mimic.Scale);
            // One living frame at full size, which sets the strips' rows.
            mimic.Update(controller, noShots, guy, controller.lines);

            // More than 160 px away, it shrinks, then comes back 100 px behind the player.
            guy.Position = new Vector2(300, guy.Position.Y);
            for (int i = 0; i < 60 && mimic.Position.X != 200; i++)
            {
                mimic.Update(controller, noShots, guy, controller.lines);
                // Shrinks on every update until it reappears.
                Assert.True(mimic.Scale < 1);
            }
            // It returns at x 200, 100 px behind the player at 300.
            Assert.Equal(new Vector2(200, 597), mimic.Position);

            mimic.Health = 0;
            // The first update at zero health leaves it active with 2 health, the first of the two
            // steps.
            mimic.Update(controller, noShots, guy, controller.lines);
            Assert.True(mimic.IsActive);
            Assert.Equal(2, mimic.Health);
            for (int i = 0; i < 80 && mimic.IsActive; i++)
            {
                // The second step ends it within 80 updates, with 0 health and above where it
                // stood.
                mimic.Update(controller, noShots, guy, controller.lines);
            }
            Assert.False(mimic.IsActive);
            Assert.Equal(0, mimic.Health);
            Assert.True(mimic.Position.Y < 597);
            // The death strip kept its own row of the sheet.
            Assert.Equal(new Vector2(26, 28), Read<AnimationEffect[]>(mimic, "animation")[8].TilePosition);
        }

        [Fact]
        public void MimicHurtsThePlayerOnlyAtFullSize()
        {
            Round();
            // A Mimic placed right on the player.
            Mimic mimic = new Mimic(Guy.Position, 20);
            mimic.LoadContent(controller.Content);
            controller.enemies.Add(mimic);
            for (int i = 0; i < 25 && mimic.Scale < 1; i++)
            {
                // The player stays unhurt for as long as the Mimic is still growing.
                Assert.False(Guy.IsHurt);
                Frames(1);
            }
            Assert.True(Guy.IsHurt);
        }

        [Theory]
        [InlineData(50, 1)]
        [InlineData(-50, -1)]
        [InlineData(5, 0)]
        public void SlimeHopsTowardThePlayer(float Offset, int Direction)
        {
            List<Line> lines = new List<Line> { new Line(0, 300, 1280, 300) };
            Slime slime = new Slime(new Vector2(640, 300), 3);
            slime.LoadContent(controller.Content);
            Guy guy = new Guy(new Vector2(640 + Offset, 300));
            for (int i = 0; i < 60; i++)
            {
                // For the first 60 updates the Slime stays where it is.
                slime.Update(controller, noShots, guy, lines);
            }
            Assert.Equal(new Vector2(640, 300), slime.Position);

            slime.Update(controller, noShots, guy, lines);
            // On the 61st update it moves 1 px toward the player, or not at all when the player is
            // within 5 px, and rises off the line.
            Assert.Equal(640 + Direction, slime.Position.X);
            Assert.True(slime.Position.Y < 300);
        }

        [Fact]
        public void PowerupsBounceOffTheHighestLineBelowOnlyWhileFalling()
        {
            // A full-width floor at 300 and a short line at 280 spanning x 600 to 680, with the
            // powerup starting between them at x 640.
            List<Line> lines = new List<Line> { new Line(0, 300, 1280, 300), new Line(600, 280, 680, 280) };
            // The player is placed far away so the powerup is never picked up.
            Guy guy = new Guy(new Vector2(0, -1000));
            Powerup powerup = new Powerup(controller.Content, new Vector2(640, 290), Vector2.Zero, 3);
            List<float> heights = new List<float>();
            for (int i = 0; i < 60; i++)
            {
                powerup.Update(controller, guy, lines);
                heights.Add(powerup.Position.Y);
            }
            // Type 3 bounces at -2 - 3 / 8, first off the line under its start, then, having
            // risen through the upper line, off that one.
            Assert.Contains(300 - 2.375f, heights);
            Assert.Contains(280 - 2.375f, heights);
            // It never drops below the floor.
            Assert.DoesNotContain(heights, Height => Height > 300);
        }

        [Fact]
        public void SpawnerShortensEachWait()
        {
            // Title clears the game's enemy list, which the new Spawner fills.
            Title();
            Spawner spawner = new Spawner();
            Guy guy = new Guy(new Vector2(640, 400));
            List<int> slimes = new List<int>(), whaloons = new List<int>(), mimics = new List<int>();
            for (int frame = 1; frame <= 8090; frame++)
            {
                int count = controller.enemies.Count;
                spawner.Update(controller, controller.Content, guy);
                // Only the enemies added by this update, those after the count taken before it.
                foreach (Enemy enemy in controller.enemies.Skip(count))
                {
                    (enemy is Slime ? slimes : enemy is Whaloon ? whaloons : mimics).Add(frame);
                    if (enemy is Whaloon)
                    {
                        // Each Whaloon appears 320 px from the player, compared to two decimals,
                        // and never below it.
                        Assert.Equal(320, Vector2.Distance(enemy.Position, guy.Position), 2);
                        Assert.True(enemy.Position.Y <= guy.Position.Y);
                    }
                    if (enemy is Mimic)
                    {
                        // Each Mimic appears 120 px to one side of the player.
                        Assert.Equal(120, Math.Abs(enemy.Position.X - guy.Position.X));
                    }
                }
            }
            // The waits shrink by their own steps: Slimes 240, 239, 238, Whaloons 595 then 590,
            // Mimics 1200 then 1190, so 8090 frames hold exactly three Mimics.
            Assert.Equal(new[] { 240, 479, 717 }, slimes.Take(3));
            Assert.Equal(new[] { 2355, 2950, 3540 }, whaloons.Take(3));
            Assert.Equal(new[] { 5700, 6900, 8090 }, mimics);
        }

        [Fact]
        public void FiringDownSlowsTheFallAsPowerGrows()
        {
            Guy guy = Player(new Vector2(640, 0), new List<Line>(), 0);
            // Power 1.5 gives gravity 0.2 - 0.05 and a fall cap of 4 - 0.25.
            guy.Power = 1.5f;
            Step(guy, new List<Line>(), 1, Keys.Down, Keys.X);
            // The first update with the slowed gravity gives 0.15; after 25 updates the fall
            // reaches the 3.75 cap, so 41 updates end on it.
            Assert.Equal(0.15f, guy.Velocity.Y, 4);
            Step(guy, new List<Line>(), 40, Keys.Down, Keys.X);
            Assert.Equal(3.75f, guy.Velocity.Y, 4);
        }

        [Fact]
        public void ReversingOnTheGroundSpinJumpsAndSpinFiresPairs()
        {
            // Title empties the game's projectile list, which this player's shots are added to.
            Title();
            List<Line> lines = new List<Line> { new Line(0, 300, 1280, 300) };
            Guy guy = Player(new Vector2(300, 300), lines, 40, Keys.Right);
            Step(guy, lines, 1, Keys.Left, Keys.Z);
            // Reversing on the ground with Z gives a jump at 5.3 px a frame, compared with 3.8 for
            // a plain jump.
            Assert.Equal(-5.3f, guy.Velocity.Y, 4);

            List<Projectile> projectiles = Read<List<Projectile>>(controller, "projectiles");
            Step(guy, lines, 9, Keys.X);
            Assert.Equal(6, projectiles.Count);
            // The last two shots fly in opposite directions, so their velocities add up to zero.
            Assert.Equal(Vector2.Zero, Read<Vector2>(projectiles[4], "velocity") + Read<Vector2>(projectiles[5], "velocity"));
        }
    }
}
