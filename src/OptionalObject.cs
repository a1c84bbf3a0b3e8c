/*
 * Decides in Awake whether a decorative object stays, based on the Singleton.Quality flag for its
 * ObjectType category.
 */
using UnityEngine;

/// <summary>
/// It is used for objects that it makes sense to destroy depending on quality settings 
/// </summary>
public class OptionalObject : MonoBehaviour
{
    public enum Type
    {
        VOLUME_LIGHT,
        GARBAGE,
        MISC_OBJECTS,
        BLOOD_SPLASH,
    }
    
    public Type ObjectType;
    
	void Awake()
	{
	    // Starts true, so an ObjectType outside the four cases keeps the object; despite the name,
	    // true here means the quality flag allows the object.
	    bool destroy = true;
	    switch (ObjectType)
	    {
	        case Type.VOLUME_LIGHT:
		        destroy = Singleton.Quality.VolumeLightOnScene;
	            break;
	        case Type.GARBAGE:
	            destroy = Singleton.Quality.GarbageOnScene;
	            break;
	        case Type.MISC_OBJECTS:
	            destroy = Singleton.Quality.MiscObjectsOnScene;
	            break;
	        case Type.BLOOD_SPLASH:
	            destroy = Singleton.Quality.BloodSplashesOnScene;
	            break;
	    }
        
	    if (destroy)
	    {
		    // Removes only this component, so the GameObject stays; the else branch destroys the
		    // whole GameObject.
		    Destroy(this);
	    }
        else
        {
            Destroy(gameObject);
        }
	}
}
