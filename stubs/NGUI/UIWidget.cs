// Stands in for NGUI's widgets (UIWidget, UIBasicSprite, UISprite, UI2DSprite, UITexture, UILabel): they keep what is set, nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum AspectRatioSource { Free, BasedOnWidth }

	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;
	public Texture mainTexture;
	public AspectRatioSource keepAspectRatio;

	public override float alpha { get { return color.a; } set { color.a = value; } }

	public void SetDimensions (int w, int h)
	{
		width = w;
		height = h;
	}

	/// <summary>
	/// Native sizes come from art, which is not here: sizes stay as set.
	/// </summary>
	public void MakePixelPerfect () { }
}

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Filled, SliceFilled }

	public Type type;
	public bool invert;
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UI2DSprite : UIBasicSprite { }

public class UITexture : UIBasicSprite { }

public class UILabel : UIWidget
{
	public enum Overflow { ResizeFreely, ResizeHeight }

	public string text = "";
	public int fontSize = 16;
	public Overflow overflowMethod;
	public bool applyGradient;
}
