// Stand-in for the ex2D sprite kit: exAtlas, the asset listing the sprites packed in one texture.
using UnityEngine;

public class exAtlas : Object
{
	public class Element
	{
		public string name;
	}

	public Element[] elements;
}
