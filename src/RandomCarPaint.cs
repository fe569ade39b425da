using UnityEngine;

/// <summary> Random paint for new cars. </summary>
public class RandomCarPaint : MonoBehaviour {

	#region Public
	/// <summary> Current color. </summary>
	public string carName;
	public int color;	
	#endregion // Public
	
	#region Logic
	/// <summary> Search in resources dir. </summary>
	private Material GetMaterial( int color )
	{
		// Materials are loaded from Resources as carName_color, so every colour from 1 to 6 needs
		// a matching asset.
		string resourceName = carName +"_"+ color;	
		Material mat = Resources.Load( resourceName ) as Material;
		if( mat == null ) Debug.LogError( "[Random Car Paint] Material not loaded: "+ resourceName );
        return mat;
	}
	
	public int ChangePaint(int paint)
	{
		// Passing 0 picks a random colour from 1 to 6, since the upper bound of Range is
		// exclusive; other values are clamped to 1..6.
		color = paint == 0 ? UnityEngine.Random.Range(1, 7) : Mathf.Clamp(paint, 1, 6); // 1-6
		Material mat = GetMaterial(color);
		
		if( mat != null ) {
			// Replace all renderers except shadow effects (original Fair colored particle) uses Shadow tag
			foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>()) {
				// Renderers tagged Shadow keep their own material.
				if( sprite.gameObject.tag != "Shadow" ) {
					sprite.material = mat;
				}
			}
		}
        
        // Returns the colour number even when the material fails to load.
        return color;
	}
	#endregion // Logic
	
}
