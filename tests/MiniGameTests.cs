/*
 * Plays the bubble mini-game through Scene commands: entering from the player menu, picking a
 * level, popping bubbles, catching items and going through the name, top-ten and buy menus.
 * Helpers write private timer fields of the live MiniGameMenu by reflection, so an item or bubble
 * appears at once. Daily plays live in GameGlobals.gameState.bubbleState, and the tests reset them
 * by hand or lift the limit by giving the gameBubble item, which is taken back in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game;
using UnityEngine;
using Xunit;
using Core;

public class MiniGameTests
{
    /// <summary>
    /// Reads through gameState on each use, because a restart can replace the state object.
    /// </summary>
    private static BubbleState Plays { get { return GameGlobals.gameState.bubbleState; } }

    private static void Set(string field, object value)
    {
        // The field is looked up by name on the MiniGameMenu found in the scene, so both must
        // exist when this is called.
        typeof(MiniGameMenu).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Scene.Find<MiniGameMenu>(), value);
    }

    /// <summary>Enters the mini-game, picks the level and lets the cat blow.</summary>
    private static void Start(Scene scene, int level)
    {
        scene.Run("tap PlayerMenu.OnBtnClickBubbles", "tap MiniGameLevelMenu.OnBtnClickLevel " + level, "tap OnCatEvent.AllowPushBubble");
    }

    private static string Pop(Scene scene)
    {
        // Waits for a bubble to exist, then pops it and returns the screen text.
        scene.WaitFor(() => Scene.Find<Bubble>() != null);
        return scene.Run("tap Bubble.OnClick", "show");
    }

    /// <summary>An item falls at once; tapping it costs a life.</summary>
    private static string CatchItem(Scene scene)
    {
        Set("momentItemBurn", DateTime.Now);
        scene.WaitFor(() => Scene.Find<Item>() != null);
        return scene.Run("tap Item.OnClick", "show");
    }

    /// <summary>
    /// Lives are the attempt icons that are still active, three at the start.
    /// </summary>
    private static int Lives { get { return Scene.Find<MiniGameMenu>().attemptsBubbles.Count(b => b.gameObject.activeSelf); } }

    [Fact]
    public void EnteringOffersLevelsUpToTheBestThenTheBuyMenu()
    {
        using (var scene = new Scene())
        {
            GameGlobals.gameState.bubbleGameBestLevel = 3;
            string shown = scene.Run("tap PlayerMenu.OnBtnClickBubbles", "show");
            // With best level 3, only levels 1 to 3 are offered.
            Assert.Contains("MiniGameLevelMenu/labelLevels: Levels 1-3", shown);
            shown = scene.Run("tap MiniGameLevelMenu.OnBtnClickLevel 4", "show");
            Assert.Contains("Level 4 is not offered", scene.Log);
            // Picking level 4 is refused and logged, and the game does not start, so the play icon
            // stays as it was.
            Assert.Contains("btnPlayIcon: [btnPlayCircle]", shown);
            shown = scene.Run("tap MiniGameLevelMenu.OnBtnClickLevel 3", "show");
            Assert.Contains("MiniGameMenu/labelLevel: Level 3", shown);
            Assert.Contains("btnPlayIcon: [btnPauseCircle]", shown);
            Assert.Null(Scene.Find<MiniGameLevelMenu>());
            // Starting one level uses one of the three daily plays.
            Assert.Equal(2, Plays.Attempts);
            // Two more starts use up the remaining plays, so the next entry opens the buy menu
            // instead of the level menu.
            for (int i = 0; i < 2; i++) scene.Run("tap MiniGameMenu.OnBtnClickBack", "tap PlayerMenu.OnBtnClickBubbles", "tap MiniGameLevelMenu.OnBtnClickLevel 1");
            scene.Run("tap MiniGameMenu.OnBtnClickBack", "tap PlayerMenu.OnBtnClickBubbles");
            Assert.Null(Scene.Find<MiniGameLevelMenu>());
            Assert.NotNull(Scene.Find<MiniGamePurchaseMenu>());
            scene.Run("tap MiniGamePurchaseMenu.OnBtnClickClose");
        }
    }

    [Fact]
    public void DailyPlaysLockForADayAndABoughtBalanceSkipsTheCount()
    {
        using (var scene = new Scene())
        {
            scene.Run("tap PlayerMenu.OnBtnClickBubbles", "tap MiniGameLevelMenu.OnBtnClickLevel 1");
            Assert.Equal(2, Plays.Attempts);
            // Using a play sets LastActivation about 24 hours ahead, which is when the plays come
            // back.
            Assert.InRange((DateTime.FromBinary(Plays.LastActivation) - DateTime.Now).TotalHours, 23.9, 24);
            Plays.Attempts = 0;
            scene.Run("tap MiniGameMenu.OnBtnClickBack", "tap PlayerMenu.OnBtnClickBubbles");
            Assert.Equal(0, Plays.Attempts);
            scene.Run("tap MiniGamePurchaseMenu.OnBtnClickClose", "tap MiniGameMenu.OnBtnClickBack");
            // Once that moment has passed, entering refills the plays to 3 and offers the levels
            // again.
            Plays.LastActivation = DateTime.Now.AddMinutes(-1).ToBinary();
            scene.Run("tap PlayerMenu.OnBtnClickBubbles");
            Assert.Equal(3, Plays.Attempts);
            Assert.NotNull(Scene.Find<MiniGameLevelMenu>());
            scene.Run("tap MiniGameLevelMenu.OnBtnClickClose", "tap MiniGameMenu.OnBtnClickBack");
            Plays.Attempts = 0;
            // A bought gameBubble lets play go ahead without the buy menu and without using up a
            // daily play.
            Soomla.Store.StoreInventory.GiveItem("gameBubble", 1);
            try
            {
                scene.Run("tap PlayerMenu.OnBtnClickBubbles", "tap MiniGameLevelMenu.OnBtnClickLevel 1");
                Assert.Null(Scene.Find<MiniGamePurchaseMenu>());
                Assert.Equal(0, Plays.Attempts);
            }
            finally { Soomla.Store.StoreInventory.TakeItem("gameBubble", 1); }
        }
    }

    [Fact]
    public void ALevelScoresPopsAndLosesLivesToEscapesAndItems()
    {
        using (var scene = new Scene())
        {
            GameGlobals.gameState.bubbleGameBestLevel = 2;
            Start(scene, 2);
            // At level 2 each pop scores 2.
            Assert.Contains("labelScores: Score: 2", Pop(scene));
            Assert.Contains("labelScores: Score: 4", Pop(scene));
            scene.WaitFor(() => Scene.Find<Bubble>() != null);
            // Moving the bubble far below the field lets it escape, which costs a life and removes
            // it.
            Scene.Find<Bubble>().transform.localPosition = new Vector3(0, -1000, 0);
            scene.WaitFor(() => Lives == 2);
            Assert.Null(Scene.Find<Bubble>());
            CatchItem(scene);
            Assert.Equal(1, Lives);
            Assert.Contains("labelScores: Score: 4", scene.Run("show"));
        }
    }

    [Fact]
    public void LevelTimesTwentyPopsLevelsUpAndPastTwentyWins()
    {
        using (var scene = new Scene())
        {
            Start(scene, 1);
            // Level 1 needs 20 pops (level × 20), so from 19 one more pop moves to level 2 and
            // raises the best level.
            Set("pointsBubbleBursted", 19);
            string shown = Pop(scene);
            Assert.Contains("MiniGameMenu/labelLevel: Level 2", shown);
            Assert.Contains("MiniGameMenu/labelInfo: Level 2!", shown);
            Assert.Contains("labelRecord: Record: 1", shown);
            Assert.Equal(2, GameGlobals.gameState.bubbleGameBestLevel);
            scene.Run("tap MiniGameMenu.OnBtnClickBack");
            GameGlobals.gameState.bubbleGameBestLevel = 20;
            Start(scene, 20);
            // 399 + 1 = 400 = 20 × 20, and passing level 20 wins and asks for a name.
            Set("pointsBubbleBursted", 399);
            shown = Pop(scene);
            Assert.Contains("MiniGameMenu/labelInfo: You win!", shown);
            scene.WaitFor(() => Scene.Find<MiniGameEnterNameMenu>() != null);
            Assert.Equal(20, GameGlobals.gameState.bubbleGameRecord);
        }
    }

    [Fact]
    public void PauseStopsScoringAndResumeClearsTheField()
    {
        using (var scene = new Scene())
        {
            Start(scene, 1);
            scene.WaitFor(() => Scene.Find<Bubble>() != null);
            // Makes a bubble turn at once, while the game gets paused in the same run.
            Set("momentAngleBurn", DateTime.Now);
            string shown = scene.Run("wait 0", "tap MiniGameMenu.OnBtnClickPlay", "tap Bubble.OnClick", "show");
            Assert.Contains("btnPlayIcon: [btnPlayCircle]", shown);
            // A tap while paused scores nothing and leaves the bubble in place.
            Assert.Contains("labelScores: Score: 0", shown);
            Assert.NotNull(Scene.Find<Bubble>());
            shown = scene.Run("tap MiniGameMenu.OnBtnClickPlay", "show");
            Assert.Contains("btnPlayIcon: [btnPauseCircle]", shown);
            // Resuming clears the field, so the cat has to be allowed to blow again before the
            // next pop, which scores 1.
            Assert.Null(Scene.Find<Bubble>());
            scene.Run("tap OnCatEvent.AllowPushBubble");
            Assert.Contains("labelScores: Score: 1", Pop(scene));
        }
    }

    [Fact]
    public void ATopTenLossAsksForANameAndShowsTheTableHighlighted()
    {
        using (var scene = new Scene())
        {
            // With Bob at 5 and Ann at 0, a score of 1 should rank second.
            GameGlobals.gameState.topTable = new List<BubbleRecord> { new BubbleRecord("Ann", 0), new BubbleRecord("Bob", 5) };
            Start(scene, 1);
            Pop(scene);
            // After one pop, three caught items use up all three lives, which ends the game.
            for (int i = 0; i < 3; i++) CatchItem(scene);
            string shown = scene.Run("show");
            Assert.Contains("MiniGameMenu/labelInfo: You lost", shown);
            Assert.Contains("labelRecord: Record: 1", shown);
            shown = scene.Run("tap UIInput.set_value Kim", "tap MiniGameEnterNameMenu.OnBtnClickOk", "show");
            Assert.Null(Scene.Find<MiniGameEnterNameMenu>());
            Assert.Contains("row1/labelName: Bob", shown);
            Assert.Contains("row2/labelName: Kim", shown);
            Assert.Contains("row2/labelPoints: 1", shown);
            Assert.Contains("row3/labelName: Ann", shown);
            var grid = Scene.Find<MiniGameTopTableMenu>().grid.transform;
            // Only the new row, Kim's, is drawn in yellow.
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => grid.GetChild(i).GetComponent<MiniGameTopTableRecordRenderer>().labelName.color == Color.yellow));
            scene.Run("tap MiniGameTopTableMenu.OnBtnClickClose");
            Assert.Contains("row2/labelName: Kim", scene.Run("tap MiniGameMenu.OnBtnClickTop10", "show"));
        }
    }

    [Fact]
    public void NoNameIsAskedForAScoreOutsideTheTopTen()
    {
        using (var scene = new Scene())
        {
            Start(scene, 1);
            for (int i = 0; i < 3; i++) CatchItem(scene);
            Assert.Contains("You lost", scene.Run("show"));
            Assert.Null(Scene.Find<MiniGameEnterNameMenu>());
            // Ten entries worth 1 each fill the table, so a later score of 1 only ties the last
            // entry and no name is asked for.
            GameGlobals.gameState.topTable = Enumerable.Range(0, 10).Select(i => new BubbleRecord("P" + i, 1)).ToList();
            scene.Run("tap MiniGameMenu.OnBtnClickBack");
            Start(scene, 1);
            Pop(scene);
            for (int i = 0; i < 3; i++) CatchItem(scene);
            Assert.Null(Scene.Find<MiniGameEnterNameMenu>());
        }
    }

    [Fact]
    public void BackReturnsToThePlayer()
    {
        using (var scene = new Scene())
        {
            Start(scene, 1);
            string shown = scene.Run("tap MiniGameMenu.OnBtnClickBack", "show");
            Assert.Contains("PlayerMenu/titleLabel: Song 1", shown);
            Assert.DoesNotContain("MiniGameMenu", shown);
            // Leaving the mini-game hides the bottle in the 3D world.
            Assert.False(World3D.Instance.bottle.GetComponent<Renderer>().enabled);
        }
    }

    [Fact]
    public void BuyMenuBuysUnpaidRestoresAndCloses()
    {
        using (var scene = new Scene())
        {
            scene.Run("tap PlayerMenu.OnBtnClickBubbles", "tap MiniGameLevelMenu.OnBtnClickClose");
            Plays.Attempts = 0;
            string cancelled = null;
            Action<Soomla.Store.PurchasableVirtualItem> onCancel = item => cancelled = item.ItemId;
            Soomla.Store.StoreEvents.OnMarketPurchaseCancelled += onCancel;
            // The harness answers a buy with a cancel event for gameBubble, after which the
            // preloader is gone and the buy menu stays open.
            try { scene.Run("tap MiniGameMenu.OnBtnClickPlay", "tap MiniGamePurchaseMenu.OnBtnClickPurchase"); }
            finally { Soomla.Store.StoreEvents.OnMarketPurchaseCancelled -= onCancel; }
            Assert.Equal("gameBubble", cancelled);
            Assert.Null(Scene.Find<PreloaderMenu>());
            Assert.NotNull(Scene.Find<MiniGamePurchaseMenu>());
            // Restore closes the buy menu.
            scene.Run("tap MiniGamePurchaseMenu.OnBtnClickRestore");
            Assert.Null(Scene.Find<MiniGamePurchaseMenu>());
            scene.Run("tap MiniGameMenu.OnBtnClickPlay", "tap MiniGamePurchaseMenu.OnBtnClickClose");
            Assert.Null(Scene.Find<MiniGamePurchaseMenu>());
            scene.Run("tap MiniGameMenu.OnBtnClickPlay");
            // A completed purchase of the bubble game closes the buy menu after one frame.
            Soomla.Store.StoreEvents.OnMarketPurchase(PurchasePackAssets.GAME_BUBBLES, "", null);
            scene.Run("wait 0");
            Assert.Null(Scene.Find<MiniGamePurchaseMenu>());
        }
    }

    [Fact]
    public void MainPurchaseMenuButtonsOnlyLog()
    {
        using (var scene = new Scene())
        {
            string before = scene.Run("show");
            // The three pack buttons only write to the log and leave the screen as it was, with no
            // preloader.
            scene.Run("tap UIPurchaseMenu.OnBtnClickPurchaseGumptionPack", "tap UIPurchaseMenu.OnBtnClickPurchaseImaginationPack", "tap UIPurchaseMenu.OnBtnClickPurchaseEducationalPack");
            Assert.Contains("Press OnBtnClickPurchaseEducationalPack!", scene.Log);
            Assert.Null(Scene.Find<PreloaderMenu>());
            Assert.Equal(before, scene.Run("show"));
        }
    }
}
