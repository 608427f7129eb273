/// <summary>
/// Hero whose perk casting, perk effects and view-controller resets all go through the Kratos
/// helpers. It plays its "&lt;ClassId&gt;.deploy" sound as a 2D sound.
/// </summary>
public class RaynorHero : Hero
{
	public override void CastPerk()
	{
		this.CastPerkKratos(false, 0L);
	}

	protected override void PlayDeploySound()
	{
		MapView.PlaySound2D(string.Format("{0}.{1}", this.ClassId.ToString(), "deploy"));
	}

	public override void EnablePerkEffect(HeroPerk perk)
	{
		this.EnableKratosPerkEffect(perk);
	}

	public override void DisablePerkEffect(HeroPerk perk)
	{
		this.DisableKratosPerkEffect(perk);
	}

	private void TryInitViewController()
	{
		this.TryInitKratosController();
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		this.ResetKratosController();
	}

	protected override void ResetViewController()
	{
		this.ResetKratosController();
	}
}
