/*
 * Concrete spawner that pools TextMeshProUGUI text objects.
 */
namespace DORVILIN.UI.Mono
{
    public sealed class UITextSpawner : UIObjectSpawner<TMPro.TextMeshProUGUI>
    {
        
    }
}
