/*
 * Debug form for comparing sprite-font labels with and without a font format table. Add and Remove
 * spawn or destroy ten DebugTestTableText copies under Area and show the current total. The two
 * check boxes switch the format table and the movement animation on every existing copy. New
 * copies take the check boxes' current state.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormDebugFormatTable : PureForm
{
	#region Editor
	private const int AddCounter = 10;
	private const float YOffset = 24;

	public PureCheckBox EnableCheckBox;
	public PureCheckBox AnimateCheckBox;
	public PureWidget Area;
	public PureFXFLabelWidget InfoText;

	public DebugTestTableText TestSprite;

	public exFontFormatTable FormatTable;

	 #endregion

	List<DebugTestTableText> sprites = new List<DebugTestTableText>();

	void EnableClicked_PureMessage(object sender)
	{
		bool isChecked = (sender as PureCheckBox).IsChecked;

		foreach (var obj in sprites)
		{
			obj.Sprite.NormalState.SpriteFont.fontFormatTable = isChecked ? FormatTable : null;
		}
	}

	void AnimateClicked_PureMessage(object sender)
	{
		bool isChecked = (sender as PureCheckBox).IsChecked;

		foreach (var obj in sprites)
		{
			obj.UseAnimation(isChecked);
		}
	}

	void AddSpriteFonts_PureMessage(object sender)
	{
		for (int i = 0; i < AddCounter; i++)
		{
			var obj = Instantiate(TestSprite) as DebugTestTableText;

			obj.Widget.Transform.Parent = Area.Transform;
			obj.Sprite.NormalState.SpriteFont.fontFormatTable = EnableCheckBox.IsChecked ? FormatTable : null;

			obj.UseAnimation(AnimateCheckBox.IsChecked);

			// Even i are placed at X = 10 (the AddCounter value) and odd i at half the screen
			// width.
			obj.Widget.Transform.X = i % 2 == 0 ? AddCounter : Screen.width / 2;
			// sprites.Count / 2 is integer division before CeilToInt, so two copies share each
			// row. With 0 or 1 existing copies Y is 0, and with 2 or 3 it is 24.
			obj.Widget.Transform.Y = Mathf.CeilToInt(sprites.Count / 2) * YOffset;  
			obj.Widget.Transform.UpdateTransform();

			sprites.Add(obj);
		}

		InfoText.Text = sprites.Count.ToString();
	}

	void RemoveSpriteFonts_PureMessage(object sender)
	{
		for (int i = 0; i < AddCounter; i++)
		{
			if(sprites.Count == 0) break;

			// Removes from the end, newest copy first, at most ten per click, stopping early when
			// the list is empty.
			var obj = sprites[sprites.Count-1];
			sprites.Remove(obj);
			Destroy(obj.gameObject);
		}

		InfoText.Text = sprites.Count.ToString();
	}

	void CloseDialog_PureMessage(object msgSender)
	{
		Close();
	}
}
