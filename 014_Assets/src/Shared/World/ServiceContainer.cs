using UnityEngine;

public class ServiceContainer : MonoBehaviour
{
    [SerializeField] private bool _isGlobal;

    private void Awake()
    {
        // Сделать объект вместе со всеми детьми глобальным если помечен.
        if (_isGlobal)
            DontDestroyOnLoad(gameObject);

        // This runs once in Awake, so children added later are never registered. Grandchildren are
        // not scanned.
        RegisterDirectChildren();
    }

    private void RegisterDirectChildren()
    {
        // Итерация только по детям первого уровня.
        foreach (Transform child in transform)
        {
            // Все IServiceEntry из текущего ребёнка (и его наследников-компонентов).
            var entries = child.GetComponents<IServiceEntry>();

            foreach (var entry in entries)
            {
                if (_isGlobal)
                    ServiceLocator.RegisterGlobal(entry);
                else
                    ServiceLocator.RegisterLocal(entry);
            }
        }
    }
}
