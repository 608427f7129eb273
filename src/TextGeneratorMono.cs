using UnityEngine;

/// <summary>
/// The one TextGenerator that FXF_Text and FXF_FontMgr share in play mode. A user populates it, reads the
/// result, then resets it with ResetTextGenerator.
/// </summary>
public class TextGeneratorMono : MonoSingleton<TextGeneratorMono>
{
	TextGenerator _generator;

	public TextGenerator Generator
	{
		get
		{
			if (_generator == null)
			{
				_generator = new TextGenerator();
			}
			return _generator;
		}
	}

	public bool Populate(string text, TextGenerationSettings settings)
	{
		return Generator.Populate(text, settings);
	}

	/// <summary>
	/// Drops the generator with what it holds; the next use gets a fresh one.
	/// </summary>
	public void ResetTextGenerator()
	{
		_generator = null;
	}
}
