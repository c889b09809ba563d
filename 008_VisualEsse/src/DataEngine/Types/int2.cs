namespace VisualEsse.DataEngine.Types
{
	public struct int2
	{
	}
}
