/*
 * Checks which daily bonus state the module reports for a save dated some hours before today's
 * cutoff, and for no save at all. StateAfterCheck builds a fresh module and calls SetSaveData and
 * then CheckBonus before it reads CurrentState.
 */
using System;
using MELLENIA.DailyBonuses;
using MELLENIA.Utils;
using Xunit;

namespace Game.Tests.Mellenia
{
    public class DailyBonusTests
    {
        private static DailBonusState StateAfterCheck(DailyBonusPlayerSave save)
        {
            var module = new DailyBonusesModule();
            module.SetSaveData(save);
            module.CheckBonus();
            return module.CurrentState;
        }

        private static DailyBonusPlayerSave SavedHoursBeforeCutoff(double hours)
        {
            // The cutoff is today's UTC midnight plus 2 hours.
            var cutoff = DateTime.UtcNow.Date.AddHours(2);
            // Moving back from the cutoff sets the saved date: 24 hours lands exactly on
            // yesterday's cutoff.
            return new DailyBonusPlayerSave { Day = 3, Date = Converter.SecondsFromDateUnix(cutoff.AddHours(-hours)) };
        }

        [Fact]
        public void BonusWindowsCountHoursFromTheSavedDateToTodaysCutoff()
        {
            // 23 hours back is still inside the current window, so the bonus counts as received;
            // 24 and 47 hours back both give an available bonus.
            Assert.Equal(DailBonusState.BonusReceived, StateAfterCheck(SavedHoursBeforeCutoff(23)));
            Assert.Equal(DailBonusState.HaveBonus, StateAfterCheck(SavedHoursBeforeCutoff(24)));
            Assert.Equal(DailBonusState.HaveBonus, StateAfterCheck(SavedHoursBeforeCutoff(47)));
        }

        [Fact]
        public void NewPlayerHasTheFirstBonus()
        {
            // A null save has no saved date, and the module still reports a bonus due.
            Assert.Equal(DailBonusState.HaveBonus, StateAfterCheck(null));
        }
    }
}
