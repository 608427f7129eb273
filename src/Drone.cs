/*
 * Runs a worker drone that picks a map object to work at and computes the cell it walks to. Player
 * drones pick a random object from MapObjects. Bot drones shuttle between resource storages and
 * resource-consuming objects, and they show a pooled resource model while carrying. ReadyToRoam
 * chooses the next target first, and GetRallyPosition then turns that target into a cell. The
 * carried model lives in _carryingResource and _carryingResourceCode. It is handed back to the
 * pool when a bot leaves roaming, on Clear, and before each new bot pick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class Drone : Unit
{
    public bool Busy;
    public bool Bot;
    public MapObject WorkingWithObject;
    public List<MapObject> MapObjects;
    /// <summary>
    /// Pooled model shown while carrying; the code beside it is the pool key needed to return the
    /// same instance, and it is empty when nothing is carried.
    /// </summary>
    private GameObject _carryingResource;
    private string _carryingResourceCode = string.Empty;
    public List<MapObject> UraniumStorages;
    public List<MapObject> MineralStorages;
    public List<MapObject> GoldOreStorages;
    /// <summary>
    /// Pairs of a resource type and an object that consumes it; the bot logic draws both consumer
    /// targets and storage choices from this list.
    /// </summary>
    public List<ResourceObjectPair> ResourceConsumingObjects;
    public MapObject CommandCenter;
    /// <summary>
    /// Local offset of the carried model once it is parented under the first shot point.
    /// </summary>
    Vector3 _resourceObjOffset = new Vector3(0, 0.2f, 0.1f);

    public override void OnStateChanged()
    {
        // A bot keeps its carried model only while roaming or hurrying, so entering any other
        // state, such as working or dead, sends the model back to the pool before the base
        // handling runs.
        if (Bot && !(ObjState is RoamingState) && !(ObjState is HurryUpState))
        {
            ReturnCarryingResource();
        }
        base.OnStateChanged();       
    }

    void ReturnCarryingResource()
    {
        if (_carryingResource != null)
        {
            // The local position is reset before pooling so that a reused instance does not start
            // at this drone's offset; clearing both fields afterwards makes a second call do
            // nothing.
            _carryingResource.transform.localPosition = Vector3.zero;
            ObjectsPool.instance.disable_obj(_carryingResource, _carryingResourceCode, "1", ObjectPrefabType.Bubble);
            _carryingResourceCode = string.Empty;
            _carryingResource = null;
        }
    }

    /// <summary>
    /// Chooses the pool code from the resource type, takes an instance from the pool, and places it
    /// at _resourceObjOffset. In the bot path, ReadyToRoam returns any previous model before this
    /// runs, so only one model is held at a time.
    /// </summary>
    void RequestCarryingResource(ResourceType res)
    {
        if (GameObject == null || res == ResourceType.none)
            return;

        if (res == ResourceType.minerals)
        {
            _carryingResourceCode = "999981";
        }
        else if (res == ResourceType.uranium)
        {
            _carryingResourceCode = "999982";
        } else if (res == ResourceType.gold_ore)
        {
            _carryingResourceCode = "999983";
        }
        _carryingResource = ObjectsPool.instance.request_obj_instance(_carryingResourceCode, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Bubble);
        // Without shot points the instance keeps the parent the pool gave it, and the offset below
        // is applied in that space.
        if (ShotPoints != null && ShotPoints.Length > 0)
        {
            _carryingResource.transform.parent = ShotPoints[0];
        }
        _carryingResource.transform.localPosition = _resourceObjOffset;
    }

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Drone;
    }

    public override void Clear()
    {
        ReturnCarryingResource();
        base.Clear();
    }

    /// <summary>
    /// Returns null only when no target exists even after a random pick. Bot drones at ordinary
    /// targets get a random cell on the border of the target's rectangle. For example, with
    /// leftDown (10,10) and rightUp (13,12), the vertical-edge branch gives x as 10 or 13 and y as
    /// 10 or 11, because Unity's integer Random.Range excludes its upper bound. Int2 is a reference
    /// type here, which is why it can be null and UpdateRallyPosition can shift it in place.
    /// </summary>
    public override Int2 GetRallyPosition()
    {
        if (WorkingWithObject == null)
        {
            SetRandomObject();
        }

        if (WorkingWithObject != null)
        {
            Int2 rallyPosition = new Int2(WorkingWithObject.Position);
            if (WorkingWithObject is ShipBuilderMapObject)
            {
                rallyPosition = ShipBuilderMapObject.BuilderPosition;
            }
            else
            {
                // Bots skip the border scatter when the target is the command center under
                // construction, or when it is a research center, units lab, military base or
                // factory; those targets set the cell themselves below.
                if (Bot && (WorkingWithObject != CommandCenter || !(WorkingWithObject.ObjState is BuildingProcessState))
                    && !(WorkingWithObject is FactoryResearchCenter) && !(WorkingWithObject is UnitsLabBuilderMapObject) && !(WorkingWithObject is MilitaryBaseBuilderMapObject) && !(WorkingWithObject is FactoryBuilderMapObject))
                {
                    bool axis = (Random.Range(0, 2) == 0);
                    Int2 leftDown, rightUp;
                    MapObject.GetRect(rallyPosition, out leftDown, out rightUp, WorkingWithObject.Width, WorkingWithObject.Height, true);
                    int x, y;
                    if (axis)
                    {
                        x = (Random.Range(0, 2) == 0) ? leftDown.x : rightUp.x;
                        y = Random.Range(leftDown.y, rightUp.y);
                    }
                    else
                    {
                        y = (Random.Range(0, 2) == 0) ? leftDown.y : rightUp.y;
                        x = Random.Range(leftDown.x, rightUp.x);
                    }
                    rallyPosition.x = x;
                    rallyPosition.y = y;
                }
                else
                {
                    if (WorkingWithObject is FactoryBuilderMapObject)
                    {
                        // A factory target is swapped for its research center, so
                        // WorkingWithObject itself changes as a side effect of asking for a rally
                        // position.
                        WorkingWithObject = (WorkingWithObject as FactoryBuilderMapObject).ResearchCenter;
                        rallyPosition.x = WorkingWithObject.Position.x;
                        rallyPosition.y = WorkingWithObject.Position.y;
                    }
                    // The second argument asks the object to clamp the cell to walkable borders;
                    // it is true for bots and false for player drones at a research center or
                    // units lab.
                    WorkingWithObject.UpdateRallyPosition(rallyPosition, Bot || (!(WorkingWithObject is FactoryResearchCenter) && !(WorkingWithObject is UnitsLabBuilderMapObject)));
                }
            }           
            // Player drones at ordinary targets teleport only when they stand on an unwalkable
            // cell. At a research center or units lab, the object first adjusts the cell for the
            // drone, and the drone teleports whenever it is not already there.
            if (!Bot)
            {
                if (!(WorkingWithObject is FactoryResearchCenter) && !(WorkingWithObject is UnitsLabBuilderMapObject))
                {
                    if (Position != null && !MapView.IsInWalkableArea(Position.x, Position.y))
                    {
                        Teleport(rallyPosition);
                    }
                }
                else
                {
                    WorkingWithObject.UpdateRallyPositionForDrone(rallyPosition);
                    if (rallyPosition != Position)
                    {
                        Teleport(rallyPosition);
                    }
                }
            }
            return rallyPosition;
        }
        return null;
    }

    /// <summary>
    /// Plays the placement sound and effect at the destination, then moves the drone, syncs its
    /// model once and turns it toward its target.
    /// </summary>
    void Teleport(Int2 rallyPosition)
    {
        MapView.PlaySound2D(string.Format("{0}.{1}", "units", "placed"));
        ObjectsPool.instance.request_effect_instantiation("4000000", "1", rallyPosition.ToVector3_XZ(), Quaternion.identity, this.UnitIndex);
        Position = rallyPosition;
        SyncModelPositionWithPositionOnce();
        RotateDrone();
    }

    public override string GetAnimationForCurrentState()
    {
        string animationName = string.Empty;
        if (ObjState is RoamingState || ObjState is HurryUpState)
        {
            animationName = SelectRandomAnimation(MovementAnimationsList);
        }
        else if (ObjState is DroneIsInWorkingState || ObjState is BuilderSceneStoppedState)
        {
            animationName = SelectRandomAnimation(WorkingAnimationsList);
        }
        else
        {
            animationName = SelectRandomAnimation(IdleAnimationsList);
        }
        return animationName;
    }

    public override void EnableCurrentStateEffects()
    {
        // Working and stopped-scene states share the continuous work effects. A bot with consumers
        // shows none, so its carried model is the only visual cue.
        if (ObjState is DroneIsInWorkingState || ObjState is BuilderSceneStoppedState)
        {
            if (Bot && HasConsumingObjects())
            {
                return;
            }
            if (AttackTransformsContinuous != null)
            {
                for (int i = 0; i < AttackTransformsContinuous.Length; i++)
                {
                    EnableTransform(AttackTransformsContinuous[i]);
                }
            }
        }
        else if (ObjState is DeadState)
        {
            ApplyDestroyEffect();
            // Components are disabled only when a destroy effect was actually created.
            if (_destroyEffect != null)
            {
                DisableAllComponents();
            }
        }
    }

    public override void DisableCurrentStateEffects()
    {
        // This mirrors the enabling branch; in the bot-with-consumers case it disables transforms
        // that were never enabled.
        if (ObjState is DroneIsInWorkingState || ObjState is BuilderSceneStoppedState)
        {
            if (AttackTransformsContinuous != null)
            {
                for (int i = 0; i < AttackTransformsContinuous.Length; i++)
                {
                    DisableTransform(AttackTransformsContinuous[i]);
                }
            }
        }
    }

    public void SetObject(MapObject obj)
    {
        // A null object is ignored and leaves both Busy and the current target unchanged.
        if (obj != null)
        {
            Busy = true;
            WorkingWithObject = obj;
        }
    }

    public void SetRandomObject()
    {
        MapObject obj = null;

        if (MapObjects != null && MapObjects.Count > 0)
        {
            obj = MapObjects[Random.Range(0, MapObjects.Count)];
        }

        // Only a bot avoids a picked object that is under construction; it falls back to the
        // command center if one is set, otherwise to the filtered pick below.
        if (obj != null && obj.ObjState is BuildingProcessState && Bot)
        {
            if (CommandCenter != null)
            {
                WorkingWithObject = CommandCenter;
            } else
            {
                // Picks among the candidates not under construction; if there are none, the
                // target stays null.
                List<MapObject> ready = MapObjects.FindAll((MapObject o) => { return o == null || !(o.ObjState is BuildingProcessState); });
                WorkingWithObject = ready.Count > 0 ? ready[Random.Range(0, ready.Count)] : null;
            }
        }
        else
        {
            WorkingWithObject = obj;
        }
    }

    public override void ReadyToRoam(long time)
    {
        // A bot drops whatever it carried before choosing, because the next target decides whether
        // a new model is requested.
        if (Bot)
        {
            if (_carryingResource != null)
            {
                ReturnCarryingResource();
            }
            SelectStorageOrConsumingObject();
        }
        else
        {
            SetRandomObject();
        }
        // With no target the drone enters BuilderSceneStoppedState instead of roaming.
        if (WorkingWithObject == null)
        {
            SetState(new BuilderSceneStoppedState(this), false);
        } else
        {
            base.ReadyToRoam(time);
        }
    }

    /// <summary>
    /// Alternates a bot's trips between storages and consumers. If the current target is a storage
    /// and some consumer takes its resource, the drone picks up that resource and heads to such a
    /// consumer; otherwise it goes to another storage. Any other current target, such as a consumer
    /// just visited, leads to a storage pick. When consumers exist, all three storage lists must be
    /// non-null for the Contains checks.
    /// </summary>
    void SelectStorageOrConsumingObject()
    {
        if (HasConsumingObjects())
        {
            if (UraniumStorages.Contains(WorkingWithObject) || MineralStorages.Contains(WorkingWithObject) || GoldOreStorages.Contains(WorkingWithObject))
            {
                ResourceType res = ResourceType.none;
                if (WorkingWithObject != null)
                {
                    res = WorkingWithObject.GetStoringResource();
                    if (GetConsumers(res).Count > 0)
                    {
                        RequestCarryingResource(res);
                        SelectRandomConsumingObject(res);
                    }
                    else
                    {
                        SelectRandomStorage();
                    }
                } else
                {
                    RequestCarryingResource(res);
                    SelectRandomConsumingObject(res);
                }
            } else
            {
                SelectRandomStorage();
            }            
        } else
        {
            SetRandomObject();
        }
    }

    void SelectRandomConsumingObject(ResourceType res)
    {
        if (HasConsumingObjects())
        {
            // With no consumer for this resource, the model just requested is returned and the bot
            // falls back to a random object.
            List<ResourceObjectPair> cons = GetConsumers(res);
            if (cons.Count > 0)
            {
                WorkingWithObject = cons[Random.Range(0, cons.Count)].Obj;
            }
            else
            {
                ReturnCarryingResource();
                SetRandomObject();
            }
        }
        else
        {
            ReturnCarryingResource();
            SetRandomObject();
        }
    }

    /// <summary>
    /// Requires ResourceConsumingObjects to be non-null; callers check HasConsumingObjects first.
    /// </summary>
    List<ResourceObjectPair> GetConsumers(ResourceType res)
    {
        List<ResourceObjectPair> cons = ResourceConsumingObjects.FindAll((ResourceObjectPair o) => { return o.Resource == res; });
        return cons;
    }

    /// <summary>
    /// Picks a random consumer pair and then a random storage of that pair's resource, so resources
    /// with more consumer entries are chosen more often. For example, three mineral pairs and one
    /// uranium pair give a mineral storage with probability 3/4 when both storage lists are
    /// non-empty. An empty matching list falls back to a random object.
    /// </summary>
    void SelectRandomStorage()
    {
        if (HasConsumingObjects())
        {
            int resourceConsumerIndex = Random.Range(0, ResourceConsumingObjects.Count);
            ResourceObjectPair resourceConsumerType = ResourceConsumingObjects[resourceConsumerIndex];
            if (resourceConsumerType.Resource == ResourceType.minerals && MineralStorages.Count > 0)
            {
                WorkingWithObject = MineralStorages[Random.Range(0, MineralStorages.Count)];
            }
            else if (resourceConsumerType.Resource == ResourceType.uranium && UraniumStorages.Count > 0)
            {
                WorkingWithObject = UraniumStorages[Random.Range(0, UraniumStorages.Count)];
            } else if (resourceConsumerType.Resource == ResourceType.gold_ore && GoldOreStorages.Count > 0)
            {
                WorkingWithObject = GoldOreStorages[Random.Range(0, GoldOreStorages.Count)];
            }
            else
            {
                SetRandomObject();
            }
        } else
        {
            SetRandomObject();
        }
    }

    public bool HasConsumingObjects()
    {
        return ResourceConsumingObjects != null && ResourceConsumingObjects.Count > 0;
    }

    internal void RotateDrone()
    {
        if (WorkingWithObject != null)
        {
            // Faces the target's fixed position computed from its size, not its raw corner cell.
            RotateModel(MapObject.GetFixedPosition(WorkingWithObject.Position, WorkingWithObject.Width, WorkingWithObject.Height));
        }
    }
}
