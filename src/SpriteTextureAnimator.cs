/*
 * Plays a sprite sheet of rows by columns cells. It scales the material texture down to one cell,
 * then steps the texture offset cell by cell at fps frames per second, looping back to the first
 * cell.
 */
using System;
using UnityEngine;

public class SpriteTextureAnimator : MonoBehaviour {

	public int rows;
	public int columns;
	public string textureName = "_MainTex";
	public float fps = 30f;
	public Renderer	render;

	[NonSerialized]
	private Vector2 mCellSize = Vector2.zero;
	[NonSerialized]
	private int mIndex = 0;
	[NonSerialized]
	private float mNextUpdate = 0f;

	private void Awake() {
		if (render == null) {
			render = gameObject.GetComponent<Renderer>();
		}

		mCellSize	= new Vector2(1f / columns, 1f / rows);
		render.material.SetTextureScale(textureName, mCellSize);
	}

    public void Update() {

        if (Time.time < mNextUpdate) {
            return;
        }

        int x = mIndex % columns;
        int y = mIndex / columns;

        // Cells run left to right from the top row: with 4 rows and 4 columns, index 5 gives x 1,
        // y 1 and offset (0.25, 0.5).
        render.material.SetTextureOffset(textureName, new Vector2(x * mCellSize.x, 1f - (y + 1) * mCellSize.y));
        mIndex = (mIndex + 1) % (rows * columns);

        mNextUpdate = Time.time + 1f / fps;
    }
}
