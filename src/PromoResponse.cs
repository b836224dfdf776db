/// <summary>
/// The server's answer to a promo request: the promos (p) and the sku the player is forced onto
/// for testing, if any (forcePromo).
/// </summary>
public class PromoResponse
{
	public PromoInfo[] p;
	public string forcePromo;

	public PromoResponse() {}
}
