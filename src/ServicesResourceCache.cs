/*
 * Keeps Unity objects referenced from a list; Awake replaces the serialized list with an empty
 * one, Add rejects null, and Remove drops every entry equal to the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServicesResourceCache : MonoBehaviour 
{
	[SerializeField]
    private List<UnityEngine.Object> cachedObjects;
	
	
	public void Add(UnityEngine.Object obj)
	{
		if (obj == null)
		{
			throw new ArgumentNullException("obj");
		}
		
		cachedObjects.Add(obj);
	}
	
	public void Remove(UnityEngine.Object obj)
	{
        if (obj == null)
        {
            throw new ArgumentNullException("obj");
        }

        cachedObjects.RemoveAll(o => o == obj);
	}
	
	public void Clear()
	{
		cachedObjects.Clear();
	}
	
	private void Awake()
	{
		cachedObjects = new List<UnityEngine.Object>();
	}
}
