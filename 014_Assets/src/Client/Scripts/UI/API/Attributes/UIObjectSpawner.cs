/*
 * Pools Unity UI objects. UIObjectPooler pre-instantiates a prefab under a container and hands
 * instances out from a stack, creating more on demand. UIObjectSpawner is a MonoBehaviour that
 * builds one such pool in Awake from serialized settings and exposes it through a static Instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DORVILIN.UI.Mono
{
    public class UIObjectPooler<T> where T : UnityEngine.Object
    {
        private readonly T _uiPrefab;
        private readonly int _initialSizePool;
        private readonly Transform _container;
        
        private readonly Stack<T> _poolObject;
        
        private bool NoMoreObject => _poolObject.Count <= 0;

        public UIObjectPooler(T prefab, int initSize, Transform container)
        {
            _uiPrefab = prefab;
            _initialSizePool = initSize;
            _container = container;
            
            // A negative initSize makes the Stack constructor throw, and zero creates nothing
            // until the first request.
            _poolObject = new Stack<T>(initSize);

            for (int index = 0; index < _initialSizePool; index++)
                SpawnObject();
        }

        private void SpawnObject()
        {
            var obj = UnityEngine.Object.Instantiate(_uiPrefab, Vector3.zero, Quaternion.identity, _container);
            _poolObject.Push(obj);
        }

        public T GetNextObject()
        {
            // The pool never runs dry: when the stack is empty, one fresh instance is created and
            // then popped straight away.
            if (NoMoreObject) SpawnObject();
            return _poolObject.Pop();
        }
        
        /// <summary>
        /// Pushes the object back as it is; nothing here resets or deactivates it.
        /// </summary>
        public void ReturnObject(T objToReturn)
            => _poolObject.Push(objToReturn);
    }
    
    public abstract class UIObjectSpawner<T> :  MonoBehaviour where T : UnityEngine.Object
    {
        /// <summary>
        /// Static members exist separately for each closed generic type, so each T has its own
        /// Instance, set by whichever spawner ran Awake last.
        /// </summary>
        public static UIObjectSpawner<T> Instance { get; protected set; }
        
        [SerializeField] private T uiPrefab;
        [SerializeField] private Canvas containerCanvas;
        [SerializeField] private int initialSize = 20;

        private UIObjectPooler<T> _uiObjectPooler;
        
        private void Awake()
        {
            Instance = this;
            _uiObjectPooler = new UIObjectPooler<T>(uiPrefab, initialSize, containerCanvas.transform);
        }
        
        /// <summary>
        /// Usable only after Awake has built the pool.
        /// </summary>
        public T GetNextObject() 
            => _uiObjectPooler.GetNextObject();

        public void ReturnObject(T objToReturn) 
            => _uiObjectPooler.ReturnObject(objToReturn);
    }
}
