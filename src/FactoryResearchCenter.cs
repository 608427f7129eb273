/*
 * Gives the factory research center its object type, a configurable bubble offset, and an adjusted
 * rally cell for drones.
 */
using UnityEngine;

public class FactoryResearchCenter : BuilderMapObject
{
    Vector3 _bblOffset = Vector3.zero;
    string _lastResearchCenterBubbleOffset = string.Empty;
    public override MapObjectType GetObjectType()
    {
        return MapObjectType.FactoryResearch;
    }

    public override Vector3 BubbleOffset
    {
        get
        {
            // The config string is parsed when it is non-empty; otherwise the last parsed offset,
            // or zero, is returned.
            if (!string.IsNullOrEmpty(ConfigConstants.research_center_bbl_offset) && ConfigConstants.research_center_bbl_offset != _lastResearchCenterBubbleOffset)
            {                
                _bblOffset = ConfigConstants.ConvertStringToVector(ConfigConstants.research_center_bbl_offset);                
            }
            return _bblOffset;
        }
    }

    /// <summary>
    /// Shifts the passed cell in place. For Width 5 and Height 4, y drops by 2+0+3=5 and x grows by
    /// 2+1=3. Clamping to walkable borders is optional.
    /// </summary>
    public override void UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
    {
        rallyPosition.y -= (Height / 2 + (Height % 2) + 3);
        rallyPosition.x += (Width / 2 + (Width % 2));        
        if (setWithinWalkableBorders)
        {
            MapView.SetPositionWithinWalkableBorders(rallyPosition);
        }
    }
}
