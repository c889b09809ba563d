/*
 * Defines the lifecycle states an object exposes through a settable State property, plus
 * interfaces that add asynchronous initialization and, on top of it, asynchronous update.
 */
namespace VisualEsse
{
	public enum ObjectState
	{
		NotInitialized = 0,
		InitializationPending,
		Initializing,
		Initialized,
		UpdatePending,
		Updating,
		Updated,
		Disposing,
		Disposed
	}

	public interface IStateObject
	{
		ObjectState State
		{
			get;
			set;
		}
	}

	public interface IAsyncInitializable : IStateObject
	{
		void AsyncInitialize();
	}

	public interface IAsyncUpdatable : IAsyncInitializable
	{
		void AsyncUpdate();
	}
}
