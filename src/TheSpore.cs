/*
 * Grows a spore through its Spores visuals, showing the next one every 5 to 7 random seconds until
 * the last is reached. Once liveTime runs out, the spore tweens over 2.5 seconds to one of the
 * tree's face positions. When that forward tween finishes, the tree is healed by 100, a bloom
 * sound plays and the spore is hidden, then destroyed 2 seconds later. SetDie removes the spore at
 * once, and SetKnockBack plays a hit animation on the visual currently shown.
 */
using UnityEngine;

public class TheSpore : MonoBehaviour
{
    public TheTree theTree;
    public Transform[] Spores;
    private float growTime;
    public float liveTime = 30;
    private float[] growTimer = { 5f, 7f };
    private bool openned;
    private float REGEN_AMOUNT = 100f;
    private TweenPosition twPos;
    private Transform crSpore;
    private int crIndex;
    // Use this for initialization
    void Start()
    {
        // crIndex is 0 here, so this is the first child.
        crSpore = transform.GetChild(crIndex);
        twPos = GetComponent<TweenPosition>();
        growTime = Random.Range(growTimer[0], growTimer[1]);

        ArrowIndicatorController.instance.AddArrowIndicatorByTarget(transform, "creep", 50, true);
        EventDelegate.Add(twPos.onFinished, delegate
            {
                if (twPos.direction == AnimationOrTween.Direction.Forward)
                {
                    // The tree's health is set to its current value plus 100.
                    theTree.treeLifeUnit.SetHealth(theTree.treeLifeUnit.health + REGEN_AMOUNT);
                    twPos.enabled = false;
                    SoundManager.Play3dSound(gameObject, "Sounds/SFX/tree_spore_bloom", false, true, 1, false, true, 200, false);
                    gameObject.SetActive(false);
                    Destroy(gameObject, 2);
                }
            });
    }

    // Update is called once per frame
    void Update()
    {
        liveTime -= Time.deltaTime;
        // Once OnSporeOpen has enabled the tween, later frames skip this branch, so the move
        // starts only once.
        if (liveTime <= 0 && !twPos.enabled)
        {
            OnSporeOpen();
        }

        UpdateSporeGrow();
    }

    private void UpdateSporeGrow()
    {
        growTime -= Time.deltaTime;
        // With 3 spores, the index goes 0, then 1, then 2, and stays at 2.
        if (growTime <= 0 && crIndex < Spores.Length - 1)
        {
            Spores[crIndex].gameObject.SetActive(false);
            crIndex++;
            Spores[crIndex].gameObject.SetActive(true);
            growTime = Random.Range(growTimer[0], growTimer[1]);
        }
    }

    private void OnSporeOpen()
    {
        twPos.duration = 2.5f;
        twPos.from = transform.localPosition;
        // The destination is the local position of the tree's face child at randomNextIndex.
        twPos.to = theTree.facePositions.GetChild(theTree.randomNextIndex).localPosition;
        twPos.enabled = true;
        twPos.PlayForward();
    }

    public void SetKnockBack()
    {
        Spores[crIndex].GetComponentInChildren<Animator>().SetTrigger("hit");
    }

    public void SetDie()
    {
        Destroy(gameObject);
    }
}
