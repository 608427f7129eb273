/*
 * Base row for a PureGUI scroll list: it holds the row's index, position, owning list and data,
 * and subclasses override Refresh to draw a data item.
 */
using UnityEngine;

using PureGUI;

namespace PureGUI
{
    [System.Serializable, AddComponentMenu(ComponentMenuStrings.ROOT + "Scroll/ScrollItem")]
    public class PureScrollItem : PureWidget
    {
        public PureWidget RootWidget;
        public static string WidgetName = string.Empty;

        public int Index { get; internal set; }
        private float m_positionOnsScroll;
        public float PositionOnScroll
        {
            get
            {
                return m_positionOnsScroll;
            }
            set
            {
                m_positionOnsScroll = value;
            }
        }

        public PureScrollList ScrollListOwner { get; internal set; }

        public IScrollItemData ScrollItemData { get; set; }

        /// <summary>
        /// Does nothing here; each subclass casts data to its own type.
        /// </summary>
        public virtual void Refresh (IScrollItemData data)
        {
        }
    }
}
