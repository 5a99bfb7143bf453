/*
 * Shows the prewin coin total and pulses a scale target as coins arrive. The total lives in a
 * static Result that FrozenResult can lock against writes; Awake unlocks it and Start seeds it
 * from the level's base reward. NotifiOnFlown raises the scale target, and Update steps the scale
 * toward it each frame and then back to 1.
 */
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;
using Assets.Modules.utils.singletone;

public class PreWinCoinContainer : MonoBehaviour {

    [SerializeField]
    public UILabel coinsLabel;
    [SerializeField]
    public GameObject coinFlyTarget;
    BaseInGameCycleController inGameCycleController;
    public Animator anim;
   
    public static bool FrozenResult = false;
    public static int Result {
        get {
            return result;
        }
        set {
            if (FrozenResult) return;
            result = value;
        }
    }
    static int result = 0;

    [SerializeField]
    GameObject scaleTarget;

    float downSpeed = 0.05f;
    float upSpeed = 0.1f;
    float maxValue = 2f;
    float stepPerCoin = 0.3f;
    float target = 1f;

    void Awake() {
        // The flag is static and outlives the scene, so each new container starts unlocked.
        FrozenResult = false;
        inGameCycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) 
            as BaseInGameCycleController;
	}

	// Use this for initialization
	void Start () {
        SceneComponentProvider.RegisterComponent(typeof(PreWinCoinContainer), this);
        // Writes the backing field directly, so this seed is not blocked by FrozenResult.
        result = inGameCycleController.BaseLevelReward;
        coinsLabel.text = result.ToString();

	}

    public void NotifiOnFlown() {
        // Example: at scale 1 the target becomes 1.3. Update grows the scale by 0.1 per frame to
        // exactly 1.3, clamped to the target, then sets the target back to 1 and shrinks by 0.05
        // per frame until clamped at 1.
        target = Mathf.Clamp(scaleTarget.transform.localScale.x + stepPerCoin, 1, maxValue);
    }

    void Update () {
        if (scaleTarget.transform.localScale.x > target)
        {
            var _scale = scaleTarget.transform.localScale;
            var newVal = Mathf.Clamp(_scale.x - downSpeed, 1, maxValue);
            scaleTarget.transform.localScale = Vector3.one * newVal;
        }
        else if (scaleTarget.transform.localScale.x < target)
        {
            var _scale = scaleTarget.transform.localScale;
            var newVal = Mathf.Clamp(_scale.x + upSpeed, 1f, target);
            scaleTarget.transform.localScale = Vector3.one * newVal;
        }
        else if (scaleTarget.transform.localScale.x == target && target != 1) {
            target = 1;
        }
    }
}
