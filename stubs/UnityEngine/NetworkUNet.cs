// Stand-in for the Unity engine: UNet's NetworkBehaviour (isClient, serialize hooks), NetworkWriter and NetworkReader.
namespace UnityEngine.Networking
{
public class NetworkBehaviour : MonoBehaviour
{
	// Unity sets it when the object is spawned on a client; here the host sets it.
	public bool isClient { get; set; }

	public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
	public virtual void OnDeserialize(NetworkReader reader, bool initialState) {}
}

public class NetworkWriter {}
public class NetworkReader {}
}
