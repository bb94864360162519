/*
 * Adds health-driven behaviour to a tower component. Each frame it runs the base fall logic,
 * flashes the hit colour while a knockback is in progress, counts down any active skill and calls
 * tower.ChangeStatus as health drops below 80% and then 40%. Active and Deactive also show or hide
 * the health bar. SetKnockBack notifies the tower, starts a 0.2 second flash and plays hit on this
 * block and the component above it; SetDie ends any skill, plays die on both and reports this
 * block's index to the tower.
 */
using UnityEngine;

public class TowerBlock : TowerComponent
{
    /// <summary>
    /// These are percentages of healthMax in descending order, and each one is passed only once.
    /// </summary>
    public float[] hpPercenChangeStatus = new float[] { 80, 40};
    public string componentName;
    public int index;
    public LifeUnit lifeUnit;
    public float activeSkillDuration;
    protected float usingSkillRemainTime;
    protected bool usingSkill;
    private float knockingBackTime = 0;
    public GameObject topComponent;
    protected bool actived;
    private int currentStatusIndex;
    public DamageTrigger dmgTrigger;
    public override void Start()
    {
        // Scaled once at start so repeated activation never multiplies the damage again; base.Start
        // scales the triggers on the block and its children, so only one outside it is scaled here.
        if (dmgTrigger != null && !dmgTrigger.transform.IsChildOf(transform))
        {
            dmgTrigger.damage *= damageRate;
        }
        // lifeUnit must be set before base.Start, because base.Start calls Deactive, and this
        // class's override reads lifeUnit.
        lifeUnit = GetComponent<LifeUnit>();
        base.Start();
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
        if (knockingBackTime > 0)
        {
            UpdateKnockBack();
        }

        if (usingSkill)
        {
            usingSkillRemainTime -= Time.deltaTime;
            if (usingSkillRemainTime <= 0)
            {
                InactiveSkill();
            }
        }

        CheckStatus();
    }

    private void CheckStatus()
    {
        // At most one threshold is handled per frame. With healthMax 1000, a drop to 300 is below
        // 800 on the first frame (index becomes 1) and below 400 on the next (index becomes 2);
        // after that no more changes happen. The health > 0 test leaves a dead block out.
        if (currentStatusIndex < hpPercenChangeStatus.Length && lifeUnit.health > 0 && lifeUnit.health < lifeUnit.healthMax * hpPercenChangeStatus[currentStatusIndex] / 100)
        {
            ChangeTowerStatus();
        }
    }

    private void ChangeTowerStatus()
    {
        currentStatusIndex++;
        tower.ChangeStatus();
    }

    public bool IsUsingSkill()
    {
        return usingSkill;
    }

    void UpdateKnockBack()
    {
        knockingBackTime -= Time.deltaTime;
        // The timer still runs while the block is inactive, but its colour is left alone.
        if (!actived) { 
            return;
        }
        if (knockingBackTime > 0)
        {
            // For the 0.2 second knockback, t = 0.15 gives floor(0.75) = 0, so the colour is red.
            // Only at exactly 0.2 does it give white.
            int cycle = Mathf.FloorToInt(knockingBackTime / 0.2f) % 2;
            Color color = cycle == 1 ? Color.white : Color.red;
            SetHitColor(color);
        }
        else
        {
            // When the timer ends, defaultColor is restored.
            SetHitColor(defaultColor);
        }
    }
    public void SetFadeMainColor(Color color, bool blink)
    {
        foreach (Renderer ren in renderers)
        {
            // This cast throws if any renderer in the list is not a SpriteRenderer.
            SpriteRenderer blockMainSprite = (SpriteRenderer)ren;
            blockMainSprite.color = color;
            if (blink)
            {
                // The alpha ping-pongs toward color.a / 3 over 0.4 seconds.
                TweenAlphaUnitySprite ta = TweenAlphaUnitySprite.Begin(ren.gameObject, 0.4f, color.a / 3);
                ta.style = UITweener.Style.PingPong;

            }
            else
            {
                // This stops any alpha tween left running by an earlier blink.
                TweenAlphaUnitySprite ta = blockMainSprite.GetComponent<TweenAlphaUnitySprite>();
                if (ta != null)
                {
                    ta.enabled = false;
                }
            }

        }
    }
    public override void Deactive()
    {
        actived = false;
        base.Deactive();
        if (lifeUnit != null && lifeUnit.healthBar != null)
        {
            lifeUnit.healthBar.gameObject.SetActive(false);
        }
    }

    public override void Active(TowerComponentLevel currentLevel)
    {
        actived = true;
        base.Active(currentLevel);
        if (lifeUnit != null && lifeUnit.healthBar != null)
        {
            lifeUnit.healthBar.gameObject.SetActive(true);
        }
    }


    public void SetActiveHitBoxs(bool active)
    {
        foreach (HitBox hbox in lifeUnit.hitBoxs)
        {
            hbox.GetComponent<Collider2D>().enabled = active;
        }
    }

    public virtual void ActiveSkill()
    {
        // Calling this again restarts the countdown, and Update calls InactiveSkill when it
        // reaches zero.
        usingSkill = true;
        usingSkillRemainTime = activeSkillDuration;
    }

    public virtual void InactiveSkill()
    {
        usingSkill = false;
    }
    public virtual void SetKnockBack()
    {
        tower.OnBlockAttacked();
        // The health bar is created on the first hit if the block does not have one yet.
        if (lifeUnit.healthBar == null) {
            lifeUnit.InitHealthBar();
        }
        if (lifeUnit.healthBar != null) { 
            lifeUnit.healthBar.UpdateHealth();
        }
        knockingBackTime = 0.2f;
        animator.SetTrigger("hit");
        // This local comes from tower.GetTopComponent and hides the topComponent field of the same
        // name.
        TowerComponent topComponent = tower.GetTopComponent(this);
        if (topComponent != null)
        {
            topComponent.animator.SetTrigger("hit");
        }

    }
    public virtual void SetDie()
    {
        // Any running skill is ended before the die animation plays.
        if (IsUsingSkill())
        {
            InactiveSkill();
        }
        animator.SetTrigger("die");
        TowerComponent topComponent = tower.GetTopComponent(this);
        tower.OnBlockAttacked();
        if (topComponent != null)
        {
            topComponent.animator.SetTrigger("die");
        }
        tower.OnBlockDied(index);
    }
}
