/// <summary>
/// The diameter spans the buff range on each side plus the centre cell, so a range of 3 gives 7.
/// </summary>
public class DronBayBuilderMapObject : BuilderMapObject {
    public override float GetMaxDiameter() {
        return DroneBayBuffRange*2 + 1;
    }

    public override float GetMinDiameter() {
        return 0;
    }
}
