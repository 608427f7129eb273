/// <summary>
/// One entry of LibModel's change log (TLog): the model path p1/p2/p3, the value before the first
/// change (v0) and the value that change set (v).
/// </summary>
public class LogValue
{
	public string p1;
	public string p2;
	public string p3;
	public int v0;
	public int v;

	public LogValue(string p1, string p2, string p3, int v0, int v)
	{
		this.p1 = p1;
		this.p2 = p2;
		this.p3 = p3;
		this.v0 = v0;
		this.v = v;
	}
}
