/*
 * Runs a bubble-popping mini-game whose rules live in this component. Update calls Direction once
 * per frame to move bubbles, cull anything that left the view, tidy finished splashes, run music
 * and idle narration, spawn bubbles and items, and end the level. Entry to a game depends on a
 * purchased "gameBubble" balance or on free attempts in the persisted
 * GameGlobals.gameState.bubbleState, which refill once LastActivation has passed. Show leads to
 * SetData and then OnBtnClickPlay, which opens the purchase popup or the level picker, and the
 * picker's OnSelectLevel calls Clear and starts play. Cat animations from CatEventAudio gate
 * spawning, and their finish callbacks clear GameGlobals.pushBubbleAllowed; bubble spawning waits
 * until that flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Soomla.Store;
using Game;
using Core;

public class MiniGameMenu : MonoBehaviour
{
    /// <summary>
    /// Used only as the level cap: OnLevelUp keeps playing while currentLevel is at most 20, and
    /// reaching 21 ends the game as a win.
    /// </summary>
    private const int ATTEMPTS_MAX = 20;
    /// <summary>
    /// Points per burst bubble before they are multiplied by currentLevel, so at level 3 each
    /// bubble is worth 3 points.
    /// </summary>
    private const int POINTS_FOR_BUBBLE = 1;
    /// <summary>
    /// Lives per game, and the number of free attempts granted when bubbleState is created or
    /// refilled.
    /// </summary>
    private const int ATTEMPTS_COUNT = 3;
    /// <summary>
    /// Multiplied by the level to get the bubbles needed for a level-up, and divided into 30
    /// seconds to get the bubble spawn interval.
    /// </summary>
    private const int BUBBLES_COUNT_FIRST = 20;
    private const int POINTS_FOR_HIT = 50;
    private const int POINTS_FOR_MISS = 100;
    private const int NEXT_SETTING_TIMEOUT = 450;
    private const int BLOCK_SECONDS = 500;
    private const int PLACE_INTERVAL = 5;

    /// <summary>
    /// Sets the first idle narration to no sooner than 5 seconds after this component is created;
    /// UpdateNarrationTimeDelay later pushes it 30 to 59 seconds ahead.
    /// </summary>
    private DateTime nextNarration = DateTime.Now.AddSeconds(5);

    public GameObject bubblePrefab;
    public List<GameObject> itemsPrefab;
    public PlayerMenu playerMenu;

    public UILabel labelScores;
    public UILabel labelRecord;
    public UILabel labelInfo;
    public UILabel labelLevel;

    public List<Transform> attemptsBubbles;

    public UISprite btnPlayIcon;
    public GameObject btnBackgroundMusic;

    public GameObject blockUI;
    public GameObject roof;

    public List<AudioClip> effectAudios;
    public AudioClip audioClipSmallBubbleSplash;

    /// <summary>
    /// Lives left in the current game; after each decrement it also indexes the icon in
    /// attemptsBubbles to hide.
    /// </summary>
    private int attempts = ATTEMPTS_COUNT;
    private bool gameStarted = false;
    private bool gamePause = false;
    private bool isBestResult = false;
    private static GameObject prefab;

    /// <summary>
    /// The current level.
    /// </summary>
    private int currentLevel;

    /// <summary>
    /// Bubbles bursted on the current level.
    /// </summary>
    private int pointsBubbleBursted;

    /// <summary>
    /// Bubbles to burst for the level up.
    /// </summary>
    private int bubblesCountMax;

    /// <summary>
    /// Score of the current game.
    /// </summary>
    private int pointsScore;

    /// <summary>
    /// Attempts count burn.
    /// </summary>
    private int attemptsCount = 0;

    /// <summary>
    /// Moments the angle burn.
    /// </summary>
    private DateTime momentAngleBurn = DateTime.Now;

    /// <summary>
    /// The moment item burn.
    /// </summary>
    private DateTime momentItemBurn = DateTime.Now;

    /// <summary>
    /// Bubbles on field.
    /// </summary>
    private List<GameObject> bubbles = new List<GameObject>();

    /// <summary>
    /// The items on field.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();

    /// <summary>
    /// Splashes on field.
    /// </summary>
    private List<GameObject> splashes = new List<GameObject>();

    /// <summary>
    /// Vars on start.
    /// </summary>
    private int startLevel = GameConfig.bubbleGameStartLevel;

    /// <summary>
    /// Burn angle time.
    /// </summary>
    private float burnAngle = 5;

    /// <summary>
    /// Record record of current game.
    /// </summary>
    BubbleRecord currentBubbleRecord;

    /// <summary>
    /// When showing, also starts the menu music and runs SetData, so opening the menu goes straight
    /// into the play flow.
    /// </summary>
    public void Show(bool show)
    {
        gameObject.SetActive(show);

        if (show)
        {
            this.btnBackgroundMusic.SetActive(true);
            this.PlayBackgroundMusic("Audio/BubbleGame/S_Countrybumkin", false); // part of befor bubble music

            this.SetData();
        }
    }

    /// <summary>
    /// Resets the menu to a not-started state and then calls OnBtnClickPlay to open the purchase
    /// popup or the level picker.
    /// </summary>
    public void SetData()
    {
        this.gameStarted = this.gamePause = false;
        this.UpdateBtnPlayState();

        // Creates the persisted state on first use with ATTEMPTS_COUNT free attempts and a
        // LastActivation of now.
        if (GameGlobals.gameState.bubbleState == null)
        {
            GameGlobals.gameState.bubbleState = new BubbleState(ATTEMPTS_COUNT, DateTime.Now.ToBinary());
        }

        long lastAttempt = GameGlobals.gameState.bubbleState.LastActivation;

        // Refills free attempts only when nothing was purchased, none are left, and the moment
        // Clear stored (24 hours after the last charged start) has passed; with a start at 10:00,
        // the refill comes after 10:00 the next day.
        if (StoreInventory.GetItemBalance("gameBubble") <= 0 && GameGlobals.gameState.bubbleState.Attempts <= 0 && DateTime.Now > DateTime.FromBinary(lastAttempt))
        {
            GameGlobals.gameState.bubbleState.Attempts = ATTEMPTS_COUNT;
        }

        // Moves the roof back to z 1000, in case a clap left it at z 0.
        this.BurnWindow();

        this.currentLevel = this.startLevel;
        this.labelScores.text = string.Format(Localization.Get("bubbleGameScrores"), 0);
        this.labelRecord.text = string.Format(Localization.Get("bubbleGameRecord"), GameGlobals.gameState.bubbleGameRecord);

        this.OnBtnClickPlay();
    }

    /// <summary>
    /// Does one of three things: when no game has started it gates on attempts and then opens the
    /// level picker; when started and paused it resumes; when started and running it pauses.
    /// </summary>
    public void OnBtnClickPlay()
    {
        Debug.Log("OnBtnClickPlay!");

        // The gate applies only before a game starts, so pausing and resuming never open the
        // purchase popup.
        if (!this.gameStarted && StoreInventory.GetItemBalance("gameBubble") <= 0 && GameGlobals.gameState.bubbleState.Attempts <= 0)
        {
            MiniGamePurchaseMenu.Show();
            return;
        }

        // Any cat event other than the head clap is interrupted; the clap is left to finish
        // because its callback restores the UI.
        if (CatEventAudio.Instance().CurrentEventState != CatEventAudio.CatEvent.PlayWithCatHead)
        {
            CatEventAudio.Instance().StopInterrupt();
        }

        if (!this.gameStarted)
        {
            MiniGameLevelMenu.Show(GameGlobals.gameState.bubbleGameBestLevel, OnSelectLevel);
        }
        else
        {
            if (this.gamePause)
            {
                // Resuming first pops every leftover bubble so the paused field is not counted
                // against the player.
                this.RemoveBubbles();

                if (CatEventAudio.Instance().CurrentEventState != CatEventAudio.CatEvent.PlayWithCatHead)
                {
                    World3D.Instance.catModel.GetComponent<Animation>().CrossFade("showBubbleBottle");
                }

                // Lets SpawnBubbles fire on the next frame it is allowed to, instead of waiting
                // out the old interval.
                this.momentAngleBurn = DateTime.Now;
                this.gamePause = false;
            }
            else
            {
                this.gamePause = true;

                SoundManager.PlaySoundOneShot("Audio/BubbleGame/FX04");
                SoundManager.StopBackgroundSound();

                if (CatEventAudio.Instance().CurrentEventState != CatEventAudio.CatEvent.PlayWithCatHead)
                {
                    // The device-hiding animation plays only when no head clap is running;
                    // otherwise DiagonalClapFinish starts it once it sees gamePause.
                    CatEventAudio.Instance().Play(CatEventAudio.CatEvent.HideBubbleDevices, string.Empty, true, this.OnBtnClickBackFinish);
                }
            }

            // Both pause and resume stop bubble pushing until a later animation allows it again.
            GameGlobals.pushBubbleAllowed = false;

            this.UpdateBtnPlayState();
        }

        // Pushes idle narration 30 to 59 seconds away so it does not play straight after a button
        // press.
        this.UpdateNarrationTimeDelay();
    }

    public void OnBtnClickBack()
    {
        Debug.Log("OnBtnClickBack!");

        if (this.gameStarted)
        {
            // Plays the hide animation only for a game in progress.
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.HideBubbleDevices, string.Empty, true, this.OnBtnClickBackAnimationFinish);
        }

        this.gameStarted = this.gamePause = false;
        GameGlobals.pushBubbleAllowed = false;

        // The bottle and stick are hidden at once instead of waiting for the animation callback,
        // because the menu closes on the next lines.
        World3D.Instance.bottle.GetComponent<Renderer>().enabled = false;
        World3D.Instance.stick.GetComponent<Renderer>().enabled = false;

        this.Show(false);
        this.playerMenu.Show(true);

        if (SoundManager.IsSoundSourceEnabled())
        {
            SoundManager.PlayBackgroundSound(null);
        }
    }

    public void OnBtnClickTop10()
    {
        Debug.Log("OnBtnClickTop10!");
        MiniGameTopTableMenu.Show(GameGlobals.gameState.topTable, currentBubbleRecord);
    }

    /// <summary>
    /// Clears all bubbles and items.
    /// </summary>
    private void Clear()
    {
        // Turns every life icon back on, including any beyond the first ATTEMPTS_COUNT.
        foreach (Transform attemptsBubble in this.attemptsBubbles)
        {
            attemptsBubble.gameObject.SetActive(true);
        }

        this.RemoveBubbles();
        this.ClearPasires();

        this.BurnWindow();

        // Only the first ATTEMPTS_COUNT entries of attemptsBubbles are used as lives.
        this.attempts = ATTEMPTS_COUNT;
        this.attemptsCount = 0;
        this.isBestResult = false;
        this.pointsScore = 0;
        this.currentLevel = this.startLevel;
        this.pointsBubbleBursted = 0;
        // The bubble target grows with the start level: level 2 needs 2 × 20 = 40 bursts.
        this.bubblesCountMax = this.currentLevel * BUBBLES_COUNT_FIRST;
        // Holds spawning for one second; OnSelectLevel overrides this with now right after calling
        // Clear.
        this.momentAngleBurn = DateTime.Now.AddSeconds(1);
        // Next has an exclusive upper bound, so the first item comes 5 to 9 whole seconds after
        // the start.
        this.momentItemBurn = DateTime.Now.AddSeconds(RandomUtils.GetRandom().Next(5, 10));

        this.labelScores.text = string.Format(Localization.Get("bubbleGameScrores"), 0);
        this.labelInfo.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        this.labelInfo.gameObject.SetActive(false);

        this.gameStarted = false;
        this.gamePause = false;

        GameGlobals.hideBottleAfterPush = GameGlobals.bubbleSplashForPipeDevice = false;

        // Each start costs one free attempt while any are left, and it moves the refill moment 24
        // hours past this start; players who rely on the purchased balance with no free attempts
        // left are not charged.
        if (GameGlobals.gameState.bubbleState.Attempts > 0)
        {
            GameGlobals.gameState.bubbleState.Attempts--;
            GameGlobals.gameState.bubbleState.LastActivation = DateTime.Now.AddHours(24).ToBinary();
        }

        this.UpdateLevelInterface(this.currentLevel);
    }

    /// <summary>
    /// Updates the level of the interface.
    /// </summary>
    private void UpdateLevelInterface(int level)
    {
        this.labelLevel.text = string.Format(Localization.Get("bubbleGameLevel"), level);
    }

    /// <summary>
    /// Raises the cat hit event.
    /// </summary>
    private void OnTargetHit()
    {
        // Picks a random clip; Next(0, Count) excludes Count, so every index is valid as long as
        // effectAudios is not empty.
        SoundManager.PlaySoundOneShot(this.effectAudios[RandomUtils.GetRandom().Next(0, this.effectAudios.Count)]);
    }

    /// <summary>
    /// Raises the gun hit event.
    /// </summary>
    private void OnTargetMiss()
    {
    }

    /// <summary>
    /// Raises the bubble destroy event.
    /// </summary>
    /// <param name="go">Go.</param>
    private void OnBubbleDestroy(GameObject go)
    {
        // Remove returns false when the bubble is already gone (popped by RemoveBubbles or culled
        // off-screen), so a late destroy callback scores nothing and plays no second splash.
        if (!bubbles.Remove(go))
        {
            return;
        }

        // Bubbles that burst while paused or before a game starts still splash but add no points.
        if (gameStarted && !gamePause)
        {
            attemptsCount++;
            pointsBubbleBursted++;
            // Points scale with level: 10 bubbles at level 4 add 40.
            pointsScore += POINTS_FOR_BUBBLE * currentLevel;

            this.labelScores.text = string.Format(Localization.Get("bubbleGameScrores"), pointsScore);

            // attemptsCount counts bursts within the level, so this sound plays on the 15th, 30th
            // and later multiples; OnOver sets it back to 0.
            if (attemptsCount % 15 == 0)
            {
                SoundManager.PlaySoundOneShot("Audio/BubbleGame/Boll");
            }

            // The new-record sound plays at most once per game and only when a stored record above
            // zero has just been beaten.
            if (!this.isBestResult && GameGlobals.gameState != null && GameGlobals.gameState.bubbleGameRecord > 0 && GameGlobals.gameState.bubbleGameRecord < pointsScore)
            {
                this.isBestResult = true;
                SoundManager.PlaySoundOneShot("Audio/BubbleGame/Winner02");
            }
        }

        // ShowBubblesSplash keeps the splash prefab's own z, so only x and y of the bubble matter
        // here.
        this.ShowBubblesSplash(new Vector3(go.transform.position.x, go.transform.position.y, 0));
        this.OnTargetHit();

        Destroy(go);
    }

    /// <summary>
    /// Raises the item destroy event.
    /// </summary>
    /// <param name="item">Item.</param>
    private void OnItemDestroy(GameObject item)
    {
        // Handles an item being destroyed through its callback; unlike a bubble, an item costs a
        // life through BubbleStep.
        if (!items.Remove(item))
        {
            return;
        }

        // The clap reaction plays only during live play with no other cat event running, and it
        // blocks input until DiagonalClapFinish.
        if (gameStarted && !gamePause && CatEventAudio.Instance().CurrentEventState == CatEventAudio.CatEvent.None)
        {
            // block interface
            blockUI.SetActive(true);
            // Brings the roof forward to z 0 for the clap; BurnWindow in DiagonalClapFinish sends
            // it back to 1000.
            roof.transform.localPosition = new Vector3(roof.transform.localPosition.x, roof.transform.localPosition.y, 0);

            // cat anim
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.PlayWithCatHead, "clapHead2", false, this.DiagonalClapFinish);
        }

        this.OnTargetMiss();
        Destroy(item);
        // BubbleStep does nothing unless a game is running and lives remain.
        this.BubbleStep();
    }

    /// <summary>
    /// Bubbles the step.
    /// </summary>
    private void BubbleStep()
    {
        // Takes one life: hides its icon, splashes there, pops the whole field and plays the miss
        // reaction.
        if (!gameStarted || gamePause)
        {
            return;
        }

        // Stops attempts from going below zero, which would make the index on the next line
        // invalid.
        if (attempts - 1 < 0)
        {
            return;
        }

        attempts--;
        // Decrementing before indexing hides the icons from the highest index down: with 3 lives,
        // icons 2, 1 and 0 in turn.
        this.attemptsBubbles[attempts].gameObject.SetActive(false);

        this.ShowBubblesSplash(attemptsBubbles[attempts].transform.position);
        SoundManager.PlaySoundOneShot("Audio/BubbleGame/No_OFF_A");
        this.RemoveBubbles();

        this.PlayBackgroundMusic("Audio/BubbleGame/S_Countrybumkin", false);

        if (CatEventAudio.Instance().CurrentEventState == CatEventAudio.CatEvent.None)
        {
            // The BubbleOutside reaction plays only when the cat is free; its callback restarts
            // the push animation.
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.BubbleOutside, string.Empty, true, this.OnAttemptWraspAnimationFinish);
        }
    }

    /// <summary>
    /// Determines whether this instance is over.
    /// </summary>
    /// <returns><c>true</c> if this instance is over; otherwise, <c>false</c>.</returns>
    private bool IsOver()
    {
        // A level ends either when lives run out or when enough bubbles have burst; with lives
        // left, OnOver treats it as a level-up.
        return (attempts <= 0 || pointsBubbleBursted >= bubblesCountMax);
    }

    /// <summary>
    /// Raises the over events.
    /// </summary>
    private void OnOver()
    {
        // Lives remaining means the level ended on its burst target, so it counts as cleared.
        if (attempts > 0)
        {
            this.OnLevelUp();
        }
        else
        {
            this.OnLoss();
        }

        // Clears the per-level counters after either outcome so the next level's IsOver starts
        // from zero.
        attemptsCount = 0;
        pointsBubbleBursted = 0;
        
        GameGlobals.pushBubbleAllowed = GameGlobals.hideBottleAfterPush = GameGlobals.bubbleSplashForPipeDevice = false;

        this.UpdateLevelInterface(this.currentLevel);
        // The record and best level are saved after every level end, not only when the game is
        // over.
        this.UpdateBestResult();
        this.UpdateNarrationTimeDelay();
    }

    /// <summary>
    /// Raises the loss event.
    /// </summary>
    private void OnLoss()
    {
        TweenScale tsn = null;

        this.labelInfo.gameObject.SetActive(true);
        this.labelInfo.text = Localization.Get("bubbleGameYouLost");
        tsn = TweenScale.Begin(this.labelInfo.gameObject, 0.5f, new Vector3(2, 2, 2));
        // The tween is captured by the lambda so it removes itself when it finishes; the "you
        // lost" text stays on screen until Clear hides it.
        tsn.AddOnFinished(() => { Destroy(tsn); });
        this.gameStarted = this.gamePause = false;

        SoundManager.PlaySoundOneShot("Audio/BubbleGame/OFF");
        // LevelLose plays only after the hide animation finishes, through OnAnimationPauseFinish.
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.HideBubbleDevices, string.Empty, true, this.OnAnimationPauseFinish);

        SoundManager.StopBackgroundSound();
        this.UpdateBtnPlayState();
        // May open the name prompt when the score qualifies for the top table.
        this.ServeScore();
    }

    /// <summary>
    /// Raises the lev up event.
    /// </summary>
    private void OnLevelUp()
    {
        this.currentLevel++;

        // Levels 1 to 20 continue with a new target; reaching 21 leaves the else branch to end the
        // game as a win.
        if (this.currentLevel <= ATTEMPTS_MAX)
        {
            TweenScale tsn = null;

            // The target grows 20 bursts per level: level 4 needs 80.
            this.bubblesCountMax = this.currentLevel * BUBBLES_COUNT_FIRST;
            // Uses the same interval as SpawnBubbles: level 4 gives 30 / 80 = 0.375 seconds before
            // the next bubble.
            this.momentAngleBurn = DateTime.Now.AddSeconds(30d / (this.currentLevel * BUBBLES_COUNT_FIRST));
            // The first item of the new level comes after 30 / level seconds, 7.5 seconds at level
            // 4; after that SpawnItems uses its own delay.
            this.momentItemBurn = DateTime.Now.AddSeconds(30f / (this.currentLevel * 1));

            this.labelInfo.gameObject.SetActive(true);
            this.labelInfo.text = string.Format(Localization.Get("bubbleGameLevelUp"), this.currentLevel);
            tsn = TweenScale.Begin(this.labelInfo.gameObject, 2, new Vector3(2, 2, 2));
            tsn.AddOnFinished(() =>
            {
                this.labelInfo.text = string.Empty;
                this.labelInfo.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);

                Destroy(tsn);
            });

            this.PlayBackgroundMusic("Audio/BubbleGame/Loop2", false);
            SoundManager.PlaySoundOneShot("Audio/BubbleGame/Winner01");
            // Its callback restarts the push animation so play continues into the new level.
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.LevelUp, string.Empty, true, this.OnAnimationWinInternalFinishEvent);
        }
        else
        {
            // The game stops here; ServeScore runs only after the hide animation, in
            // OnAnimationWinFinish.
            this.gameStarted = this.gamePause = false;
            this.labelInfo.gameObject.SetActive(true);
            this.labelInfo.text = Localization.Get("bubbleGameYouWin");
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.HideBubbleDevices, string.Empty, true, this.OnAnimationWinFinish);
        }
    }

    /// <summary>
    /// Raises the diagonal clap finish event.
    /// </summary>
    private void DiagonalClapFinish()
    {
        // Finish callback of the head clap from OnItemDestroy: it restores the roof, then hides
        // the devices if the player paused during the clap, or otherwise resumes pushing, and
        // always unblocks the UI.
        this.BurnWindow();
        if (this.gamePause)
        {
            CatEventAudio.Instance().Play(CatEventAudio.CatEvent.HideBubbleDevices, string.Empty, true, this.OnBtnClickBackFinish);
        }
        else
        {
            GameGlobals.pushBubbleAllowed = false;
            World3D.Instance.catModel.GetComponent<Animation>().CrossFade("pushBubble");
        }

        this.blockUI.SetActive(false);
    }

    /// <summary>
    /// Ons the dynamic event finish.
    /// </summary>
    private void DiagonalAnimationFinish()
    {
        // Finish callback of the idle narration: bubble pushing stops and the bottle and stick are
        // hidden.
        GameGlobals.pushBubbleAllowed = false;
        World3D.Instance.bottle.GetComponent<Renderer>().enabled = false;
        World3D.Instance.stick.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Raises the btn click back finish event.
    /// </summary>
    private void OnBtnClickBackFinish()
    {
        // Finish callback of the hide animation started by a pause or by resuming after a clap.
        GameGlobals.pushBubbleAllowed = false;
        World3D.Instance.bottle.GetComponent<Renderer>().enabled = false;
        World3D.Instance.stick.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Raises the btn click back animation finish event.
    /// </summary>
    private void OnBtnClickBackAnimationFinish()
    {
        // Finish callback of the hide animation started by the Back button.
        GameGlobals.pushBubbleAllowed = false;
        World3D.Instance.bottle.GetComponent<Renderer>().enabled = false;
        World3D.Instance.stick.GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// Raises the animation pause finish event.
    /// </summary>
    private void OnAnimationPauseFinish()
    {
        GameGlobals.pushBubbleAllowed = false;
        World3D.Instance.bottle.GetComponent<Renderer>().enabled = false;
        // The lose reaction is chained after the hide animation so the two do not overlap.
        World3D.Instance.stick.GetComponent<Renderer>().enabled = false;

        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.LevelLose, string.Empty, true);
    }

    /// <summary>
    /// Raises the attempt wrasp animation finish event.
    /// </summary>
    private void OnAttemptWraspAnimationFinish()
    {
        // Finish callback of the BubbleOutside reaction; the push animation resumes play after a
        // lost life.
        GameGlobals.pushBubbleAllowed = false;
        World3D.Instance.catModel.GetComponent<Animation>().CrossFade("pushBubble");
    }

    /// <summary>
    /// Ons the animation win internal finish event.
    /// </summary>
    private void OnAnimationWinInternalFinishEvent()
    {
        // Finish callback of the LevelUp animation; pushing restarts for the next level.
        GameGlobals.pushBubbleAllowed = false;
        World3D.Instance.catModel.GetComponent<Animation>().CrossFade("pushBubble");
    }

    /// <summary>
    /// Raises the animation win finish event.
    /// </summary>
    private void OnAnimationWinFinish()
    {
        GameGlobals.pushBubbleAllowed = false;
        World3D.Instance.bottle.GetComponent<Renderer>().enabled = false;
        World3D.Instance.stick.GetComponent<Renderer>().enabled = false;

        // Final win: plays the win reaction, then offers the score for the top table.
        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.WinGame, string.Empty, true);
        this.ServeScore();
    }

    /// <summary>
    /// Serves the score.
    /// </summary>
    private void ServeScore()
    {
        // Works on a sorted copy (highest first), so the stored table keeps its order; the scan
        // stops at the first of the top ten that this score beats.
        List<BubbleRecord> records = GameGlobals.gameState.topTable != null ? new List<BubbleRecord>(GameGlobals.gameState.topTable) : new List<BubbleRecord>();

        // sort
        records.Sort(OnSortMethod);

        bool curScoreInBestList = false;
        int i = 0;

        foreach (var record in records)
        {
            if (i >= 10)
            {
                break;
            }

            if (pointsScore > record.points)
            {
                curScoreInBestList = true;
                break;
            }

            i++;
        }

        // Asks for a name when the score beats one of the top ten, or when the table has fewer
        // than ten entries and the score is above zero; for example, with ten entries whose lowest
        // is 50, a score of 60 qualifies at index 9.
        if (records.Count == 0 && pointsScore > 0 || (curScoreInBestList || records.Count < 10 && pointsScore > 0))
        {
            MiniGameEnterNameMenu.Show(this.SaveRecord);
        }
    }

    /// <summary>
    /// Burn the window.
    /// </summary>
    private void BurnWindow()
    {
        // z 1000 moves the roof away; OnItemDestroy brings it back to z 0 during the clap.
        roof.transform.localPosition = new Vector3(roof.transform.localPosition.x, roof.transform.localPosition.y, 1000);
    }

    /// <summary>
    /// Updates the best results.
    /// </summary>
    private void UpdateBestResult()
    {
        // Updates the record only when this game scored more than it; the best level is tracked
        // separately, so a low-scoring deep run still raises it.
        if (GameGlobals.gameState != null && GameGlobals.gameState.bubbleGameRecord < pointsScore)
        {
            GameGlobals.gameState.bubbleGameRecord = pointsScore;
            this.labelRecord.text = string.Format(Localization.Get("bubbleGameRecord"), GameGlobals.gameState.bubbleGameRecord);
        }

        if (GameGlobals.gameState != null && GameGlobals.gameState.bubbleGameBestLevel < currentLevel)
        {
            GameGlobals.gameState.bubbleGameBestLevel = currentLevel;
        }
    }

    /// <summary>
    /// Shows the bubbles splash.
    /// </summary>
    /// <param name="position">Position.</param>
    private void ShowBubblesSplash(Vector3 position)
    {
        // Each call creates a new splash; it is tracked in splashes so TryToRemoveClearedSplashes
        // can destroy it after its particles die.
        GameObject splash = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/MiniGame/BubbleSplash"));

        this.splashes.Add(splash);

        ParticleSystem ps = splash.GetComponent<ParticleSystem>();
        // Only x and y are taken from the caller; the prefab's own z is kept.
        splash.transform.position = new Vector3(position.x, position.y, splash.transform.position.z);
        ps.Play();
    }

    /// <summary>
    /// Removes the bubbles.
    /// </summary>
    private void RemoveBubbles()
    {
        // Every bubble still on the field gets a splash and a hit sound but no points; the list is
        // cleared afterwards, so if a destroy callback reaches OnBubbleDestroy later it finds
        // nothing and returns.
        foreach (GameObject bubble in this.bubbles)
        {
            Destroy(bubble);
            this.ShowBubblesSplash(bubble.transform.position);
            this.OnTargetHit();
        }

        this.bubbles.Clear();
    }

    /// <summary>
    /// Removes the pasires on scene.
    /// </summary>
    private void ClearPasires()
    {
        // Items are destroyed with no effect or penalty, unlike OnItemDestroy.
        foreach (GameObject passir in this.items)
        {
            Destroy(passir);
        }

        this.items.Clear();
    }

    /// <summary>
    /// Direction this instance.
    /// </summary>
    private void Direction()
    {
        // Movement, off-screen checks, splash cleanup, music, narration and the level label run
        // every frame, even before a game starts or while it is paused.
        this.CheckMissedBubbleTarget();
        this.CheckMissedItem();
        this.TryToRemoveClearedSplashes();
        this.PlayBubbleMusic();
        this.PlayNarrationByTime();
        this.UpdateDifisucutyPoints();

        // Bubble spawning is gated by cat state and pushBubbleAllowed rather than by gameStarted,
        // so the idle narration can push bubbles between games.
        this.SpawnBubbles();

        if (!this.gameStarted || this.gamePause)
        {
            return;
        }

        // Items and the end-of-level check run only during live play.
        this.SpawnItems();

        if (this.IsOver())
        {
            this.OnOver();
        }
    }

    /// <summary>
    /// Spawns bubble gun.
    /// </summary>
    public void SpawnBubbles()
    {
        // Spawns only when the cat is idle or in its idle narration, and only once momentAngleBurn
        // has passed.
        if ((CatEventAudio.Instance().CurrentEventState != CatEventAudio.CatEvent.None
            && CatEventAudio.Instance().CurrentEventState != CatEventAudio.CatEvent.BubbleGameIdle) || DateTime.Now < this.momentAngleBurn)
        {
            return;
        }

        // burnAngle resets while pushing is not allowed, so each new burst starts with the full
        // push of 5.
        if (!GameGlobals.pushBubbleAllowed)
        {
            // Holding burnAngle at 5 while pushing is blocked gives each new burst a full starting
            // push.
            burnAngle = 5;
            return;
        }

        // After several spawns burnAngle goes negative; it wraps back to 5 so the impulse is never
        // negative.
        burnAngle = burnAngle < 0 ? 5 : burnAngle;

        GameObject bubbleGo = NGUITools.AddChild(gameObject, bubblePrefab);
        bubbles.Add(bubbleGo);

        Bubble bubble = bubbleGo.GetComponent<Bubble>();
       
        bubble.SetData(() => { OnBubbleDestroy(bubbleGo); });
        bubbleGo.transform.position = new Vector3(World3D.Instance.bubbleSpawnPoint.transform.position.x, World3D.Instance.bubbleSpawnPoint.transform.position.y, bubbleGo.transform.position.z);

        float minSpeed = 5;
        // Speed grows 5 per level: level 3 gives 50 + 15 = 65.
        float baseSpeed = 50 + currentLevel * minSpeed;
        int angle = 360;

        bubble.SpeedX = baseSpeed;
        bubble.SpeedY = baseSpeed;

        // Whole numbers from -360 to 359, later passed to Cos and Sin, which take radians.
        bubble.AngelX = RandomUtils.GetRandom().Next(-angle, angle);
        bubble.AngelY = RandomUtils.GetRandom().Next(-angle, angle);
        bubble.Impule = new Vector3(this.burnAngle, this.burnAngle, 0);

        // At level 1 the interval is 30 / 20 = 1.5 seconds, so burnAngle runs 5, 3.5, 2, 0.5, -1
        // and then wraps to 5 on the next spawn.
        float seconds = 30f / (currentLevel * BUBBLES_COUNT_FIRST);
        momentAngleBurn = DateTime.Now.AddSeconds(seconds);
        this.burnAngle -= seconds;

        // True only when the next spawn is more than 3 seconds away; at level 1 the gap is 1.5
        // seconds, so the flag stays false there.
        GameGlobals.hideBottleAfterPush = momentAngleBurn.Subtract(DateTime.Now).TotalSeconds > 3;
        this.ShowBubblesSplash(World3D.Instance.bubbleSpawnPoint.transform.position);
    }

    /// <summary>
    /// Spawns the items.
    /// </summary>
    private void SpawnItems()
    {
        // Items spawn only after momentItemBurn; Direction calls this only during live play.
        if (DateTime.Now < momentItemBurn)
        {
            return;
        }

        // Picks one of the item prefabs at random; Next excludes the upper bound, so every index
        // is valid when the list is not empty.
        GameObject item = NGUITools.AddChild(gameObject, itemsPrefab[RandomUtils.GetRandom().Next(0, itemsPrefab.Count)]);
        item.GetComponentInChildren<Item>().SetData(() => { OnItemDestroy(item); });
        items.Add(item);

        // Vector3.one becomes the 2D vector (1, 1), giving each item the same small push up and to
        // the right plus a random spin of -10 to 9.
        Vector2 force = Vector3.one;
        item.GetComponent<Rigidbody2D>().AddForce(force, UnityEngine.ForceMode2D.Impulse);
        item.GetComponent<Rigidbody2D>().AddTorque(RandomUtils.GetRandom().Next(-10, 10));

        float minMs = 3000;
        // Items come less often at low levels: level 5 waits (20 − 5) × 3000 = 45000 ms, and level
        // 19 and above waits the 3000 ms minimum.
        float delayItem = Mathf.Max(
            BUBBLES_COUNT_FIRST - currentLevel, 
            1
            ) * minMs;

        momentItemBurn = DateTime.Now.AddMilliseconds(delayItem);
    }

    /// <summary>
    /// Checks the missed bubble target.
    /// </summary>
    private void CheckMissedBubbleTarget()
    {
        // One-shot request from elsewhere for a splash at the spawn point; the flag is cleared
        // once it is shown.
        if (GameGlobals.bubbleSplashForPipeDevice)
        {
            this.ShowBubblesSplash(World3D.Instance.bubbleSpawnPoint.transform.position);
            GameGlobals.bubbleSplashForPipeDevice = false;
        }

        if (bubbles.Count == 0)
        {
            return;
        }

        // Local positions are compared against half of viewBounds, which treats the view as
        // centred on this object's origin.
        int halfWidth = World3D.Instance.viewBounds.width / 2;
        int halfHeight = World3D.Instance.viewBounds.height / 2;

        foreach (var bubble in bubbles)
        {
            Vector3 position = bubble.transform.localPosition;

            // At most one bubble is culled per frame; the break is needed because the list changes
            // inside the loop.
            if (position.x < -halfWidth || position.y < -halfHeight || position.x > halfWidth || position.y > halfHeight)
            {
                // During live play BubbleStep takes a life and pops every other bubble; outside
                // play it does nothing, and the bubble is only removed.
                this.BubbleStep();
                Destroy(bubble);
                bubbles.Remove(bubble);
                break;
            }
        }

        foreach (var bubble in bubbles)
        {
            Bubble b = bubble.GetComponent<Bubble>();

            // Each frame a bubble drifts by speed × cos or sin of its random angle, scaled by
            // frame time, plus the remaining impulse.
            float x = b.SpeedX * Mathf.Cos(b.AngelX) * Time.deltaTime;
            float y = b.SpeedY * Mathf.Sin(b.AngelY) * Time.deltaTime;

            x += b.Impule.x;
            y += b.Impule.y;

            bubble.transform.localPosition = new Vector3(bubble.transform.localPosition.x + x, bubble.transform.localPosition.y + y, bubble.transform.localPosition.z);

            // The impulse shrinks by 0.1 per frame while x is positive; a starting impulse of 5
            // reaches about zero after 50 frames, and the first value below zero is set to zero.
            if (b.Impule.x > 0)
            {
                b.Impule = new Vector3(b.Impule.x - 0.1f, b.Impule.y - 0.1f, b.Impule.z - 0.1f);
            }
            else if (b.Impule.x < 0)
            {
                b.Impule = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Checks the missed item.
    /// </summary>
    private void CheckMissedItem()
    {
        // Items that fall below the bottom edge are removed without costing a life, one per frame.
        if (items.Count == 0)
        {
            return;
        }

        int halfWidth = World3D.Instance.viewBounds.width / 2;
        int halfHeight = World3D.Instance.viewBounds.height / 2;

        foreach (var item in items)
        {
            if (item.transform.localPosition.y < -halfHeight)
            {
                Destroy(item);
                items.Remove(item);
                break;
            }
        }
    }

    /// <summary>
    /// Tries to remove cleared splashes.
    /// </summary>
    private void TryToRemoveClearedSplashes()
    {
        if (this.splashes.Count == 0)
        {
            return;
        }

        // Dead splashes are collected first and removed in a second pass, because the list cannot
        // change while it is being enumerated.
        List<GameObject> clearSplashes = new List<GameObject>();

        foreach (var splash in this.splashes)
        {
            if (!splash.GetComponent<ParticleSystem>().IsAlive())
            {
                clearSplashes.Add(splash);
            }
        }

        foreach (var clearSplash in clearSplashes)
        {
            Destroy(clearSplash);
            this.splashes.Remove(clearSplash);
        }
    }

    /// <summary>
    /// Play bubble music.
    /// </summary>
    private void PlayBubbleMusic()
    {
        if (!this.gameStarted || this.gamePause)
        {
            return;
        }

        // Restarts the looping main theme whenever nothing is playing during live play, for
        // example after a one-shot track ends.
        if (SoundManager.IsSoundSourceEnabled() && !SoundManager.IsSoundSourcePlaying())
        {
            this.PlayBackgroundMusic("Audio/BubbleGame/LoopMain", true);
        }
    }

    /// <summary>
    /// Play narration by time.
    /// </summary>
    private void PlayNarrationByTime()
    {
        // Narration plays only outside live play (not started or paused) and only when no cat
        // event is running.
        if (this.gameStarted && !this.gamePause || CatEventAudio.Instance().CurrentEventState != CatEventAudio.CatEvent.None)
        {
            return;
        }

        if (DateTime.Now < this.nextNarration)
        {
            return;
        }
            
        // Resets the push strength and spawn timer so the narration's bubble burst starts at once
        // with full impulse.
        this.burnAngle = 5;

        this.UpdateNarrationTimeDelay();
        this.momentAngleBurn = DateTime.Now;

        CatEventAudio.Instance().Play(CatEventAudio.CatEvent.BubbleGameIdle, string.Empty, true, this.DiagonalAnimationFinish);
    }

    /// <summary>
    /// Updates the narration time delay.
    /// </summary>
    private void UpdateNarrationTimeDelay()
    {
        // Next excludes 60, so the delay is 30 to 59 seconds.
        this.nextNarration = DateTime.Now.AddSeconds(RandomUtils.GetRandom().Next(30, 60));
    }

    /// <summary>
    /// Plaies the background music.
    /// </summary>
    /// <param name="path">Path.</param>
    private void PlayBackgroundMusic(string path, bool loop)
    {
        if (!SoundManager.IsSoundSourceEnabled())
        {
            return;
        }

        // Sets loop on the shared sound source before the new clip starts, so the setting carries
        // over to the next track too.
        SoundManager.instance.soundSource.loop = loop;

        AudioClip bg = (AudioClip)Resources.Load(path);
        SoundManager.PlayBackgroundSound(bg);
    }

    /// <summary>
    /// base difisculty for this game
    /// </summary>
    private void UpdateDifisucutyPoints()
    {
        // Runs every frame; a currentLevel of zero or less falls back to startLevel for the label.
        this.UpdateLevelInterface(this.currentLevel <= 0 ? this.startLevel : this.currentLevel);
    }

    #region Base Method

    void Update()
    {
        Direction();
    }

    /// <summary>
    /// Updates the interface.
    /// </summary>
    private void UpdateBtnPlayState()
    {
        if (this.gameStarted && !this.gamePause)
        {
            this.btnPlayIcon.spriteName = "btnPauseCircle";
        }
        else
        {
            this.btnPlayIcon.spriteName = "btnPlayCircle";
        }
    }

    /// <summary>
    /// Saves the record and best level when the component is destroyed, in case no level end
    /// happened.
    /// </summary>
    void OnDestroy()
    {
        this.UpdateBestResult();
    }

    #endregion

    #region Select level

    /// <summary>
    /// Ons the select level.
    /// </summary>
    /// <param name="level">Level.</param>
    private void OnSelectLevel(int level)
    {
        // Callback from the level picker: the chosen level becomes the start level, Clear charges
        // an attempt and resets the game, and then play starts.
        this.startLevel = level;

        this.Clear();
        // Replaces the one-second delay set by Clear so spawning may start straight away.
        this.momentAngleBurn = DateTime.Now;

        World3D.Instance.catModel.GetComponent<Animation>().CrossFade("showBubbleBottle");
        this.gameStarted = true;
        this.UpdateBtnPlayState();
    }

    #endregion

    #region top10

    /// <summary>
    /// Raises the sort method event.
    /// </summary>
    /// <param name="a">First record.</param>
    /// <param name="b">Second record.</param>
    private static int OnSortMethod(BubbleRecord a, BubbleRecord b)
    {
        // Sorts by points, highest first.
        return b.points.CompareTo(a.points);
    }

    /// <summary>
    /// Saves the record.
    /// </summary>
    /// <param name="name">Name.</param>
    private void SaveRecord(string name)
    {
        // Creates the table on first use; the new record is kept so the top table can highlight
        // it.
        if (GameGlobals.gameState.topTable == null)
        {
            GameGlobals.gameState.topTable = new List<BubbleRecord>();
        }

        currentBubbleRecord = new BubbleRecord(name, this.pointsScore);

        GameGlobals.gameState.topTable.Add(currentBubbleRecord);
        MiniGameTopTableMenu.Show(GameGlobals.gameState.topTable, currentBubbleRecord);
    }

    #endregion
}
