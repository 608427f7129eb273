using System;
using UnityEngine;

/// <summary>
/// Test that handled data in prefab are correct.
/// </summary>
public class Test_SpriteLabel : MonoBehaviour
{
	public exSpriteFontStyle Style;

	/// <summary>
	/// Assigned in Awake, so Start can always use it without a null check.
	/// </summary>
	private PureGUI.PureSprite sprite;

	private void Awake()
	{
		sprite = GetComponent<PureGUI.PureSprite>();
		if (sprite == null)
		{
			// A missing PureSprite is reported here as an exception rather than as a null
			// dereference in Start.
			throw new Exception();
		}
	}

	private void Start()
	{
		// Writes the configured Style and reads it back. If the sprite font does not keep the
		// value, the test fails.
		sprite.NormalState.SpriteFont.fontStyle = Style;
		if (sprite.NormalState.SpriteFont.fontStyle != Style)
		{
			IntegrationTest.Fail(gameObject);
		}
	}
}
