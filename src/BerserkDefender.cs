/// <summary>
/// Defender version: offsets beyond the squared radius escape the splash, and a null radius lets
/// none escape.
/// </summary>
public class BerserkDefender : UnitTargeted {
		protected override bool CheckIfSplashDoesntReachCoord(int x, int y) {
			return _squareRadius != null && _squareRadius < x * x + y * y;
		}
}
