/*
 * Drives InputMappingSystem2 through a StandInController added to the static Attached list, and
 * records each callback as a line of text in a blocking queue so a test can wait for reports in
 * the order they arrive. The constructor registers the controller and starts the system before
 * each test. Dispose undoes both, so every test begins with one attached controller and an empty
 * queue.
 */
namespace MVAMS.Tests
{
    using System;
    using System.Collections.Concurrent;
    using AMS;
    using SharpDX.DirectInput;
    using Xunit;

    public class InputMappingSystem2Tests : IDisposable
    {
        /// <summary>
        /// Filled by the three callbacks and drained by Next and AssertQuiet; the blocking take
        /// lets a test wait for a report that comes in asynchronously.
        /// </summary>
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private readonly StandInController stick = new StandInController(Guid.NewGuid(), "Test Stick", 4, 1);

        public InputMappingSystem2Tests()
        {
            // X starts at 32767, so the axis test measures movement from here: a move of 8191
            // stays silent and a move of 8192 reports 40959.
            stick.State.X = 32767;
            StandInController.Attached.Add(stick);
            // The last two arguments match SetPollDelta(10, 10) below; with 8192 as the second, an
            // axis move of 8191 is not reported and a move of 8192 is.
            InputMappingSystem2.InitializeInputMappingSystem(
                (joystick, button, pressed) => events.Add("button " + joystick + " " + button + " " + pressed),
                (joystick, pov, value) => events.Add("pov " + joystick + " " + pov + " " + value),
                (joystick, axis, value) => events.Add("axis " + joystick + " " + axis + " " + value),
                10,
                8192);
        }

        public void Dispose()
        {
            // The system and the Attached list are static and shared by every test, so both are
            // reset here before the next test's constructor runs.
            InputMappingSystem2.CleanupInputMappingSystem();
            StandInController.Attached.Clear();
        }

        [Fact]
        public void ButtonsAndHatsOfTheAttachedControllerAreReportedOnceEach()
        {
            Assert.Single(InputMappingSystem2.Joysticks);
            Assert.Equal("Test Stick", InputMappingSystem2.Joysticks[0].Js.Information.InstanceName);
            Assert.Equal(4, InputMappingSystem2.Joysticks[0].Buttons.Count);
            Assert.Single(InputMappingSystem2.Joysticks[0].POVs);

            stick.State.Buttons[2] = true;
            Assert.Equal("button 0 2 1", Next());
            stick.State.Buttons[2] = false;
            Assert.Equal("button 0 2 0", Next());
            stick.State.PointOfViewControllers[0] = 9000;
            Assert.Equal("pov 0 0 9000", Next());
            stick.State.PointOfViewControllers[0] = -1;
            Assert.Equal("pov 0 0 -1", Next());
            AssertQuiet();
        }

        [Fact]
        public void AxisIsReportedOnceItHasMovedByTheThreshold()
        {
            // RotationZ moves 100 from its starting value, which is under the 8192 step, so
            // neither change is reported yet.
            stick.State.X = 32767 + 8191;
            stick.State.RotationZ = 100;
            AssertQuiet();

            stick.State.X = 32767 + 8192;
            Assert.Equal("axis 0 X 40959", Next());
            AssertQuiet();

            stick.State.Sliders[1] = 65535;
            Assert.Equal("axis 0 Slider2 65535", Next());
            // Lowering the second value to 10 makes the 100-unit Rz change large enough to report,
            // without touching the controller again.
            InputMappingSystem2.SetPollDelta(10, 10);
            Assert.Equal("axis 0 Rz 100", Next());
            AssertQuiet();
        }

        [Fact]
        public void NothingIsReportedAfterCleanup()
        {
            InputMappingSystem2.CleanupInputMappingSystem();

            stick.State.Buttons[0] = true;
            stick.State.PointOfViewControllers[0] = 0;
            stick.State.X = 0;

            AssertQuiet();
            Assert.Empty(InputMappingSystem2.Joysticks);
        }

        private string Next()
        {
            string reported;
            // Waits up to five seconds so the polling loop has time to notice the change.
            Assert.True(events.TryTake(out reported, 5000), "nothing reported");
            return reported;
        }

        private void AssertQuiet()
        {
            string reported;
            // Counts as quiet when nothing arrives within 200 ms; if something does arrive, its
            // text becomes the failure message.
            Assert.False(events.TryTake(out reported, 200), reported);
        }
    }
}
