/*
 * Three reuse caches for scene objects, created in Awake and parked under this object's transform.
 * PrefabsCache keeps a bounded stack of inactive copies for each prefab and maps every handed-out
 * copy back to its stack, so Destroy can return it there. ResourcesCache remembers the prefab
 * loaded for each Resources path. StringKeyCache keeps one live object per key and hides it on
 * Release.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectsCache : MonoBehaviourAndLog
{
    public class PrefabsCache
    {
		/// <summary>
		/// Bounded stack: Push refuses objects once the count reaches the size given at
		/// construction.
		/// </summary>
		class Pool
		{
			Stack<GameObject> _stack;
			int				  _size;

			public Pool(int size)
			{
				_stack = new Stack<GameObject>( size );
				_size  = size;
			}

			public bool IsEmpty() { return _stack.Count == 0; }

			public GameObject Pop()
			{
				if ( IsEmpty() ) return null;
				return _stack.Pop();
			}

			public bool Push( GameObject go )
			{
				if ( _stack.Count >= _size ) return false;
				_stack.Push(go);
				return true;
			}
		}

        Transform                            _vault;

		/// <summary>
		/// Pools by source prefab, and pools by handed-out instance; an instance stays in the
		/// second map only while it is in use.
		/// </summary>
		Dictionary<GameObject, Pool>         _pools           = new Dictionary<GameObject, Pool>();
		Dictionary<GameObject, Pool>         _instancePoolMap = new Dictionary<GameObject, Pool>();

        public PrefabsCache(Transform vault)
        {
            _vault = vault;
        }

		/// <summary>
		/// Fills a pool by creating count copies and then returning them. Example: with count 5 and
		/// poolSize 3, three copies stay pooled and two are destroyed. The pool size is fixed by
		/// whichever call first creates the pool for that prefab.
		/// </summary>
		public void PreLoad( GameObject prefab, int poolSize, int count )
		{
			GameObject[] gameObjects = new GameObject[count];

			for( int i = 0; i < count; i++ ) gameObjects[i] = Instantiate( prefab, poolSize);
			
			for( int i = 0; i < count; i++ ) Destroy( gameObjects[i] );
		}

        /// <summary>
        /// A reused copy is reactivated and sent "Start" so its setup runs again; a new copy is
        /// created only when the pool is empty.
        /// </summary>
        public GameObject Instantiate( GameObject prefab, int poolSize )
        {
			Pool pool = null;

			_pools.TryGetValue( prefab, out pool );

			if ( pool == null )
			{
				pool = new Pool(poolSize);

				_pools.Add( prefab, pool );
			}

			GameObject go = pool.Pop();

			if ( go == null )
			{
	            go = GameObject.Instantiate( prefab ) as GameObject;
			}
			else
			{
				go.SetActiveRecursively( true );
				go.SendMessage( "Start", SendMessageOptions.DontRequireReceiver );
			}

            go.transform.parent = null;

			_instancePoolMap.Add( go, pool);

            return go;
        }

        /// <summary>
        /// Only accepts objects handed out by Instantiate; any other object makes the dictionary
        /// lookup throw. Objects that do not fit in the pool are destroyed, and the rest are
        /// deactivated under the vault.
        /// </summary>
        public void Destroy( GameObject go )
        {
            Pool pool = _instancePoolMap[go];

            _instancePoolMap.Remove( go );

			if ( !pool.Push(go) )
			{
				GameObject.Destroy( go );
				return;
			}

			go.transform.parent = _vault;
			go.SetActiveRecursively( false );
        }

        /// <summary>
        /// Destroys only the pooled, inactive copies; objects currently in use keep their entries
        /// in _instancePoolMap.
        /// </summary>
        public void Clear()
        {
			foreach ( Pool pool in _pools.Values )
			{
				while( !pool.IsEmpty() )
				{
					GameObject go = pool.Pop(); 

					if ( go != null ) GameObject.Destroy( go );
				}
			}

            _pools.Clear();
        }
    }

    public class ResourcesCache
    {
        Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>();

        public ResourcesCache()
        {
        }

        public GameObject Create( string name )
        {
            return GameObject.Instantiate( Load(name) ) as GameObject;
        }

        /// <summary>
        /// A null from Resources.Load is stored too, but the null check makes the next call try
        /// loading again.
        /// </summary>
        public GameObject Load( string name )
        {
            GameObject result = null;

            _cache.TryGetValue( name, out result );

            if ( result == null )
            {
                result = Resources.Load(name) as GameObject;

                _cache[ name ] = result;
            }

            return result;
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }

    public class StringKeyCache
    {
        Transform                      _vault;

        Dictionary<string, GameObject> _objectCache = new Dictionary<string, GameObject>();

        public StringKeyCache(Transform vault)
        {
            _vault = vault;
        }

        /// <summary>
        /// One object per key: the first call builds it from path, trying the second
        /// CreateGameObject form if the first returns null, and later calls reactivate the same
        /// object.
        /// </summary>
        public GameObject Load( string key, string path )
        {
            GameObject go = null;

            _objectCache.TryGetValue( key, out go );

            if ( go == null )
            {
                go = Util.CreateGameObject( path );

                if ( go == null ) go = Util.CreateGameObject( path, false );

                _objectCache[ key ] = go;
            }

            go.SetActiveRecursively( true );

            return go;
        }

        /// <summary>
        /// Parks the object at the vault's origin and deactivates it, keeping it cached for the
        /// next Load; unknown keys are ignored.
        /// </summary>
        public void Release( string key )
        {
            GameObject go = null;

            _objectCache.TryGetValue( key, out go );

            if ( go != null )
            {
                go.transform.parent = _vault;
                go.transform.localPosition = Vector3.zero;
                go.SetActiveRecursively( false );
            }
        }

        public void Clear()
        {
            foreach ( GameObject go in _objectCache.Values )
            {
                if ( go != null ) GameObject.Destroy( go );
            }

            _objectCache.Clear();
        }
    }

    StringKeyCache _stringsCache = null;
    PrefabsCache  _prefabsCache  = null;
    ResourcesCache _resourcesCache = null;

    public StringKeyCache PerStringCache
    {
        get { return _stringsCache; }
    }

    public PrefabsCache PerPrefabCache
    {
        get { return _prefabsCache; }
    }

    public ResourcesCache PerResourceCache
    {
        get { return _resourcesCache; }
    }

	private void Awake()
	{
		LogTo("Other.GameObjectsPool");

        _stringsCache   = new StringKeyCache(transform);
		_prefabsCache   = new PrefabsCache( transform );
        _resourcesCache = new ResourcesCache();

        // Moves the cache root far from the origin so parked objects sit out of the playing area.
        transform.position = new Vector3( 1000f, 0f, 1000f );
	}
}
