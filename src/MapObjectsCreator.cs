/// <summary>
/// Maps a class name string to a new instance of that exact type through a switch using each type's
/// parameterless constructor. Names match case-sensitively and must equal the type name as written.
/// Any name not listed, including null, matches no case and returns null, so callers must check the
/// result. Each call returns a fresh object. A new map object type can only be created through this
/// method after a case for it is added here.
/// </summary>
public static class MapObjectsCreator
{
    public static MapObject Create(string className)
    {
        MapObject result = null;

        switch (className)
        {
            case "AirSpotPerk":
                result = new AirSpotPerk();
                break;

            case "AirStrikePerk":
                result = new AirStrikePerk();
                break;

            case "AreaHealingPerk":
                result = new AreaHealingPerk();
                break;

            case "Asteroid":
                result = new Asteroid();
                break;

            case "AtlasHero":
                result = new AtlasHero();
                break;

            case "AttackerBattleMapObject":
                result = new AttackerBattleMapObject();
                break;

            case "BattleMapObject":
                result = new BattleMapObject();
                break;

            case "Berserk":
                result = new Berserk();
                break;

            case "BerserkDefender":
                result = new BerserkDefender();
                break;

            case "BombBattleMapObject":
                result = new BombBattleMapObject();
                break;

            case "BuilderMapObject":
                result = new BuilderMapObject();
                break;

            case "CommandCenterBattleMapObject":
                result = new CommandCenterBattleMapObject();
                break;

            case "CommandCenterBuilderMapObject":
                result = new CommandCenterBuilderMapObject();
                break;

            case "ControlPerk":
                result = new ControlPerk();
                break;

            case "Decor":
                result = new Decor();
                break;

            case "DefencePerk":
                result = new DefencePerk();
                break;

            case "Dragonfly":
                result = new Dragonfly();
                break;

            case "DragonflyDefender":
                result = new DragonflyDefender();
                break;

            case "DronBayBattleMapObject":
                result = new DronBayBattleMapObject();
                break;

            case "DronBayBuilderMapObject":
                result = new DronBayBuilderMapObject();
                break;

            case "Drone":
                result = new Drone();
                break;

            case "FactoryBuilderMapObject":
                result = new FactoryBuilderMapObject();
                break;

            case "FactoryResearchCenter":
                result = new FactoryResearchCenter();
                break;

            case "FreezeBombPerk":
                result = new FreezeBombPerk();
                break;

            case "FriendlySplashPerk":
                result = new FriendlySplashPerk();
                break;

            case "Gatling":
                result = new Gatling();
                break;

            case "Healer":
                result = new Healer();
                break;

            case "HealerDefender":
                result = new HealerDefender();
                break;

            case "Hercules":
                result = new Hercules();
                break;

            case "HerculesDefender":
                result = new HerculesDefender();
                break;

            case "Hero":
                result = new Hero();
                break;

            case "HeroDefender":
                result = new HeroDefender();
                break;

            case "HeroPerk":
                result = new HeroPerk();
                break;

            case "HeroplaceBattleMapObject":
                result = new HeroplaceBattleMapObject();
                break;

            case "HeroplaceBuilderMapObject":
                result = new HeroplaceBuilderMapObject();
                break;

            case "IonCannon":
                result = new IonCannon();
                break;

            case "LaboratoryBuilderMapObject":
                result = new LaboratoryBuilderMapObject();
                break;

            case "MapObject":
                result = new MapObject();
                break;

            case "MapSensingPerk":
                result = new MapSensingPerk();
                break;

            case "Maverick":
                result = new Maverick();
                break;

            case "MaverickDefender":
                result = new MaverickDefender();
                break;

            case "MilitaryBaseBuilderMapObject":
                result = new MilitaryBaseBuilderMapObject();
                break;

            case "MineBattleMapObject":
                result = new MineBattleMapObject();
                break;

            case "MineBuilderMapObject":
                result = new MineBuilderMapObject();
                break;

            case "Obstacle":
                result = new Obstacle();
                break;

            case "Perk":
                result = new Perk();
                break;

            case "PirateCommandCenter":
                result = new PirateCommandCenter();
                break;

            case "PrismaticRay":
                result = new PrismaticRay();
                break;

            case "RagePerk":
                result = new RagePerk();
                break;

            case "RaynorHero":
                result = new RaynorHero();
                break;

            case "ResourceBattleMapObject":
                result = new ResourceBattleMapObject();
                break;

            case "Seeres":
                result = new Seeres();
                break;

            case "SeeresDefender":
                result = new SeeresDefender();
                break;

            case "SentryCannon":
                result = new SentryCannon();
                break;

            case "ShipBuilderMapObject":
                result = new ShipBuilderMapObject();
                break;

            case "SquadBattleMapObject":
                result = new SquadBattleMapObject();
                break;

            case "SquadBuilderMapObject":
                result = new SquadBuilderMapObject();
                break;

            case "Statue":
                result = new Statue();
                break;

            case "StimpackPerk":
                result = new StimpackPerk();
                break;

            case "StorageBattleMapObject":
                result = new StorageBattleMapObject();
                break;

            case "StorageBuilderMapObject":
                result = new StorageBuilderMapObject();
                break;

            case "TechLabBattleMapObject":
                result = new TechLabBattleMapObject();
                break;

            case "TechLabBuilderMapObject":
                result = new TechLabBuilderMapObject();
                break;

            case "TowerWithLimitedShots":
                result = new TowerWithLimitedShots();
                break;

            case "TrapWithUnitsBattleMapObject":
                result = new TrapWithUnitsBattleMapObject();
                break;

            case "Unit":
                result = new Unit();
                break;

            case "UnitsLabBuilderMapObject":
                result = new UnitsLabBuilderMapObject();
                break;

            case "UnitTargeted":
                result = new UnitTargeted();
                break;

            case "WallMapObject":
                result = new WallMapObject();
                break;
        }

        return result;
    }
}
