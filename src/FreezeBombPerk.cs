/*
 * Freezes enemy military buildings caught in a bomb's area. Each hit building is set to
 * DeactivatedState for the configured FreezeTime, and a damage effect is shown on it.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreezeBombPerk : Perk
{
    protected override void PerformAttack(long time)
    {
        // The attack effect appears even when no building is hit or the freeze time is zero.
        InstantiateAttackEffectPerk();
        if (BuildingsTargets != null && BuildingsTargets.Count > 0)
        {
            FillAffectedPositions(true);
            List<MapObject> addedTargets = new List<MapObject>();
            int freezeTime = (int)DictionaryUtils.GetValueOrDefault(Properties, "FreezeTime", 0);
            if (freezeTime == 0)
            {
                return;
            }
            // FreezeTime is in milliseconds; the effect duration is the same span in seconds, so
            // 3000 gives 3.
            float effectDuration = freezeTime / 1000f;
            foreach (KeyValuePair<int, MapObject> buildingPair in BuildingsTargets)
            {                
                if (buildingPair.Value.GetObjectType() != MapObjectType.Military)
                {
                    continue;
                }
                if (buildingPair.Value.ObjState is FreezeState)
                {
                    continue;
                }
                // Sentry cannons that have not triggered, or that are still being built, are
                // skipped, as are towers with no attacks left in the battle.
                if (buildingPair.Value is SentryCannon && (!(buildingPair.Value as SentryCannon).Triggered || buildingPair.Value.GetObjStateBasedOnState(true) is BuildingProcessState))
                {
                    continue;
                }
                if (buildingPair.Value is TowerWithLimitedShots && (buildingPair.Value as TowerWithLimitedShots).AttacksLeftInBattle() <= 0)
                {
                    continue;
                }
                // A building listed under several keys is frozen once.
                if (addedTargets.Contains(buildingPair.Value))
                {
                    continue;
                }
                List<Int2> objCoords = buildingPair.Value.GetObjectCoords();
                for(int i = 0; i < objCoords.Count; i++)
                {
                    // The first occupied cell inside the affected area freezes the building until
                    // time plus freezeTime; the break stops further cells from re-freezing it.
                    if (_affectedPositions.Contains(objCoords[i]))
                    {
                        buildingPair.Value.LastActionAt = time;
                        buildingPair.Value.SetState(new DeactivatedState(buildingPair.Value, time + freezeTime, freezeTime), false);
                        InstantiateDamageEffect(MapObject.GetFixedPosition(buildingPair.Value.Position, buildingPair.Value.Width, buildingPair.Value.Height),
                            buildingPair.Value.Width, i, null, effectDuration);
                        addedTargets.Add(buildingPair.Value);                        
                        break;
                    }
                }                
            }
        }
    }
}
