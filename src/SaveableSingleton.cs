using UnityEngine;
public abstract class SaveableSingleton<T>: SaveableBehaviour where T:SaveableBehaviour
{
	/// <summary>
	/// The only instance of this class
	/// </summary>
	private static T instance;
        public static T Instance {
		get{return instance;}
	}

	[SerializeField]
	protected bool dontDestroyOnLoad = true;

	protected override void Awake() {
		// A duplicate is destroyed here and skips base.Awake, so only the surviving instance runs
		// the base setup.
		if (InitSingleton(dontDestroyOnLoad)){ 
			base.Awake();
		}
	}

	protected virtual void OnApplicationQuit() {
	}

	private bool InitSingleton(bool dontDestroyOnLoad = true)
	{
		// if the instance var is set already, and it's not the same as this instance, destroy this instance.
		if(instance != null && instance != this)
		{
			// Destroy this game object and all components attached
			Destroy(gameObject);

			return false;
		}
		// Stores the T component on this object rather than this, so Instance stays typed as T.
		instance = GetComponent<T>();

		// Flag this object as don't destroy, if the object we are setting up as the instance is the topmost transform in the heirarchy
		if(dontDestroyOnLoad && transform.parent == null){
			// Only a root object can be kept across scene loads, so child instances are left to
			// unload with their scene.
			DontDestroyOnLoad(gameObject);
		}

		// setup the instance
		Init();
		return true;
	}
	
	/// <summary>
	/// This function is called when the instance is set up
	/// Put all the initializations you need here, as you would do in Awake
	/// </summary>
	protected virtual void Init()
	{
	}
}
