/// <summary>
/// Hero variant whose perk casting, perk effects and view controller handling call Atlas-specific
/// methods. Casting passes false and 0, the deploy sound is "&lt;ClassId&gt;.deploy", and the
/// controller is reset after the base instantiation.
/// </summary>
public class AtlasHero : Hero
{
	public AtlasHero()
	{
	}

	public override void CastPerk()
	{
		this.CastPerkAtlas(false, 0L);
	}

	protected override void PlayDeploySound()
	{
		MapView.PlaySound2D(string.Format("{0}.{1}", this.ClassId.ToString(), "deploy"));
	}

	public override void EnablePerkEffect(HeroPerk perk)
	{
		this.EnableAtlasPerkEffect(perk);
	}

	public override void DisablePerkEffect(HeroPerk perk)
	{
		this.DisableAtlasPerkEffect(perk);
	}

	private void TryInitViewController()
	{
		this.TryInitAtlasController();
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		this.ResetAtlasController();
	}

	protected override void ResetViewController()
	{
		this.ResetAtlasController();
	}
}
