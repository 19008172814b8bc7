/*
 * A persistent crosshair that follows the mouse in world space and hides the system cursor every
 * frame.
 */
using UnityEngine;

public class Reticle : MonoBehaviour
{
	private static Reticle Instance;

	SpriteRenderer spriteRenderer;

	public void ShowCursor(bool shouldShow) {
		spriteRenderer.enabled = shouldShow;
	}

    private void Awake()
    {
		if (Instance == null)
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
			// The return skips caching the renderer on a duplicate that is being destroyed.
			return;
		}

		spriteRenderer = GetComponent<SpriteRenderer>();
	}

    // Update is called once per frame
    void Update()
    {
		Cursor.visible = false;
		Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		// Converting to Vector2 drops z, so the reticle always sits at z = 0.
		transform.position = mousePosition;
	}
}
