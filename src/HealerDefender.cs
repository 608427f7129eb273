/// <summary>
/// Healer for the defending side. It targets damaged defender units first and falls back to damaged
/// non-wall buildings; splash healing covers defender units, defender heroes and buildings.
/// </summary>
public class HealerDefender : Healer
{
    protected override void FillAllTargetsForSplash()
    {
        FillTargetsListForSplash(DefendersUnitsTargets);
        FillTargetsListForSplashLIST(DefenderHeroes);
        FillTargetsListForSplashForBuildings(BuildingsTargets);
    }

    protected override void SetMinDistanceTargets()
    {
        if (IsTargetOk())
        {
            return;
        }

        int minDistance = int.MaxValue;

        minDistance = SetMinDistanceTarget(minDistance, DefendersUnitsTargets);
        // Buildings are searched with a fresh minimum only when no damaged defender unit became
        // the target.
        if (!IsTargetOk()) {
            minDistance = int.MaxValue;
            minDistance = SetMinDistanceTargetForBuildings(minDistance, BuildingsTargets);
        }

    }

    protected override bool CheckBuilding(MapObject target) {
        MapObjectType type = target.GetObjectType();
        return ((target.HP < target.HPMax) && !(type == MapObjectType.Wall));
    }
}
