/*
 * Controller selector that SLSaveLogin casts straight to TWR_uc, so each value must equal its
 * native counterpart.
 */
namespace JalleRel.IO.Spf
{
	public enum SpfController
	{
		Kb			= 0,
		Strg			= 1,
		Ens			= 2,
		Hss1		= 4,
        Hss2        = 5,
        Hss3        = 6,
        Pssb        = 7
	}
}
