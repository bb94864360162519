/*
 * Splits a platform's sprite into masked fragments and later scatters them. Start builds fragCount
 * hidden child objects, each showing the same sprite from the DynamicFlatform path with its own
 * numbered mask material. ApplyForce finds them again by name, gives each a Rigidbody2D and a
 * random push, and destroys each after four seconds. ApplyForce needs Start to have run first.
 */
using UnityEngine;

public class BreakableFlatform : MonoBehaviour {
    public GameObject pref;

    GameObject[] fragObjs;
    public int fragCount = 6;

	// Use this for initialization
	void Start () {
        fragObjs = new GameObject[fragCount];
        string spritePath = gameObject.GetComponent<DynamicFlatform>().spritePath;
        Sprite sprite = Resources.Load<Sprite>(spritePath) as Sprite;

        for (int i = fragCount-1; i>=0; i--)
        {
            GameObject fragObj = new GameObject();
            fragObj.layer = LayerMask.NameToLayer("Breakable");
            fragObj.name = "fragment_" + i;
            SpriteRenderer spriteRend = fragObj.AddComponent<SpriteRenderer>();
            spriteRend.sprite = sprite;
            fragObj.transform.parent = transform;
            fragObj.transform.localPosition = Vector3.zero;

            // Mask materials are numbered from 1, so with the default count of 6, fragment_0 uses
            // Breakable_mask_1 and fragment_5 uses Breakable_mask_6.
            Material _mt = Resources.Load<Material>("Environments/BreakableFlatforms/Breakable_mask_" + (i+1));
            fragObj.GetComponent<SpriteRenderer>().material = _mt;

            fragObj.gameObject.SetActive(false);
            fragObjs[i] = fragObj;
        }
	}

    public void ApplyForce()
    {
        for (int i = fragCount - 1; i >= 0; i--)
        {
            // Fragments are looked up by the names set in Start, not through the array, so those
            // names must stay unique under this transform.
            GameObject fragObj = transform.FindChild("fragment_" + i).gameObject;
            fragObj.SetActive(true);
            Rigidbody2D rigidbody = fragObj.gameObject.AddComponent<Rigidbody2D>();
            // These are the int overloads: force is a whole number from 350 to 499, and angle is a
            // whole degree from 0 to 359 converted to radians. The push is applied slightly off
            // center, so fragments also spin.
            float force = Random.Range(350, 500);
            float angle = Random.Range(0, 360) * Mathf.Deg2Rad;
            rigidbody.AddForceAtPosition(force * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)), fragObj.transform.position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), 0));
            Destroy(fragObj, 4);
        }
    }
	// Update is called once per frame
	void Update () {
    }
}
