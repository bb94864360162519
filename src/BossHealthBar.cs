/*
 * Shows a multi-stage boss's combined health on a slider. The first UpdateLifeUnit call loads a
 * LifeUnit for each name in bossNames from Resources and totals their healthMax. Each
 * UpdateLifeUnit call then drops the last remaining entry and tracks the passed LifeUnit as
 * current. Each frame, current health is the summed healthMax of the entries left plus the current
 * unit's live health. The bar hides itself at zero, and OnDisable clears the list so the next boss
 * starts fresh. A flag marks the health threshold passed to SetNextEvent.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossHealthBar : MonoBehaviour {

    public string[] bossNames;
    public List<LifeUnit> bossLifes;

    public LifeUnit currentLife;

    public float totalHealth = 0f;
    public float currentHealth = 0f;

    private UISlider slider;

    public UISprite bossIcon;

    public Transform flag;

    private float flagHealth;

    public bool started = false;

    // Use this for initialization
    void Start() {

        slider = GetComponentInChildren<UISlider>();
    }

    void OnEnable() {
        Debug.Log("enable:");
    }

    void OnDisable() {
        bossLifes.Clear();
    }

    // Update is called once per frame
    void Update() {

        if (started) {
            CalculateCurrentHealth();
        }

        // Ratio of current to total health, for example 300 of 1200 gives 0.25.
        slider.value = currentHealth / totalHealth;
    }

    void CalculateCurrentHealth() {
        currentHealth = 0;

        foreach (LifeUnit life in bossLifes) {
            currentHealth += life.healthMax;
        }

        if (currentLife != null) {
            currentHealth += currentLife.health;
        }

        // Deactivating runs OnDisable, which empties bossLifes.
        if (currentHealth <= 0) {
            gameObject.SetActive(false);
        }
    }

    public void CalculateTotalHealth() {
        totalHealth = 0;

        foreach (LifeUnit life in bossLifes) {
            totalHealth += life.healthMax;
        }

        currentHealth = totalHealth;
    }

    public void UpdateLifeUnit(LifeUnit lifeUnit) {

        // The prefabs load only while the list is empty, and the icon ends up showing the last
        // name in bossNames.
        if (bossLifes.Count == 0) {
            foreach (string bossName in bossNames) {
                GameObject prefab = Resources.Load<GameObject>("Enemies/Bosses/" + bossName);
                LifeUnit prefabLife = prefab.GetComponent<LifeUnit>();
                bossLifes.Add(prefabLife);
                bossIcon.spriteName = bossName;
            }

            CalculateTotalHealth();
            UpdateFlag();
        }

        // One prefab entry is dropped per call, so the stage now playing is counted through
        // currentLife.health rather than its maximum.
        if (bossLifes.Count > 0)
            bossLifes.RemoveAt(bossLifes.Count - 1);

        currentLife = lifeUnit;
        started = true;
    }

    /// <summary>
    /// Stores the threshold; TheAlbum passes HEALTHS[level] each time it changes level.
    /// </summary>
    public void SetNextEvent(float health) {
        this.flagHealth = health;
        UpdateFlag();
    }

    private void UpdateFlag() {
        if (flagHealth == 0) {
            flag.gameObject.SetActive(false);
            return;
        }
        else {
            // With no total yet, the flag is left as it was rather than dividing by zero.
            if (totalHealth == 0)
                return;

            flag.gameObject.SetActive(true);

            float rate = (currentHealth - flagHealth) / totalHealth;
            Vector3 flagPos = flag.transform.localPosition;
            // The position is the remaining health above the flag divided by the total, scaled by
            // 1180; with current 2050, flag 300 and total 2050 that gives about 0.854 and x≈1007.
            flagPos.x = rate * (1280 - 100);
            flag.transform.localPosition = flagPos;
        }
    }
}
