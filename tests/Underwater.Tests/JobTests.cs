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
            Assert.Equal(20, controller.soundDictionary.Count);
            Assert.Equal(SoundState.Playing, Read<SoundEffectInstance>(controller, "bgm").State);
            Assert.Equal(1280, controller.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(800, controller.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.Equal(51, controller.lines.Count);
            Assert.Contains(new[] { 0, 1, 5, 9, 21, 30 }, Index => controller.lines[Index].Midpoint() == Guy.Position);
            Assert.Equal(Clamped(Guy.Position), controller.camera.Position);
            // The title lines are drawn only before the first Z press.
            Assert.False(Read<bool>(controller, "isStarted"));
            Assert.Equal(0, Read<int>(controller, "startTimer"));
            Assert.Equal(0, Guy.Score);
        }

        [Fact]
        public void BackOnTheGamepadQuits()
        {
            BackButton button = new BackButton(controller);
            controller.Components.Add(button);

            // Under Run, SDL's events are pumped, so the virtual pad connects and Back is read.
            controller.Run();

            Assert.InRange(button.FramesRun, 2, 10);
        }

        /// <summary>
        /// Plugs a virtual pad into SDL, through the library MonoGame loaded, and holds its Back
        /// button. It gives up after 600 frames, so a game that ignores Back still ends.
        /// </summary>
        private class BackButton : GameComponent
        {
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
                if (framesRun == 1)
                {
                    IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary").GetValue(null);
                    // 1 is SDL's game controller type, and 4 its Back button.
                    int device = Function<AttachVirtual>(sdl, "SDL_JoystickAttachVirtual")(1, 6, 15, 0);
                    IntPtr joystick = Function<Open>(sdl, "SDL_JoystickOpen")(device);
                    Function<SetVirtualButton>(sdl, "SDL_JoystickSetVirtualButton")(joystick, 4, 1);
                }
                if (framesRun == 600)
                {
                    Game.Exit();
                }
            }

            private static T Function<T>(IntPtr Library, string Name)
            {
                return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(Library, Name));
            }
        }
    }
}
