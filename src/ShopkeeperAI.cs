/*
 * Moves the shopkeeper around the shop and keeps its bubble in step with the user's state. After
 * each arrival it waits a random time, then OnUpdate picks the next destination in a repeating
 * counter, shop, shop cycle, and it faces the counter when it arrives there. The bubble shows a
 * free-spin icon when roulette spins are available. Failing that, it shows an achievement star
 * when any unhidden achievement is unclaimed; otherwise it hides. The bubble is refreshed on
 * arrival, on level, roulette and achievement-unlock events, and when the detail view closes.
 */
using System;
using UnityEngine;
using Bellanor;

namespace Bellanor {
public class ShopKeeperAI : BaseAI {
    float _nextMoveTime;
    const float MIN_TIME_IDLE_IN_SHOP = 2.0f;
    const float MAX_TIME_IDLE_IN_SHOP = 5.0f;
    const float MIN_TIME_IDLE_BEHIND_COUNTER = 10.0f;
    const float MAX_TIME_IDLE_BEHIND_COUNTER = 20.0f;
    const int NUM_MOVE_BEFORE_GOING_BACK_TO_COUNTER = 2;

    private bool _isStarted = false;

    private int _nextMoveIndex;

    private enum BubbleMode {
        None,
        Roulette,
        Achievement,
    }

    /// <summary>
    /// Runs before Start, and so before OnAssetsLoaded reads these flags: no XP control is spawned,
    /// and animations are not reset on each play.
    /// </summary>
    void Awake() {
        _hasXpControl = false;
        _resetAnim = false;
    }

    protected override void OnStart() {
        PlayAnimation(IDLE_ANIM, true);
        OnArrivedAtTarget();

        Game.instance.serverEventDispatcher.AddListener<AchievementUnlockedEvent>(OnAchievementsChanges, NetworkEventDispatcher.Priority.Normal);
        Game.instance.user.Level.onChange += OnLevelChange;
        Game.instance.user.callbackContext.onChanges += OnRouletteChange;

        _bubble.OnClick += OnInputMouseUpAsButton;
        SpriteRenderer r = _bubble.GetComponent<SpriteRenderer>();
        // Lowers the bubble's draw order by five.
        r.sortingOrder -= 5;
        // Bubbles shown before this point, through OnArrivedAtTarget in OnStart, pop in; later
        // ones scale in.
        _isStarted = true;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        Game.instance.serverEventDispatcher.RemoveListener<AchievementUnlockedEvent>(OnAchievementsChanges);
        Game.instance.user.Level.onChange -= OnLevelChange;
        Game.instance.user.callbackContext.onChanges -= OnRouletteChange;

        if (_bubble != null) {
            _bubble.OnClick -= OnInputMouseUpAsButton;
        }
    }

    private void OnRouletteChange(object sender, CallbackArgs e) {
        UpdateBubble();
    }

    private void OnLevelChange(object sender, CallbackArg e) {
        UpdateBubble();
    }

    private void OnAchievementsChanges(object sender, NetworkEventDispatcher.EventArgs args) {
        UpdateBubble();
    }

    /// <summary>
    /// Priority order: nothing while visiting, then roulette, then achievements. The first
    /// unhidden, unclaimed achievement is enough.
    /// </summary>
    BubbleMode mode {
        get {
            if (Game.instance.visiting)
                return BubbleMode.None;

            if (Game.instance.user.CanRoulette() && Game.instance.user.Roulette.TotalSpins > 0) {
                return  BubbleMode.Roulette;
            }
            foreach (Achievement a in Game.instance.user.Achievements) {
                if (!a.data.hidden && !a.claimed) {
                    return BubbleMode.Achievement;
                }
            }
            return BubbleMode.None;
        }
    }

    bool GoToCounter() {
        return _nextMoveIndex == 0;
    }

    protected override void OnUpdate() {
        base.OnUpdate();
        _nextMoveTime -= Time.deltaTime;
        // The timer keeps counting down while walking, but each arrival resets it, so a new move
        // starts only after the full idle time.
        if (currentPath == null && _nextMoveTime < 0) {

            // Index trace from 0: after the first arrival at the counter it becomes 1 (shop), then
            // 2 (shop), then 3, which wraps to 0 (counter). The shopkeeper waits 10–20 s at the
            // counter and 2–5 s elsewhere.
            if (++_nextMoveIndex > NUM_MOVE_BEFORE_GOING_BACK_TO_COUNTER) {
                _nextMoveIndex = 0;
            }

            NavMeshNode goodNode;

            if (GoToCounter())
                goodNode = floor.GetFreeNavNode(eFloorId.eShopCounter, this);
            else
                goodNode = floor.GetFreeNavNode(eFloorId.eShop, this);

            Vector2i currentPos = new Vector2i(_isoX, _isoY);
            currentPath = floor.FindPath(currentPos, goodNode.isoPosition, this);
        }
    }

    protected override void OnArrivedAtTarget() {
        base.OnArrivedAtTarget();

        if (GoToCounter()) {
            _nextMoveTime = UnityEngine.Random.Range(MIN_TIME_IDLE_BEHIND_COUNTER, MAX_TIME_IDLE_BEHIND_COUNTER);
            UpdateFlip(floor.GetCounter().flipped);
        }
        else {
            _nextMoveTime = UnityEngine.Random.Range(MIN_TIME_IDLE_IN_SHOP, MAX_TIME_IDLE_IN_SHOP);
        }

        UpdateBubble();
    }

   protected override void OnInputMouseUpAsButton() {
        if (CanClick() == false) return;

        // Generate details view controller
        ViewDetail v = Game.instance.views.ViewCreate<ViewDetail>();
        v.shopkeeper = Game.instance.user.Shopkeeper;
        v.ViewShow();
        v.onDispose += delegate {
            UpdateBubble();
        };

        Game.instance.soundManager.PlaySound(eSoundId.eSFX_MenuOpen);
    }

    private void PopAchievementBubble() {
        _bubble.UpdateInnerImage("achievements_star_full", false);
        _bubble.UpdateInnerImageScale(new Vector3(1.5f, 1.5f, 1));
        if (!_isStarted) {
            _bubble.PopIn();
        }
        else {
            _bubble.ScaleIn();
        }
    }

    private void PopRouletteBubble() {
        _bubble.UpdateInnerImage("icon_free_spin", false);
        _bubble.UpdateInnerImageScale(new Vector3(2.0f, 2.0f, 1));
        if (!_isStarted) {
            _bubble.PopIn();
        } 
        else {
            _bubble.ScaleIn();
        }
    }

    /// <summary>
    /// Child parts containers are tinted too, so they fade along with the skeletons.
    /// </summary>
    protected override void OnColorChange(Color c) {
        foreach (Transform trans in transform) {
            ShopkeeperPartsContainer partsContainer = trans.GetComponent<ShopkeeperPartsContainer>();
            if (partsContainer != null) {
                partsContainer.SetColor(c);
            }
        }
    }

    private void UpdateBubble() {
        if (_bubble != null) {
            switch(mode) {
                case BubbleMode.Roulette:
                    PopRouletteBubble();
                break;

                case BubbleMode.Achievement:
                    PopAchievementBubble();
                break;

                default:
                    // Hides the bubble only while it is active, so no scale-out runs on a bubble
                    // that is already hidden.
                    if (_bubble != null && _bubble.gameObject.activeInHierarchy)
                        _bubble.ScaleOut();
                break;
            }
        }
    }
}
}
