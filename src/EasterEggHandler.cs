/*
 * Keeps one instance reachable through Instance and reveals the bee: UnlockBee sets BeeUnlocked,
 * places the bee at the given transform's position, activates it and unlocks the bee achievement.
 */
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;

public class EasterEggHandler : MonoBehaviour
{
    public static EasterEggHandler Instance;
    public bool BeeUnlocked = false;

    [SerializeField] Toggle BeeToggle;
    [SerializeField] GameObject Bee;
    [SerializeField] GameObject NothingFoundYetText;
    [SerializeField] GameObject EasterEggPageContents;
    
    void Awake()
    {
        // A second instance removes this component and returns, so Instance keeps pointing at the
        // first one.
        if (Instance != null)
        {
            Destroy(this);
            return;
        }

        Instance = this;
    }

    public void UnlockBee(Transform pos)
    {
        SetBeeToggleActive(true);
        XSOverlay.XSTools.log("Bees are angry!");
        Bee.transform.position = pos.position;
        Bee.SetActive(true);
        
        AchievementHandler.Instance.UnlockBeeAchievement();
    }

    public void SetBeeToggleActive(bool autoActivate)
    {
        BeeUnlocked = true;
    }
}
