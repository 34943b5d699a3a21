using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The keyboard list and the one Game are shared by every test, so none run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Underwater.Tests
{
    /// <summary>
    /// One Controller for the whole run: disposing a Game tears down MonoGame's OpenAL, and a second
    /// one could then load no sound.
    /// </summary>
    public class GameFixture : IDisposable
    {
        private Controller controller;

        public Controller Controller
        {
            get { return controller; }
        }

        public GameFixture()
        {
            controller = new Controller();
            // Frames are driven one by one, with no wait for the 60 Hz tick.
            controller.IsFixedTimeStep = false;
            controller.RunOneFrame();
        }

        public void Dispose()
        {
            controller.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// The start test reads the state Initialize left, and the quit test ends the Game, so they run
    /// first and last.
    /// </summary>
    public class StartFirstQuitLast : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> TestCases) where TTestCase : ITestCase
        {
            return TestCases.OrderBy(TestCase => TestCase.TestMethod.Method.Name == nameof(GameTests.StartShowsTheTitleWithThePlayerOnASpawnLine) ? 0
                : TestCase.TestMethod.Method.Name == nameof(GameTests.BackOnTheGamepadQuits) ? 2 : 1);
        }
    }

    [Collection("Game")]
    [TestCaseOrderer("Underwater.Tests.StartFirstQuitLast", "Underwater.Tests")]
    public partial class GameTests
    {
        // Keyboard.GetState() reads this list, which SDL's key events fill when the game runs.
        private static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private readonly Controller controller;

        public GameTests(GameFixture Fixture)
        {
            controller = Fixture.Controller;
        }

        private Guy Guy
        {
            get { return Read<Guy>(controller, "guy"); }
        }

        /// <summary>
        /// Runs Count frames with the given keys held, then lets them go.
        /// </summary>
        private void Frames(int Count, params Keys[] Held)
        {
            keys.Clear();
            keys.AddRange(Held);
            for (int i = 0; i < Count; i++)
            {
                controller.RunOneFrame();
            }
            keys.Clear();
        }

        /// <summary>
        /// Reads a private field, looking through the base classes.
        /// </summary>
        private static T Read<T>(object Owner, string Name)
        {
            for (Type type = Owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(Owner);
                }
            }
            throw new MissingFieldException(Owner.GetType().Name, Name);
        }

        /// <summary>
        /// A fresh round on the title, as the continue path builds it, with no key held.
        /// </summary>
        private void Title()
        {
            Frames(1);
            controller.Reset();
            Frames(1);
        }

        /// <summary>
        /// Z on the title, the 80-tick menu animation, then the round's first frame, in which the
        /// player lands on its line.
        /// </summary>
        private void Round()
        {
            Title();
            Frames(1, Keys.Z);
            Frames(80);
            Assert.True(Read<bool>(controller, "isStarted"));
            Assert.True(Guy.IsTouchingGround);
        }

        /// <summary>
        /// Runs frames with no key held until the player stands on a line.
        /// </summary>
        private void Land()
        {
            for (int i = 0; i < 300 && !Guy.IsTouchingGround; i++)
            {
                Frames(1);
            }
            Assert.True(Guy.IsTouchingGround);
        }

        private static Vector2 Clamped(Vector2 Position)
        {
            return new Vector2(MathHelper.Clamp(Position.X, 160, 1120), Math.Max(Position.Y, -140));
        }
    }
}
