using System;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Layout of a widget: position X/Y/Z in interface units relative to the parent widget (x to
	/// the right, y downward), Width and Height, and Depth for draw order (higher draws in front).
	/// A root widget with an Align other than Center is placed from that screen edge or corner.
	/// </summary>
	/// <remarks>
	/// Changes are written to the Unity Transform by UpdateTransform, or in LateUpdate when the
	/// widget was changed without it. Width and Height changes reach the widget at once through
	/// OnSelfDimensionChange, so a label measures its text with the new size.
	/// </remarks>
	[Serializable]
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	public class PureTransform : PureComponent
	{
		/// <summary>
		/// Unity z distance between two neighbouring depths; the GUI camera looks along +z, so a
		/// higher depth gets a smaller z and is drawn in front.
		/// </summary>
		private const float DEPTH_STEP = 0.01f;

		/// <summary>
		/// Every PureTransform that exists, for PureTransformHelper.UpdateAll.
		/// </summary>
		internal static readonly HashSet<PureTransform> All = new HashSet<PureTransform>();

		[SerializeField]
		private float x = 0f;
		[SerializeField]
		private float y = 0f;
		[SerializeField]
		private float z = 0f;
		[SerializeField]
		private float width = 0f;
		[SerializeField]
		private float height = 0f;
		[SerializeField]
		private int depth = 0;
		[SerializeField]
		private PureAnchorAlign align = PureAnchorAlign.Center;
		[SerializeField]
		private TransformSizeMode sizeMode = TransformSizeMode.Manual;
		[SerializeField]
		private bool resizeContent = false;

		private bool needRefresh;

		public float X
		{
			get { return x; }
			set
			{
				if (x != value)
				{
					x = value;
					needRefresh = true;
				}
			}
		}

		public float Y
		{
			get { return y; }
			set
			{
				if (y != value)
				{
					y = value;
					needRefresh = true;
				}
			}
		}

		public float Z
		{
			get { return z; }
			set
			{
				if (z != value)
				{
					z = value;
					needRefresh = true;
				}
			}
		}

		public float Width
		{
			get { return width; }
			set
			{
				if (width != value)
				{
					width = value;
					OnDimensionChanged();
				}
			}
		}

		public float Height
		{
			get { return height; }
			set
			{
				if (height != value)
				{
					height = value;
					OnDimensionChanged();
				}
			}
		}

		public int Depth
		{
			get { return depth; }
			set
			{
				if (depth != value)
				{
					depth = value;
					needRefresh = true;
				}
			}
		}

		public Vector2 Dimension
		{
			get
			{
				return new Vector2(width, height);
			}
			set
			{
				if (width != value.x || height != value.y)
				{
					width = value.x;
					height = value.y;
					OnDimensionChanged();
				}
			}
		}

		public Vector2 PositionXY
		{
			get
			{
				return new Vector2(x, y);
			}
			set
			{
				X = value.x;
				Y = value.y;
			}
		}

		public Vector3 PositionXYZ
		{
			get { return new Vector3(x, y, z); }
		}

		/// <summary>
		/// The PureTransform of the parent game object, or null for a root widget. Setting it moves
		/// the game object under the new parent and keeps X, Y and Z as local values.
		/// </summary>
		public PureTransform Parent
		{
			get
			{
				Transform parent = transform.parent;
				return parent != null ? parent.GetComponent<PureTransform>() : null;
			}
			set
			{
				transform.parent = value != null ? value.transform : null;
				UpdateTransform();
			}
		}

		public PureAnchorAlign Align
		{
			get { return align; }
			set
			{
				if (align != value)
				{
					align = value;
					needRefresh = true;
				}
			}
		}

		public TransformSizeMode SizeMode
		{
			get { return sizeMode; }
			set
			{
				if (sizeMode != value)
				{
					sizeMode = value;
					needRefresh = true;
				}
			}
		}

		/// <summary>
		/// When set, the normal state's sprite is stretched to Width x Height.
		/// </summary>
		public bool ResizeContent
		{
			get { return resizeContent; }
			set
			{
				if (resizeContent != value)
				{
					resizeContent = value;
					needRefresh = true;
				}
			}
		}

		/// <summary>
		/// Asks for the Unity Transform to be written again in LateUpdate (e.g. after the screen
		/// alignment changed).
		/// </summary>
		public void SetNeedRefreshPosition()
		{
			needRefresh = true;
		}

		/// <summary>
		/// Writes the layout to the Unity Transform: the local position from X, Y, Z, Depth and the
		/// screen alignment, the automatic size, and the stretched content.
		/// </summary>
		public void UpdateTransform()
		{
			needRefresh = false;
			PureWidget widget = Widget;
			if (sizeMode == TransformSizeMode.Auto && widget != null)
			{
				exSpriteBase content = FindNormalStateContent(widget);
				if (content != null)
				{
					Vector2 size = content.Size;
					if (size.x != width || size.y != height)
					{
						width = size.x;
						height = size.y;
						widget.OnSelfDimensionChange();
					}
				}
			}
			else if (resizeContent && widget != null)
			{
				exSprite content = widget.NormalState.Sprite;
				if (content.width != width || content.height != height)
				{
					content.width = width;
					content.height = height;
				}
			}

			Vector2 position = new Vector2(x, y);
			if (align != PureAnchorAlign.Center && Parent == null)
			{
				position += PureAnchor.RecalculateAlign(align);
			}
			transform.localPosition = new Vector3(position.x, -position.y, z - depth * DEPTH_STEP);
		}

		/// <summary>
		/// The sprite of the widget's normal state when it already has one; nothing is made here.
		/// </summary>
		private static exSpriteBase FindNormalStateContent(PureWidget in_widget)
		{
			foreach (Transform child in in_widget.transform)
			{
				if (child.GetComponent<PureState>() != null && child.name.EndsWith("_NormalState") && !child.name.EndsWith("_OnNormalState"))
				{
					return child.GetComponent<exSpriteBase>();
				}
			}
			return null;
		}

		private void OnDimensionChanged()
		{
			needRefresh = true;
			PureWidget widget = Widget;
			if (widget != null)
			{
				widget.OnSelfDimensionChange();
			}
		}

		void Awake()
		{
			All.Add(this);
		}

		void OnDestroy()
		{
			All.Remove(this);
		}

		void LateUpdate()
		{
			if (needRefresh)
			{
				UpdateTransform();
			}
		}
	}
}
