/// <summary>
/// Battle-time command center that holds settable mineral and uranium storage figures and reports
/// the CommandCenter type.
/// </summary>
public class CommandCenterBattleMapObject : BattleMapObject {

    public int MineralsMaxStored { get; set; }
    public int UraniumMaxStored { get; set; }
    public int MineralsStored { get; set; }
    public int UraniumStored { get; set; }
    
    public override MapObjectType GetObjectType() {
        return MapObjectType.CommandCenter;
    }

}
