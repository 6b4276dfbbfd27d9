/*
 * Gives localized primary text, secondary text and OK text for each entry error type.
 */
using UnityEngine.Localization;

public interface IEnterErrorLocalizationService
{
    LocalizedString GetPrimary(DORVILIN.Relay.Bootstrap.EnterErrorType type);
    LocalizedString GetSecondary(DORVILIN.Relay.Bootstrap.EnterErrorType type);
    LocalizedString GetOk(DORVILIN.Relay.Bootstrap.EnterErrorType type);
}
