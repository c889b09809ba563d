/*
 * Declares the callback that EsseRegion raises after each change.
 */
namespace VisualEsse
{
	public delegate void EsseRegionChangedHandler(EsseRegion region);
}
