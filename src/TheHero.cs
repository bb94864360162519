/*
 * On start, the boss sets up its health bar. If an appear object is assigned, it hides itself at y
 * 20 behind a BossAppear, whose completion re-enables it at the appear object's final position.
 * After its LifeUnit is disabled, it waits prepareFlyTime and then flies up with increasing speed.
 * Past ten units above the room top, it destroys itself and has the room spawn the boss named by
 * nextStateName at that point. An object named TheHero2 also resets its thinking, movement and
 * stun if it stays nearly still for resetTime seconds.
 */
using UnityEngine;
using System.Collections;

public class TheHero : BossBase {

    private Animator animator;
    private LifeUnit lifeUnit;
    public string nextStateName = "TheHero2";
    private bool flyingUp;
    private float flyUpSpeed = 20;
    public float prepareFlyTime = 2f;
    private float resetTimeCount;
    private Vector3 oldPos = Vector3.zero;
    private float resetTime = 20f;

    void Start() {
        lifeUnit = GetComponent<LifeUnit>();
        animator = GetComponentInChildren<Animator>();
        InitBossHealthBar();
        GameManager.instance.bossHealthBar.SetNextEvent(GetComponent<LifeUnit>().healthMax);
        ShowAppearScene();
        oldPos = transform.position;
        resetTimeCount = resetTime;
    }

    void UpdateResetTime() {
        // Moving less than 0.25 from the recorded position counts as standing still; with
        // resetTime 20, twenty seconds of this calls ResetAction and restarts the countdown.
        if (Vector3.Distance(transform.position, oldPos) < .25f) {
            if (resetTimeCount > 0) {
                resetTimeCount -= Time.deltaTime;
                if (resetTimeCount <= 0) {
                    resetTimeCount = resetTime;
                    ResetAction();
                }
            }
        } else {
            // Any larger move restarts the countdown and updates the reference point, so only
            // unbroken stillness leads to a reset.
            if (resetTimeCount != resetTime) {
                resetTimeCount = resetTime;
            }
            oldPos = transform.position;
        }
    }

    void ResetAction() {
        Debug.Log(gameObject + " reset action");
        if (GetComponent<EnemyThinking>() != null) {
            GetComponent<EnemyThinking>().ResetThinking();
            GetComponent<EnemyThinking>().enemyMovement.Stop();
            GetComponent<EnemyThinking>().enemyInstance.StopStun();
        }
    }

    void ShowAppearScene() {
        if (appearObject != null) {
            transform.position = new Vector3(transform.position.x, 20f, transform.position.z);
            gameObject.SetActive(false);
            GameObject appearObj = Instantiate(appearObject) as GameObject;
            appearObj.name = this.name;
            appearObj.transform.position = transform.position;
            appearObj.transform.parent = transform.parent;
            appearObj.GetComponent<BossAppear>().OnComplete = delegate {
                Destroy(appearObj);
                // Destroy takes effect only at the end of the frame, so the appear object's final
                // position can still be read here.
                transform.position = appearObj.transform.position;
                gameObject.SetActive(true);
            };
        }
    }

    void Update() {
        if (!lifeUnit.enabled) {
            if (prepareFlyTime > 0) {
                prepareFlyTime -= Time.deltaTime;
            } else {
                flyingUp = true;
                animator.SetBool("flyingUp", true);
            }
            if (flyingUp) {
                transform.position += Vector3.up*flyUpSpeed*Time.deltaTime;
                flyUpSpeed += 3*Time.deltaTime;
                animator.SetFloat("velocityY", flyUpSpeed);
                if (transform.position.y > Room.instance.roomData.height*Map.blockSize + 10) {
                    Destroy(this.gameObject);
                    Room.instance.SpawnBoss(nextStateName, transform.position);
                }
            }
        }

        if(name == "TheHero2") {
            UpdateResetTime();
        }

    }

    public void SetDie() {
        animator.SetTrigger("die");
        StartCoroutine(this.PlayBattleTalkDelay(2f));
    }

    protected IEnumerator PlayBattleTalkDelay(float delay) {
        yield return new WaitForSeconds(delay);
        ShowRamdomBattleTalk(mainBossName,name);
    }
}
