using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Jalrarex.Unity
{
  /// <summary>
  /// Singleton pattern base for MonoBehaviours.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class MonoBehaviourSingleton<T> : MonoBehaviour
    where T : MonoBehaviour
  {
    private static T _instance;

    private static object _lock = new object();

    // When Unity quits, it destroys objects in a random order.
    // In principle, a Singleton is only destroyed when application quits.
    // If any script calls Instance after it have been destroyed, 
    //   it will create a buggy ghost object that will stay on the Editor scene
    //   even after stopping playing the Application. Really bad!
    // So, this was made to be sure we're not creating that buggy ghost object.
    private static bool applicationIsQuitting = false;

    public bool dontDestroyOnLoad = true;

    /// <summary>
    /// Lookup order: existing scene object, then a prefab named by SingletonPrefabAttribute, then a
    /// new empty GameObject.
    /// </summary>
    public static T Instance
    {
      get
      {
        lock (_lock)
        {
          // Once the current instance has been destroyed this returns null until another instance
          // wakes, so quit-time calls do not create a lingering object.
          if (applicationIsQuitting)
          {
            Debug.LogWarning("[Singleton] Instance '" + typeof(T) +
              "' already destroyed on application quit." +
              " Won't create again - returning null.");

            return null;
          }

          if (_instance == null)
          {
            var objects = FindObjectsOfType<T>();

            if (objects.Length > 1)
            {
              Debug.LogError("[Singleton] Something went really wrong" +
                " - there should never be more than 1 singleton!" +
                " Reopenning the scene might fix it.");
            }

            // With duplicates present, the first found is used and the others are left alone.
            _instance = objects.FirstOrDefault();

            if (_instance == null)
            {
              // Check SingletonPrefabAttribute.

              var type = typeof(T);

              var prefabAttribute = (SingletonPrefabAttribute)Attribute.GetCustomAttribute(
                type, typeof(SingletonPrefabAttribute));

              if (prefabAttribute != null)
              {
                var prefab = Resources.Load<T>(prefabAttribute.Path);
                if (prefab != null)
                {
                  // Instantiate the prefab.

                  var newObject = GameObject.Instantiate(prefab.gameObject);
                  newObject.name = "(singleton) " + typeof(T);

                  _instance = newObject.GetComponent<T>();

                  Debug.Log("[Singleton] An instance of " + typeof(T) +
                    " is needed in the scene, so '" + newObject +
                    "' was loaded from the prefab.");
                }
                else
                {
                  Debug.LogError("[Singleton] Loading of the singleton from the prefab failed: " + prefabAttribute.Path);
                }
              }

              // Reached when there is no attribute or the prefab failed to load or lacks the
              // component.
              if (_instance == null)
              {
                // Instance not loaded yet. Create one.
                var singletonObject = new GameObject();
                singletonObject.name = "(singleton) " + typeof(T);
                // AddComponent runs Awake at once, so Awake finds this object and applies
                // dontDestroyOnLoad.
                _instance = singletonObject.AddComponent<T>();

                Debug.Log("[Singleton] An instance of " + typeof(T) +
                  " is needed in the scene, so '" + singletonObject +
                  "' was created with DontDestroyOnLoad.");
              }
            }
            else
            {
              Debug.Log("[Singleton] Using instance already created: " +
                _instance.gameObject.name);
            }
          }

          return _instance;
        }
      }
    }

    protected virtual void Awake()
    {
      lock (_lock)
      {
        // Caches the old instance if already created.

        var objects = FindObjectsOfType<T>();
        var firstInstance = _instance != null ? _instance : objects.FirstOrDefault();
        if (firstInstance != null)
        {
          _instance = firstInstance;

          if (firstInstance != this)
          {
            Debug.LogWarning("[Singleton] There is already an instance of " + typeof(T) +
              " created (" + firstInstance.name + "). Destroying new one.");

            Destroy(gameObject);

            return;
          }
        }

        if (dontDestroyOnLoad)
          GameObject.DontDestroyOnLoad(gameObject);

        // A new instance clears the flag set when an earlier one was destroyed, allowing Instance
        // to work again.
        applicationIsQuitting = false;

        // Runs only for the instance that is kept, never for a destroyed duplicate.
        SingletonAwake();
      }
    }

    protected virtual void SingletonAwake()
    {
      // Can be overridden in child classes.
      // Singleton awake function. Used to tell the Singleton that awake was successful, which means that
      // this singleton will actually be set as the instance.
    }

    protected virtual void OnDestroy()
    {
      lock (_lock)
      {
        // Destroying a duplicate leaves the kept instance and the quitting flag untouched.
        if (_instance == this)
        {
          _instance = null;
          applicationIsQuitting = true;
          OnSingletonDestroy();
        }
      }
    }

    protected virtual void OnSingletonDestroy()
    {
    }
  }

  /// <summary>
  /// Inherited, so subclasses of a marked class also load from its Resources path.
  /// </summary>
  [AttributeUsage(
    AttributeTargets.Class,
    AllowMultiple = false,
    Inherited = true)]
  public class SingletonPrefabAttribute : Attribute
  {
    private readonly string _path;

    public SingletonPrefabAttribute(string path)
    {
      if (string.IsNullOrEmpty(path))
        throw new ArgumentException("path is null or empty");

      _path = path;
    }

    public string Path
    {
      get { return _path; }
    }
  }
}
