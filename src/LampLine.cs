/*
 * Builds a cable in local space from prefab pieces laid along the polyline in positions. Each
 * segment is filled with unit-width pieces picked at random from line1Pref, then one scaled
 * line3Pref piece for the leftover length. A line2Pref joint is added at each interior point.
 */
using UnityEngine;
using System.Collections.Generic;
public class LampLine : MonoBehaviour {
	public GameObject[] line1Pref;
	public GameObject line2Pref;
	public GameObject line3Pref;
	public List<Vector3> positions;
	float line1Width=1;
	float line2Width=0.12f;
	// Use this for initialization
	void Start () {
		ApplyLines();
	}
	void ApplyLines()
	{
		float pointOffset=0.15f;
		for(int i=0;i<positions.Count-1;i++)
		{
			Vector3 point0=positions[i];
			Vector3 point1=positions[i+1];
			Vector3 pointDelta=Vector3.zero;
			pointDelta=pointOffset*(point1-point0).normalized;
			// Only ends that meet an interior point are pulled in by 0.15; the first and last
			// points of the polyline stay put.
			if(i!=0)
			{
				point0+=pointDelta;
			}
			if(i+1!=positions.Count-1)
			{
				point1-=pointDelta;
			}
			
			float distance=Vector3.Distance(point0,point1);
			// Pieces are centred at half widths: a shortened length of 3.15 gives three pieces at
			// 0.5, 1.5 and 2.5, and the leftover 0.15 gets one piece scaled to 0.15 and centred at
			// 3.075.
			int amount=Mathf.FloorToInt(distance/this.line1Width);
			for(int j=0;j<amount;j++)
			{
				GameObject pref=GameObject.Instantiate(this.line1Pref[Random.Range(0,this.line1Pref.Length)]) as GameObject;
				pref.transform.parent=transform;
				pref.transform.localPosition=point0+(positions[i+1]-positions[i]).normalized*(0.5f+j)*this.line1Width;
				float angle=Vector3.Angle(positions[i+1]-positions[i],Vector3.right);
				pref.transform.localEulerAngles=new Vector3(0,0,angle);
			}
			float remainDistance=distance-amount*line1Width;
			if(remainDistance>0)
			{
				GameObject prefRemain=GameObject.Instantiate(this.line3Pref) as GameObject;
				prefRemain.transform.parent=transform;
				prefRemain.transform.localPosition=point0+(positions[i+1]-positions[i]).normalized*((amount-1)+1+remainDistance/2/line1Width)*this.line1Width;
				prefRemain.transform.localScale=new Vector3(remainDistance/line1Width,1,1);
				float angle=Vector3.Angle(positions[i+1]-positions[i],Vector3.right);
				prefRemain.transform.localEulerAngles=new Vector3(0,0,angle);
			}
			if(i<positions.Count-2)
			{
				GameObject pref1=GameObject.Instantiate(this.line2Pref) as GameObject;
				pref1.transform.parent=transform;
				float deltaAngle=Vector3.Angle(positions[i+2]-positions[i+1],positions[i+1]-positions[i]);
				deltaAngle=Vector3.Angle(positions[i]-positions[i+1],new Vector3(1,1,0))+Vector3.Angle(positions[i+2]-positions[i+1],new Vector3(1,1,0));
				deltaAngle-=90;
				// The joint sits at the interior point, moved half of line2Width back along each
				// of its two segments.
				pref1.transform.localPosition=positions[i+1]+(positions[i]-positions[i+1]).normalized*line2Width/2+(positions[i+2]-positions[i+1]).normalized*line2Width/2;
				pref1.transform.localEulerAngles=new Vector3(0,0,deltaAngle);
			}
		}
	}
	// Update is called once per frame
	void Update () {
	}
}
