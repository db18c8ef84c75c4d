using UnityEngine;

// Instance for NoPool
public class NoPoolInstance : MonoBehaviour {
    // public member variables

    // How many copies of game object to create on initialization.
    public int mInstanceCount = 0;

    // public member functions

    // Delegate for returning an instance to NoPool.
    public delegate void OnObjectString(NoPoolInstance inNoPoolInstance, string inKey);

    // Return a game object to NoPool.
    public void ReturnToPool() {
        if (HandleReturnToPool != null) HandleReturnToPool(this, mKey);
    }
    
  //===========================================================================

    // Event on a game object dispatched to Inactive List from Active List.
    public event OnObjectString HandleReturnToPool;
    
    // Key set by NoPool.cs.
    public string key {
        get { return mKey; }
        set { this.mKey = value; }
    }
    //===========================================================================

    // private member variables

    // Key value from NoPool.cs
    private string mKey;
}
