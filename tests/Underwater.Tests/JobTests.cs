/*
 * Drives the one shared Controller frame by frame to check each thing a player can do. Frames
 * holds keys in the keyboard list for a run of frames, Read pulls private fields for the asserts,
 * and Round and Title put a fresh round or title in place first. The start test relies on the
 * state left by the fixture's first frame, and the quit test ends the game, so StartFirstQuitLast
 * runs them first and last. Die builds a death that two tests share: it beats the high score with
 * powerups, then puts a Slime beside the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Underwater.Tests
{
    /// <summary>
    /// One test for each job of the game, through the Controller that Program.Main runs.
    /// </summary>
    public partial class GameTests
    {
        [Fact]
        public void StartShowsTheTitleWithThePlayerOnASpawnLine()
        {
            // No Title call here, since this test reads what Initialize and the fixture's single
            // frame left: 20 loaded sounds, the background loop playing, a 1280 by 800 back buffer
            // and 51 lines.
            Assert.Equal(20, controller.soundDictionary.Count);
            Assert.Equal(SoundState.Playing, Read<SoundEffectInstance>(controller, "bgm").State);
            Assert.Equal(1280, controller.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(800, controller.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.Equal(51, controller.lines.Count);
            // The check accepts the player standing on the midpoint of any of these six lines.
            Assert.Contains(new[] { 0, 1, 5, 9, 21, 30 }, Index => controller.lines[Index].Midpoint() == Guy.Position);
            // Clamped keeps X between 160 and 1120 and Y at least -140, matching the camera's
            // limits.
            Assert.Equal(Clamped(Guy.Position), controller.camera.Position);
            // The title lines are drawn only before the first Z press.
            Assert.False(Read<bool>(controller, "isStarted"));
            // A zero timer and score show that no Z press and no pickup have happened yet.
            Assert.Equal(0, Read<int>(controller, "startTimer"));
            Assert.Equal(0, Guy.Score);
        }

        [Fact]
        public void XShowsAndHidesTheInstructionsTablet()
        {
            Title();
            // A single frame of X opens the tablet.
            Frames(1, Keys.X);
            List<float> fall = new List<float>();
            for (int i = 0; i < 120; i++)
            {
                Frames(1);
                // Records the tablet's height on each of the 120 frames after the press.
                fall.Add(Read<float>(controller, "tabletPosition"));
            }
            // The fast landing bounces back up before the tablet settles at its rest.
            int landing = fall.IndexOf(20);
            // IndexOf gives -1 if the tablet never reaches exactly 20, so this check also fails
            // then; the following frame must be above 20 again.
            Assert.True(landing > 0 && fall[landing + 1] < 20);
            Assert.Equal(20, fall.Last());

            // A second X press sends the tablet back up to -150 within 60 frames.
            Frames(1, Keys.X);
            Frames(60);
            Assert.Equal(-150, Read<float>(controller, "tabletPosition"));
        }

        [Fact]
        public void ZStartsTheRoundAfterTheMenuAnimation()
        {
            Title();
            // The tablet is opened first so the end of the test can see the round's start close
            // it.
            Frames(1, Keys.X);
            Frames(1, Keys.Z);
            Frames(40);
            // A second press while starting does not restart the animation.
            Frames(1, Keys.Z);
            // The Z press, 40 frames, the second Z and 37 more make 79 frames, and the round is
            // not yet started; had the second press restarted the animation, it would only be 38
            // frames in.
            Frames(37);
            Assert.False(Read<bool>(controller, "isStarted"));
            Assert.True(Read<float>(controller, "menuScale") > 1);

            // The 80th frame after the first Z starts the round, just as Round's press followed by
            // 80 frames does.
            Frames(1);
            Assert.True(Read<bool>(controller, "isStarted"));
            // Starting the round also closes the tablet, which is back at -150 after 30 frames.
            Frames(30);
            Assert.Equal(-150, Read<float>(controller, "tabletPosition"));
        }

        [Fact]
        public void ArrowsRunAndZJumpsBackOntoALine()
        {
            Round();
            // Friction takes 0.06 of each 0.12 step, and the clamp comes a frame after the speed
            // passes 2, so the top speed swings between 2 and 2.06.
            Frames(40, Keys.Right);
            // The range 1.999 to 2.061 gives a little float slack around the steps of 2 and 2.06.
            for (int i = 0; i < 10; i++)
            {
                float x = Guy.Position.X;
                Frames(1, Keys.Right);
                Assert.InRange(Guy.Position.X - x, 1.999f, 2.061f);
            }

            // The run may have carried the player off its line, so Land waits until it stands
            // again before Z is pressed.
            Land();
            Frames(1, Keys.Z);
            // On the press frame the upward speed is 3.8, compared to three decimals; negative Y
            // is up.
            Assert.Equal(-3.8f, Guy.Velocity.Y, 3);
            Assert.False(Guy.IsTouchingGround);
            Land();
            // After the jump the player comes to rest at the Point0 height of one of the map's
            // lines.
            Assert.Contains(controller.lines, Line => Line.Point0.Y == Guy.Position.Y);
            Assert.Equal(Clamped(Guy.Position), controller.camera.Position);
        }

        [Fact]
        public void HoldingXFiresEverySixteenFramesWhereAimed()
        {
            Round();
            // This is the Controller's own list, so reading it once is enough to see it change
            // after each frame.
            List<Projectile> projectiles = Read<List<Projectile>>(controller, "projectiles");
            // Fifteen frames with X and Up held fire nothing; the sixteenth adds exactly one shot,
            // moving straight up at 3 px a frame.
            Frames(15, Keys.X, Keys.Up);
            Assert.Empty(projectiles);
            Frames(1, Keys.X, Keys.Up);
            Projectile shot = Assert.Single(projectiles);
            Assert.Equal(new Vector2(0, -3), Read<Vector2>(shot, "velocity"));

            float distance = 0;
            // Follows the shot until it leaves the list, with a cap of 200 frames; distance keeps
            // the last value measured before the frame that removed it.
            for (int i = 0; i < 200 && projectiles.Contains(shot); i++)
            {
                distance = Vector2.Distance(shot.Position, Guy.Position);
                Frames(1);
            }
            Assert.DoesNotContain(shot, projectiles);
            // The shot is gone once it gets about 480 px from the player, roughly 160 frames at 3
            // px a frame.
            Assert.InRange(distance, 477, 480);
        }

        [Fact]
        public void WavesBringSlimesThenWhaloonsThenMimics()
        {
            Round();
            // Round's last frame counts as frame 1, so the 238 frames after it reach frame 239
            // with no enemy.
            Frames(238);
            Assert.Empty(controller.enemies);
            Frames(1);
            Slime slime = Assert.IsType<Slime>(Assert.Single(controller.enemies));
            // The first Slime appears on frame 240, 300 px above the player, compared to the
            // nearest whole pixel.
            Assert.Equal(Guy.Position.Y - 300, slime.Position.Y, 0);

            // The n-th Slime comes 240 + 239 + ... frames in: the 10th at 2355, the 25th at 5700.
            Dictionary<Enemy, int> spawned = new Dictionary<Enemy, int>();
            // Frames are numbered as above, so each enemy is stored with the frame on which it
            // first appears.
            for (int frame = 241; frame <= 5700; frame++)
            {
                // Drawing plays no part in the waves, and skipping it saves most of the time.
                controller.SuppressDraw();
                Frames(1);
                foreach (Enemy enemy in controller.enemies.Where(Enemy => !spawned.ContainsKey(Enemy)))
                {
                    spawned.Add(enemy, frame);
                }
            }
            // Ten waits running from 240 down to 231 add up to 2400 - 45 = 2355, and 25 waits
            // running from 240 down add up to 6000 - 300 = 5700.
            Assert.Equal(2355, spawned.Where(Pair => Pair.Key is Whaloon).Min(Pair => Pair.Value));
            Assert.Equal(5700, spawned.Where(Pair => Pair.Key is Mimic).Min(Pair => Pair.Value));
        }

        [Fact]
        public void ShotsWearDownASlimeAndItsDeathDropsTwelvePowerups()
        {
            Round();
            // A Slime 40 px to the side with 1.5 health, added straight into the game's enemy list
            // after loading its content.
            Slime slime = new Slime(Guy.Position + new Vector2(40, 0), 1.5f);
            slime.LoadContent(controller.Content);
            controller.enemies.Add(slime);

            // The key is added directly rather than through Frames, which would release it after
            // each call, so X stays held through both loops.
            keys.Add(Keys.X);
            int frames = 0;
            // Both loops share one frames counter, so the whole test is capped at 40 frames.
            while (slime.Health == 1.5f && frames++ < 40)
            {
                controller.RunOneFrame();
            }
            // One hit takes 1 health, from 1.5 down to 0.5, and the shot that hit is removed.
            Assert.Equal(0.5f, slime.Health);
            Assert.Empty(Read<List<Projectile>>(controller, "projectiles"));

            while (controller.enemies.Contains(slime) && frames++ < 40)
            {
                controller.RunOneFrame();
            }
            keys.Clear();
            Assert.Empty(controller.enemies);
            // The dead Slime leaves twelve powerups and counts as one kill.
            Assert.Equal(12, controller.powerups.Count);
            Assert.Equal(1, Guy.EnemiesKilled);
        }

        [Fact]
        public void PowerupsPayOnTouchAndVanishUntouched()
        {
            Round();
            Guy guy = Guy;
            // The starting stats, so the four payouts can be checked as differences.
            float power = guy.Power, reload = guy.ReloadSpeed, speed = guy.BulletSpeed;
            for (int type = 0; type < 4; type++)
            {
                // One powerup of each type, 0 to 3, placed on the player with no speed.
                controller.powerups.Add(new Powerup(controller.Content, guy.Position, Vector2.Zero, type));
            }
            // Each removal makes the next powerup in the list skip that frame.
            Frames(3);
            Assert.Empty(controller.powerups);
            // Together the four pay 100 score, +0.02 power, -0.04 reload and +0.04 bullet speed,
            // each compared to four decimals.
            Assert.Equal(100, guy.Score);
            Assert.Equal(power + 0.02f, guy.Power, 4);
            Assert.Equal(reload - 0.04f, guy.ReloadSpeed, 4);
            Assert.Equal(speed + 0.04f, guy.BulletSpeed, 4);

            // Set 200 px toward the middle of the 1280-wide map and 100 px up, so the player does
            // not touch it.
            controller.powerups.Add(new Powerup(controller.Content, guy.Position + new Vector2(guy.Position.X > 640 ? -200 : 200, -100), Vector2.Zero, 0));
            Frames(180);
            // The untouched powerup is still there after 180 frames and gone by 200.
            Assert.Single(controller.powerups);
            Frames(20);
            Assert.Empty(controller.powerups);
            // Expiring adds nothing to the score.
            Assert.Equal(100, guy.Score);
        }

        [Fact]
        public void TouchingAnEnemyKillsThePlayerOnLandingAndShowsTheResults()
        {
            Die();
            Assert.True(Guy.IsDead);
            Assert.True(Read<bool>(controller, "isFinished"));
            // The high score already matches the final score by the time the results show.
            Assert.Equal(Guy.Score, Read<float>(controller, "highscore"));
        }

        [Fact]
        public void ZOnTheResultsGoesBackToAFreshTitle()
        {
            Die();
            // Saved so the test can confirm the reset keeps it.
            float highscore = Read<float>(controller, "highscore");
            // The menu animation runs back from 79 to 0 before the reset.
            Frames(1, Keys.Z);
            Frames(79);
            // After Z and 79 frames the results are still showing.
            Assert.True(Read<bool>(controller, "isFinished"));

            // The next frame brings a fresh title: not started, the player alive, the enemy,
            // powerup and projectile lists empty, the player on one of the spawn lines, and the
            // high score kept.
            Frames(1);
            Assert.False(Read<bool>(controller, "isStarted"));
            Assert.False(Guy.IsDead);
            Assert.Empty(controller.enemies);
            Assert.Empty(controller.powerups);
            Assert.Empty(Read<List<Projectile>>(controller, "projectiles"));
            Assert.Contains(new[] { 0, 1, 5, 9, 21, 30 }, Index => controller.lines[Index].Midpoint() == Guy.Position);
            Assert.Equal(highscore, Read<float>(controller, "highscore"));
        }

        /// <summary>
        /// A round that beats the high score with money, then ends on a Slime beside the player.
        /// </summary>
        private void Die()
        {
            Round();
            Guy guy = Guy;
            float highscore = Read<float>(controller, "highscore");
            // Adds type 0 powerups until they are worth more than the high score at 100 each; for
            // example, a high score of 250 gives three powerups, worth 300.
            while (controller.powerups.Count * 100 <= highscore)
            {
                controller.powerups.Add(new Powerup(controller.Content, guy.Position, Vector2.Zero, 0));
            }
            // Gives the player up to ten frames to collect them.
            for (int i = 0; i < 10 && controller.powerups.Count > 0; i++)
            {
                Frames(1);
            }
            // A Slime 10 px away on the side toward the map's middle, close enough to touch.
            Slime slime = new Slime(guy.Position + new Vector2(guy.Position.X > 640 ? -10 : 10, 0), 3);
            slime.LoadContent(controller.Content);
            controller.enemies.Add(slime);

            // One frame of contact hurts the player without killing it. The high score already
            // follows the score, the camera's shake timer is running, and the player is knocked 2
            // px a frame away from the Slime and 3 up.
            Frames(1);
            Assert.True(guy.IsHurt);
            Assert.False(guy.IsDead);
            Assert.Equal(guy.Score, Read<float>(controller, "highscore"));
            Assert.True(Read<int>(controller.camera, "timeSpan") > 0);
            Assert.True(guy.Score > highscore);
            Assert.Equal(new Vector2(guy.Position.X > slime.Position.X ? 2 : -2, -3), guy.Velocity);
            // Waits up to 200 frames for the death to come.
            for (int i = 0; i < 200 && !guy.IsDead; i++)
            {
                Frames(1);
            }
        }

        [Fact]
        public void BackOnTheGamepadQuits()
        {
            BackButton button = new BackButton(controller);
            // As a component, Run updates it on every frame.
            controller.Components.Add(button);

            // Under Run, SDL's events are pumped, so the virtual pad connects and Back is read.
            controller.Run();

            // An exit within 2 to 10 frames shows that Back was read; an exit forced at frame 600
            // falls outside the range.
            Assert.InRange(button.FramesRun, 2, 10);
        }

        /// <summary>
        /// Plugs a virtual pad into SDL, through the library MonoGame loaded, and holds its Back
        /// button. It gives up after 600 frames, so a game that ignores Back still ends.
        /// </summary>
        private class BackButton : GameComponent
        {
            /// <summary>
            /// These delegates match the native SDL signatures that Function binds.
            /// </summary>
            private delegate int AttachVirtual(int Type, int Axes, int Buttons, int Hats);
            private delegate IntPtr Open(int DeviceIndex);
            private delegate int SetVirtualButton(IntPtr Joystick, int Button, byte Value);

            private int framesRun;

            public int FramesRun
            {
                get { return framesRun; }
            }

            public BackButton(Game Game) : base(Game)
            {
            }

            public override void Update(GameTime GameTime)
            {
                framesRun++;
                // The pad is plugged in on the first update only; the handle comes from the
                // NativeLibrary field of MonoGame's Sdl type.
                if (framesRun == 1)
                {
                    IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
                    // 1 is SDL's game controller type, and 4 its Back button.
                    int device = Function<AttachVirtual>(sdl, "SDL_JoystickAttachVirtual")(1, 6, 15, 0);
                    IntPtr joystick = Function<Open>(sdl, "SDL_JoystickOpen")(device);
                    // A value of 1 holds the button down from here on.
                    Function<SetVirtualButton>(sdl, "SDL_JoystickSetVirtualButton")(joystick, 4, 1);
                }
                if (framesRun == 600)
                {
                    Game.Exit();
                }
            }

            private static T Function<T>(IntPtr Library, string Name)
            {
                // GetExport finds the symbol's address in the loaded library and throws if it is
                // missing, and the pointer is then wrapped as a callable delegate.
                return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(Library, Name));
            }
        }
    }
}
