/*
 * Base class that gives PureGUI components typed access to the sibling Pure components on the same
 * GameObject. Each property looks its component up with GetComponent on first use and keeps the
 * result in a private field. Because the check is Unity's null test, a missing or destroyed
 * component is looked up again on every access, and a component added later is found. Only
 * Transform and Widget first return null when gameObject itself tests as null.
 */
using UnityEngine;
using System;

namespace PureGUI
{
	[Serializable]
	public class PureComponent : MonoBehaviour
	{
		/// <summary>
		/// The trailing underscore keeps this field distinct from the inherited animation member;
		/// transform_ below does the same for transform.
		/// </summary>
		private PureAnimation animation_;
		private PureAnimationTimer animationTimer;
		private PureAutoButton autoButton;
		private PureButton button;
		private PureCheckBox checkBox;
		private PureContent content;
		private PureForm form;
		private PureMotionBehaviour motionBehaviour;
		private PureRenderer3DSetup renderer3DSetup;
        private PureRendererConfig rendererConfig;
		private PureScrollList scrollList;
		private PureSprite sprite;
		private PureSwitchWidget switchWidget;
		/// <summary>
		/// Holds the PureTransform, not the Unity Transform returned by the inherited transform
		/// member.
		/// </summary>
		private PureTransform transform_;
		private PureWidget widget;
        
		
		public PureAnimation Animation
		{
			get
			{
				// A null result is not remembered, so GetComponent repeats on each access until
				// the component exists.
				if(animation_ == null)
				{
					animation_ = gameObject.GetComponent<PureAnimation>();
				}
				return animation_;
			}
		}
		
		public PureAnimationTimer AnimationTimer
		{
			get
			{
				if(animationTimer == null)
				{
					animationTimer = gameObject.GetComponent<PureAnimationTimer>();
				}
				return animationTimer;
			}
		}
		
		public PureAutoButton AutoButton
		{
			get
			{
				if(autoButton == null)
				{
					autoButton = gameObject.GetComponent<PureAutoButton>();
				}
				return autoButton;
			}
		}
		
		public PureButton Button
		{
			get
			{
				if(button == null)
				{
					button = gameObject.GetComponent<PureButton>();
				}
				return button;
			}
		}
		
		public PureCheckBox CheckBox
		{
			get
			{
				if(checkBox == null)
				{
					checkBox = gameObject.GetComponent<PureCheckBox>();
				}
				return checkBox;
			}
		}
		
		public PureContent Content
		{
			get
			{
				if(content == null)
				{
					content = gameObject.GetComponent<PureContent>();
				}
				return content;
			}
		}
		
		public PureForm Form
		{
			get
			{
				if(form == null)
				{
					form = gameObject.GetComponent<PureForm>();
				}
				return form;
			}
		}
		
		public PureMotionBehaviour MotionBehaviour
		{
			get
			{
				if(motionBehaviour == null)
				{
					motionBehaviour = gameObject.GetComponent<PureMotionBehaviour>();
				}
				return motionBehaviour;
			}
		}
        
		public PureRenderer3DSetup Renderer3DSetup
		{
			get
			{
				if(renderer3DSetup == null)
				{
					renderer3DSetup = gameObject.GetComponent<PureRenderer3DSetup>();
				}
				return renderer3DSetup;
			}
		}
        
        public PureRendererConfig RendererConfig
        {
            get
            {
                if (rendererConfig == null)
                {
                    rendererConfig = gameObject.GetComponent<PureRendererConfig>();
                }
                return rendererConfig;
            }
        }
		
		public PureScrollList ScrollList
		{
			get
			{
				if(scrollList == null)
				{
					scrollList = gameObject.GetComponent<PureScrollList>();
				}
				return scrollList;
			}
		}
        
		public PureSprite Sprite
		{
			get
			{
				if(sprite == null)
				{
					sprite = gameObject.GetComponent<PureSprite>();
				}
				return sprite;
			}
		}
		
		public PureSwitchWidget SwitchWidget
		{
			get
			{
				if(switchWidget == null)
				{
					switchWidget = gameObject.GetComponent<PureSwitchWidget>();
				}
				return switchWidget;
			}
		}
		
		public PureTransform Transform
		{
			get
			{
				// Checks that gameObject does not test as null before the component lookup.
				if(gameObject == null)
				{
					return null;
				}
				if(transform_ == null)
				{
					transform_ = gameObject.GetComponent<PureTransform>();
				}
				return transform_;
			}
		}
		
		/// <summary>
		/// PureAnimation.Play reads UseAnimation through this property.
		/// </summary>
		public PureWidget Widget
		{
			get
			{
				if(gameObject == null)
				{
					return null;
				}
				if(widget == null)
				{
					widget = gameObject.GetComponent<PureWidget>();
				}
				return widget;
			}
		}
	}
}
