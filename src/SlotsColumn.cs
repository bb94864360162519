/*
 * Animates one reel of recycled icon sprites scrolling downward on real time. StartSpin
 * accelerates it to maxSpeed; once StopAt has given a target, Roll brakes it to minSpeed, waits
 * for the target icon to reach the centre, eases it into place and sets stopped. ShowResult skips
 * the animation and places the target directly.
 */
using UnityEngine;
using System.Collections.Generic;


public class SlotsColumn : MonoBehaviour 
{
	public const float maxSpeed = 500;
	public const float minSpeed = 300;

	void Start()
	{
		currentItem = transform.GetChild(1);

		for(int i=0; i<transform.childCount; i++)
		{
			// Lays the sprites 70 apart with child 1 at the centre, e.g. -70, 0 and 70, naming
			// them from itemIcons starting at index 4.
			transform.GetChild(i).localPosition = Vector3.up * (i-1) * 70;
			transform.GetChild(i).GetComponent<UISprite>().spriteName = itemIcons[currentIndex + i];

			slotsItems.Add(transform.GetChild(i));
		}
	}
	Transform currentItem;

	public float currentSpeed;
	
	List<Transform> slotsItems = new List<Transform>();
	/// <summary>
	/// Index in itemIcons of the current icon; it advances by one, wrapping after the ninth, each
	/// time a sprite is recycled.
	/// </summary>
	int currentIndex = 4;

	float speedIncrease = 300;

	public string resultName = string.Empty; 

	void Update()
	{
		if(rolling)
		{
			// Accelerates at 300 per second until maxSpeed, about 1.7 s from rest, then ends the
			// rolling phase; braking lowers speed three times as fast but never below minSpeed.
			if(currentSpeed < maxSpeed)
			{
				currentSpeed += speedIncrease * RealTime.deltaTime;
			}
			else
			{
				currentSpeed = maxSpeed;
				rolling = false;
			}
		}
		if(braking)
		{
			if(currentSpeed != 0)
			{	
				if(currentSpeed > minSpeed)
				{
					currentSpeed -= speedIncrease * 3 * RealTime.deltaTime;
				}
				else
				{
					currentSpeed = minSpeed;
				}
			}
		}
		Roll();
	}

	public bool stopped;

	public void StartSpin()
	{
		stopped = false;
		braking = false;
		rolling = true;
	}
	string [] itemIcons = {"ace", "blueprint", "bolt", "chip", "gem", "head", "magnet", "ring", "skull"};

    /// <summary>
    /// Snaps the reel: finds the icon's index, puts the bottom sprite at the centre showing that
    /// icon and stacks the rest 70 apart above it.
    /// </summary>
    public void ShowResult(string itemName)
    {
        currentSpeed = 0;
        stopped = true;
        braking = false;
        rolling = false;

        currentItem = slotsItems[0];

        for(int i=0; i<itemIcons.Length; i++)
        {
            if(itemIcons[i] == itemName)
            {
                currentIndex = i;
                break;
            }
        }

        slotsItems[0].GetComponent<UISprite>().spriteName = itemName;
        if(currentIndex == itemIcons.Length)
        {
            currentIndex = 0;
        }
        for(int i=0; i<slotsItems.Count; i++)
        {
            if(i == 0){
                slotsItems[i].localPosition += Vector3.down * slotsItems[i].localPosition.y; //item tren cung cua o dou'
            }
            else
            {
                slotsItems[i].localPosition = slotsItems[0].localPosition + Vector3.up * 70 * i;
            }
        }
    }

	/// <summary>
	/// Keeps only the first target after resultName is cleared, so repeated calls during a spin
	/// leave the original target.
	/// </summary>
	public void StopAt(string itemName)
	{
		if(resultName != string.Empty) return;

		resultName = itemName;
	}

	public void Roll()
	{
		for(int i=0; i<slotsItems.Count; i++)
		{
			if(i == 0){
				slotsItems[i].localPosition += Vector3.down * currentSpeed * RealTime.deltaTime;
			}
			else
			{
				slotsItems[i].localPosition = slotsItems[0].localPosition + Vector3.up * 70 * i;
			}

			// A sprite that falls below -70 is moved 140 above the new current item, given the
			// icon two past currentIndex and reinserted at position 2, keeping the list ordered
			// bottom to top.
			if(slotsItems[i].localPosition.y < - 70)
			{
				currentItem = slotsItems[i+1];

				// The tick gets louder as the reel slows: (500 - speed)/500 clamped to 0.2–0.6, so
				// 0.2 at full speed and 0.4 at minSpeed.
				float normalizedVolume = (maxSpeed - currentSpeed) / maxSpeed;
                if(normalizedVolume > 0.6f)
                    normalizedVolume = 0.6f;
                if(normalizedVolume < 0.2f)
                    normalizedVolume = 0.2f;
				SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, "Sounds/SFX/GUI_SFX/gui_cancel", false, true, normalizedVolume, false);

				currentIndex ++;
				if(currentIndex == itemIcons.Length)
				{
					currentIndex = 0;
				}

                slotsItems[i].localPosition = currentItem.localPosition + Vector3.up * 140; //dung ngay tren item sau
				slotsItems[i].GetComponent<UISprite>().spriteName = itemIcons[(currentIndex+2)%itemIcons.Length];

				Transform tempTrans = slotsItems[i];
				slotsItems.RemoveAt(i);
				slotsItems.Insert(2, tempTrans);
			}
		}

		// Stops only when the current icon matches the target and speed is down to minSpeed: once
		// the current sprite is within 10 of the centre, scrolling halts and a 30-per-second
		// upward nudge runs until it reaches 0, then stopped is set.
		if(!rolling && !stopped && resultName != string.Empty)
		{
			rolling = false;
			braking = true;
			if(itemIcons[currentIndex].Contains(resultName) && currentSpeed <= minSpeed)
			{
				if(currentItem.localPosition.y > -10)
				{
					braking = false;
					currentSpeed = 0;

					foreach(Transform slot in slotsItems)
					{
						slot.localPosition += Vector3.up * 30 * RealTime.deltaTime;
					}

					if(currentItem.localPosition.y >= 0)
						stopped = true;
				}
			}
		}
	}

    bool rolling;
    bool braking;
}
