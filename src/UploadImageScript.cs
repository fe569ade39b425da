/*
 * Pulses a sync indicator while InGameSaveManager.Synchronizing or debugBool is true. Each frame
 * the outline distance moves between minVal and maxVal, and its place in that range drives the
 * image size and the alpha of image and outline. Otherwise both are hidden and the distance is
 * reset.
 */
using UnityEngine;
using UnityEngine.UI;
public class UploadImageScript : MonoBehaviour {

	static UploadImageScript instance;
	public static UploadImageScript Instance {
		get {
			return instance;
		}
		set {
			instance = value;
		}
	}
	void Awake () {
		myOutline = GetComponent<Outline>();
		myImage = GetComponent<Image>();
		myRectTransform = GetComponent<RectTransform>();
		InitialSize = myRectTransform.sizeDelta;
		myOutline.effectColor = new Color(1, 1, 1, 1);
		Instance = this;
		myOutline.enabled = false;
		myImage.enabled = false;
	}
	
	Outline myOutline;
	Image myImage;
	RectTransform myRectTransform;
	Vector2 InitialSize;
	int animationDirection = 0;
	[Range(0, 1)]
	public float alphaMin = 0.2f, alphaMax = 1f;
	public float maxBonusSize = 20;
	public Vector2 minVal = Vector2.zero, maxVal = Vector2.one;
	public float speed = 2;
	public float actualSize;
	public bool debugBool;
	public float percentChange;
	// Update is called once per frame
	void Update ()
	{
		if (InGameSaveManager.Synchronizing || debugBool) {
			if (myOutline.enabled == false)
				myOutline.enabled = true;
			if (myImage.enabled == false)
				myImage.enabled = true;
			// Only x is tested; reaching either bound reverses direction. Because the idle branch
			// resets to minVal, the next pulse starts by growing.
			if (myOutline.effectDistance.x <= minVal.x)
			{
				animationDirection = 1;
			}
			
			if (myOutline.effectDistance.x >= maxVal.x)
			{
				animationDirection = -1;
			}
			
			myOutline.effectDistance += Vector2.one * Time.deltaTime * animationDirection * speed;

			// Clamping sets the whole vector to the bound, not just x.
			if (myOutline.effectDistance.x < minVal.x) myOutline.effectDistance = minVal;
			if (myOutline.effectDistance.x > maxVal.x) myOutline.effectDistance = maxVal;
			// Needs maxVal.x greater than minVal.x. Example: min 0, max 1 and distance 0.5 give
			// 0.5, a size of InitialSize.x plus 10 with the default bonus 20, and alpha 0.2 + 0.8
			// times 0.5 = 0.6.
			percentChange = (myOutline.effectDistance.x - minVal.x) / (maxVal.x - minVal.x);
			actualSize = InitialSize.x + percentChange * maxBonusSize;
			// Width and height both use the x-based size, so the image stays square.
			myRectTransform.sizeDelta = new Vector2 (actualSize, actualSize);
			myImage.color = new Color(myImage.color.r, myImage.color.g, myImage.color.b, alphaMin + (alphaMax - alphaMin)*percentChange);
			myOutline.effectColor = new Color(myOutline.effectColor.r, myOutline.effectColor.g, myOutline.effectColor.b, alphaMin + (alphaMax - alphaMin)*percentChange);

		} else {
			myOutline.effectDistance = minVal;
			myOutline.enabled = false;
			myImage.enabled = false;
		}
	}
}
