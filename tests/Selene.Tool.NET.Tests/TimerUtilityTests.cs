/*
 * Checks Timer's tick rate and frame counting, and Utility's mouse and modifier queries against
 * keys set through the Win32 stubs. The assembly attribute runs every test alone, because Timer,
 * the stub key table and the model callbacks are static and shared.
 */
using System.Diagnostics;

using SeleneToolNET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selene.Tool.NET.Tests
{
    public class TimerTests
    {
        [Fact]
        public void GetOneSecIsTheCounterFrequencyAfterInitialize()
        {
            Assert.True(Timer.Initialize());
            // One second is Stopwatch.Frequency ticks.
            Assert.Equal((ulong)Stopwatch.Frequency, Timer.GetOneSec());
            Timer.Uninitialize();
        }

        [Fact]
        public void FrameControlCountsTheFramesACallerIsLate()
        {
            Timer.Initialize();
            // The first call sets the start. A call right after reports 1, and one after a 200 ms
            // sleep must report more.
            Timer.FrameControl(20);
            Assert.Equal(1u, Timer.FrameControl(20));
            System.Threading.Thread.Sleep(200);
            Assert.True(Timer.FrameControl(20) > 1);
            Timer.Uninitialize();
        }
    }

    public class UtilityTests
    {
        /// <summary>
        /// Lifts every key first so only the listed codes are down. Press() leaves none down.
        /// </summary>
        static void Press(params int[] keys)
        {
            Stubs.Win32.ReleaseAllKeys();
            foreach (int k in keys)
            {
                Stubs.Win32.SetKey(k, true);
            }
        }

        [Fact]
        public void MouseButtonsAreExclusiveAndMiddleOrBothIsM()
        {
            Press(1);
            Assert.True(Utility.IsPressMouseL());
            Assert.False(Utility.IsPressMouseR());
            Assert.False(Utility.IsPressMouseM());
            // With buttons 1 and 2 both down, neither L nor R answers and M does, as with code 4
            // alone.
            Press(1, 2);
            Assert.False(Utility.IsPressMouseL());
            Assert.False(Utility.IsPressMouseR());
            Assert.True(Utility.IsPressMouseM());
            Press(2);
            Assert.True(Utility.IsPressMouseR());
            Press(4);
            Assert.True(Utility.IsPressMouseM());
            Press();
            Assert.False(Utility.IsPressMouseM());
        }

        /// <summary>
        /// Each row holds the Win32 code for Shift, Alt or Ctrl with its left and right variants.
        /// which picks the only check that must be true.
        /// </summary>
        [Theory]
        [InlineData(16, 160, 161, 0)]
        [InlineData(18, 164, 165, 1)]
        [InlineData(17, 162, 163, 2)]
        public void ModifiersAnswerToLeftRightAndPlainCodes(int plain, int left, int right, int which)
        {
            System.Func<bool>[] checks = { Utility.IsPressShift, Utility.IsPressAlt, Utility.IsPressCtrl };
            foreach (int key in new[] { plain, left, right })
            {
                Press(key);
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(i == which, checks[i]());
                }
            }
            Press();
            Assert.False(checks[which]());
        }
    }
}
