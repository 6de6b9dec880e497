/*
 * Each test lets a first run create the fixed account u-player1 on the server and rewrites that
 * file to mark the tutorial done with a chosen coin count. It then replays a scripted list of
 * console commands and checks the printed screens, the log lines and the stored player. The
 * constants are the button presses the scripts share, and Last picks a label's final value from
 * the output. Some tests edit the stored player between runs to set up a later start.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Game.Tests.Jobs
{
    // The store's jobs (packs, coins, store, energy, rewarded videos, VIP, daily login bonus, ads), each from the start
    // through the player's console. The player first starts as a new user (the account is made, the tutorial begins);
    // the tutorial is then marked done in the server stand-in's state, as it is after a played tutorial, with the
    // coins the test needs. The daily bonus screen opens first on that start.
    public class StoreTests
    {
        /// <summary>
        /// Each start after the tutorial opens on DailyLoginView; this press closes it so Home is
        /// reached.
        /// </summary>
        const string Continue = "press DailyLoginView RewardAnim/Buttons/Continue";
        const string AllPacks = "press Home PlayNowArea/Tabs/Tab0/AllPacksButton";
        /// <summary>
        /// Items 0 to 2 of the first PackSelect row, in the order the tests rely on.
        /// </summary>
        const string StarterPack = "press PackSelect Rows/PackSelectRow0/Packs/PackSelectItem0/Cover";
        const string PopHits = "press PackSelect Rows/PackSelectRow0/Packs/PackSelectItem1/Cover";
        const string RockAnthems = "press PackSelect Rows/PackSelectRow0/Packs/PackSelectItem2/Cover";
        const string PlayLevel1 = "press PackStats Content/PlayArea/Level1/PlayButton";

        /// <summary>
        /// The caller owns and disposes the returned run; the 20-second wait lets the new account's
        /// player file exist before FinishTutorial reads it.
        /// </summary>
        static PlayerRun AfterTutorial(int coins)
        {
            var run = new PlayerRun();
            run.Run("wait 20");
            FinishTutorial(run.ServerDir, coins);
            return run;
        }

        /// <summary>
        /// Replaces the whole TutorialData object instead of setting single fields, so other
        /// tutorial values are dropped; a missing clientData string starts from an empty object.
        /// </summary>
        internal static void FinishTutorial(string serverDir, int coins)
        {
            var player = ReadPlayer(serverDir);
            var scriptData = (JObject)player["scriptData"];
            var clientData = JObject.Parse((string)scriptData["clientData"] ?? "{}");
            clientData["TutorialData"] = new JObject { ["TutorialVersion"] = 1, ["TutorialCompleted"] = true };
            scriptData["clientData"] = clientData.ToString(Formatting.None);
            player["currency1"] = coins;
            WritePlayer(serverDir, player);
        }

        /// <summary>
        /// These helpers always use the file of account player1, so they fit only runs with that
        /// account.
        /// </summary>
        internal static JObject ReadPlayer(string serverDir) => JObject.Parse(File.ReadAllText(Path.Combine(serverDir, "players", "u-player1.json")));
        static void WritePlayer(string serverDir, JObject player) => File.WriteAllText(Path.Combine(serverDir, "players", "u-player1.json"), player.ToString(Formatting.None));

        // The last value a label showed on the screen ("  CoinNumber: 400").
        internal static string Last(string output, string label) =>
            Regex.Matches(output, "^  " + Regex.Escape(label) + ": (.*)$", RegexOptions.Multiline).Last().Groups[1].Value.Trim();

        [Fact]
        public void BrowsePacksShowsOwnedAndPricedPacksAndLocksTheNextLevel()
        {
            using var run = AfterTutorial(400);
            var output = run.Run("wait 30", Continue, "wait 3", AllPacks, "wait 3", "screen",
                StarterPack, "wait 3", "press PackStats Content/PlayArea/Level2/PlayButton", "wait 2", "screen");
            var packSelect = output.Substring(output.IndexOf("[PackSelect]"));
            Assert.Contains("Title: Featured", packSelect);
            // The first pack shows 0/9 where the second shows its price of 300; the regex needs
            // them in this order with only whitespace between.
            Assert.Matches(@"TrackName: Starter Pack\s+Text: 0/9\s+TrackName: Pop Hits\s+Text: 300", packSelect);
            Assert.Contains("Title: Dance", packSelect);
            Assert.Contains("Name: Starter Pack", output);
            // Level 2 of a pack with level 1 unplayed opens the locked-level popup instead of a
            // game.
            Assert.Contains("[LockedLevelPopup]", output);
        }

        [Fact]
        public void UnlockingAPackDebitsItsPriceAndTooFewCoinsLeadToTheStore()
        {
            using var run = AfterTutorial(400);
            // Pop Hits takes 300 of the 400 coins, and the 100 left are too few for Rock Anthems,
            // so its unlock leads to the coins popup and on to the store.
            var output = run.Run("wait 30", Continue, "wait 3", AllPacks, "wait 3", PopHits, "wait 2", "screen",
                "press LockedPackPopup YES-BUTTON", "wait 3", "screen", "press UnlockedPackPopup Panel/CloseButton", "wait 2",
                RockAnthems, "wait 2", "press LockedPackPopup YES-BUTTON", "wait 2", "screen",
                "press NeedMoreCoinsPopup BUTTON-GET-COINS", "wait 3", "screen");
            Assert.Contains("CoinText: <sprite=0>300", output);
            Assert.Contains("PlaylistName: Pop Hits", output);
            Assert.Contains("[NeedMoreCoinsPopup]", output);
            // Only output after the last coins popup is searched, so the store view found must
            // have followed the get-coins press.
            Assert.Contains("[StoreView]", output.Substring(output.LastIndexOf("[NeedMoreCoinsPopup]")));
            Assert.Equal("100", Last(output, "CoinNumber"));
            var player = ReadPlayer(run.ServerDir);
            Assert.Equal(100, (int)player["currency1"]);
            Assert.Contains(player["scriptData"]["bundles"], b => (string)b["bundleId"] == "02_pop_hits" && (bool)b["isBought"]);
        }

        [Fact]
        public void StoreListsProductsRefusesAnUnpaidPurchaseAndGivesFreeCoinsOnceADay()
        {
            using var run = AfterTutorial(400);
            // The confirmed purchase of the first coin product ends cancelled, as the log line
            // checks; the ad button then claims the free coins.
            var output = run.Run("wait 30", Continue, "wait 3", "press Top Footer/StoreButton", "wait 3",
                "press StoreView Content/CoinPanel/CoinButtons/CoinButton1", "wait 2", "screen",
                "press PurchaseConfirmPopup CoinPurchase/YES-BUTTON", "wait 3", "screen",
                "press StoreView Content/CoinPanel/CoinButtons/CoinAdButton/AdButton", "wait 5", "screen");
            Assert.Contains("CurrencyValue: $0.99", output);
            Assert.Contains("purchase flow for coinspack3 (inapp): cancelled by the user", output);
            Assert.Contains("[Error] Failed to purchase", output);
            var afterPurchase = output.Substring(output.IndexOf("Failed to purchase"));
            // Between the failure and the free-coin claim the last coin count must still be 400,
            // so the failed purchase paid nothing.
            Assert.Equal("400", Last(afterPurchase.Substring(0, afterPurchase.IndexOf("Store - ClaimCoins")), "CoinNumber"));
            // 400 plus the 25 free coins gives 425, and a countdown follows the claim.
            Assert.Equal("425", Last(output, "CoinNumber"));
            Assert.Matches(@"CoinTimeText: \d\d:\d\d:\d\d", output);
            Assert.Equal(425, (int)ReadPlayer(run.ServerDir)["currency1"]);
        }

        [Fact]
        public void EnergyIsSpentPerGameRefilledWithCoinsAndCaughtUpOffline()
        {
            using var run = AfterTutorial(400);
            // One game: start level 1, leave it through the pause menu and reopen the Starter
            // Pack, ready for the next repetition.
            var playAndLeave = new[] { PlayLevel1, "wait 10", "press GameView PauseButton", "wait 1", "press GameView PausedMenu/Exit Button", "wait 3", AllPacks, "wait 3", StarterPack, "wait 3" };
            // Five games use up the energy, so the sixth level 1 press opens NoEnergy, which leads
            // to the store's first energy product bought with coins.
            var commands = new[] { "wait 30", Continue, "wait 3", AllPacks, "wait 3", StarterPack, "wait 3" }
                .Concat(Enumerable.Repeat(playAndLeave, 5).SelectMany(c => c))
                .Concat(new[] { "screen", PlayLevel1, "wait 2", "screen", "press NoEnergy BUTTON-GET-ENERGY", "wait 3",
                    "press StoreView Content/EnergyPanel/EnergyButtons/EnergyButton1", "wait 2",
                    "press PurchaseConfirmPopup EnergyPurchase/YES-BUTTON", "wait 3", "screen" });
            var output = run.Run(commands.ToArray());
            Assert.Contains("EnergyNumber: 0", output);
            Assert.Contains("[NoEnergy]", output);
            Assert.Equal("1", Last(output, "EnergyNumber"));
            // The energy bought costs 50 coins: 400 - 50 = 350, and the energy goes from 0 to 1.
            Assert.Equal("350", Last(output, "CoinNumber"));

            // Offline: the stored next regeneration time lies 11 minutes back, so with one point every 10 minutes two
            // points came due (at that time and 10 minutes after it).
            var player = ReadPlayer(run.ServerDir);
            // Unix seconds, written before the next run so the catch-up happens on its start.
            player["scriptData"]["energy"]["nextRegenerationTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 660;
            WritePlayer(run.ServerDir, player);
            output = run.Run("wait 30", "screen");
            // The 1 point left before the restart plus the 2 that came due gives 3.
            Assert.Equal("3", Last(output, "EnergyNumber"));
        }

        [Fact]
        public void RewardedVideoTriplesTheCoinsOfASoloGame()
        {
            using var run = AfterTutorial(400);
            // The answers need not be right; the test only needs a finished game that pays some
            // coins.
            var answers = Enumerable.Repeat(new[] { "press GameView Button1/AnswerButton", "wait 6" }, 10).SelectMany(c => c);
            var output = run.Run(new[] { "wait 30", Continue, "wait 3", AllPacks, "wait 3", StarterPack, "wait 3", PlayLevel1, "wait 10" }
                .Concat(answers).Concat(new[] { "wait 10", "screen", "press PostGameSolo RewardAnim/Buttons/DoubleButton", "wait 5", "screen" }).ToArray());
            // Matches each results screen: its score, then two values of which the second is the
            // coins; match 0 comes before the video and match 1 after.
            var results = Regex.Matches(output, @"^\[PostGameSolo\]\n  ScoreText: \d+\n  TextValue: \d+\n  TextValue: (\d+)", RegexOptions.Multiline);
            int coins = int.Parse(results[0].Groups[1].Value);
            Assert.True(coins > 0);
            Assert.Equal(3 * coins, int.Parse(results[1].Groups[1].Value));
            Assert.Contains("Rewarded video completed, reward given", output);
            // The server keeps 400 plus the tripled amount, not four times the coins: 12 coins
            // shown first give 36 after and 436 stored.
            Assert.Equal(400 + 3 * coins, (int)ReadPlayer(run.ServerDir)["currency1"]);
        }

        [Fact]
        public void DailyBonusPaysTheDaysCoinsAndXPDoublesWithAVideoAndIsRefusedAgainTheSameDay()
        {
            using var run = AfterTutorial(400);
            // Button collects the day's bonus and DoubleButton then doubles it through a video,
            // before Continue closes the view.
            var output = run.Run("wait 30", "press DailyLoginView Button", "wait 8", "screen",
                "press DailyLoginView RewardAnim/Buttons/DoubleButton", "wait 8", "screen", Continue, "wait 3", "screen");
            Assert.Matches(@"\[DailyLoginView\]\n  TimerText: \d\d:\d\d:\d\d\n  TextValue: 10\n  TextValue: 25", output);
            Assert.Contains("TextValue: 50", output);
            // The 25 coins doubled to 50 give 400 + 50 = 450, on screen and in the stored player.
            Assert.Equal("450", Last(output, "CoinNumber"));
            Assert.Equal(450, (int)ReadPlayer(run.ServerDir)["currency1"]);

            output = run.Run("wait 30", "screen");
            Assert.Contains("[Home]", output);
            Assert.DoesNotContain("[DailyLoginView]", output);
        }

        [Fact]
        public void InterstitialShowsWhenHomeIsShownTheSecondTime()
        {
            using var run = AfterTutorial(400);
            // Home shows on arrival and after each of the two backs; exactly one interstitial is
            // expected, and only after the first PackSelect navigation.
            var output = run.Run("wait 30", Continue, "wait 3", AllPacks, "wait 3", "back", "wait 3", AllPacks, "wait 3", "back", "wait 3");
            var shown = Regex.Matches(output, Regex.Escape("[IronSource stand-in] showing an interstitial")).Count;
            Assert.Equal(1, shown);
            Assert.True(output.IndexOf("showing an interstitial") > output.IndexOf("Navigating to PackSelect"));
        }

        // No button of this version opens the VIP offer (the Home and Store promo tab raises no event), so the test
        // opens NonSubscriberMessagePopup itself; the rest is the player's. Unpaid first, then paid by the test's call.
        [Fact]
        public void VipSubscriptionIsRefusedUnpaidAndWhenPaidWaivesEnergyUnlocksPacksAndStopsInterstitials()
        {
            using var run = new PaidPlayerRun();
            run.Folders.Run("wait 20");
            FinishTutorial(run.Folders.ServerDir, 400);
            var subscribe = new[] { "show NonSubscriberMessagePopup", "press NonSubscriberMessagePopup SubscribeButton", "wait 1",
                "press SubscriptionConfirmationPopup SubscribeButton", "wait 2", "screen" };
            // The subscribe script runs twice, first unpaid and then after the pay command, so
            // only the second purchase completes.
            var output = run.Run(new[] { "wait 15", Continue, "wait 2" }.Concat(subscribe).Concat(new[] { "pay" }).Concat(subscribe)
                .Concat(new[] { AllPacks, "wait 2", "back", "wait 2", AllPacks, "wait 2", RockAnthems, "wait 2", "screen", PlayLevel1, "wait 3" }).ToArray());
            // The paid log line splits the output: the refusal lies before it, the active
            // subscription after it.
            var paid = output.IndexOf("purchase flow for weeklysubscription (subs): paid");
            Assert.Contains("purchase flow for weeklysubscription (subs): cancelled by the user", output.Substring(0, paid));
            Assert.Contains("[NewMessage]", output.Substring(0, paid));
            Assert.DoesNotContain("Subscription state changed to: Active", output.Substring(0, paid));
            output = output.Substring(paid);
            Assert.Contains("Subscription state changed to: Active", output);
            Assert.Contains("[SubscriberMessagePopup]", output);
            Assert.Contains("Name: Rock Anthems", output);
            var played = output.Substring(output.IndexOf("Start playing bundle '03_rock_anthems'"));
            // No energy update after the Rock Anthems game starts shows the game took no energy.
            Assert.DoesNotContain("ENERGY UPDATED", played);
            Assert.Contains("Navigating to Home", output);
            Assert.DoesNotContain("showing an interstitial", output);
            // Coins stay at 400 although Rock Anthems was opened and played, so no price was
            // debited.
            Assert.Equal(400, (int)ReadPlayer(run.Folders.ServerDir)["currency1"]);
        }
    }
}
