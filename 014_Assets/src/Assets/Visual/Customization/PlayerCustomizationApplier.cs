/*
 * Drives per-player emote and position-pointer visuals from text messages, forwards conference
 * status messages to the player name list, and tints the player's renderers with a customization
 * colour. MessageGot parses each message and routes it to ShowEmote, ShowPositionMarker or
 * HandleConferenceMessage. Emotes and the pointer each run in one tracked coroutine, and starting
 * either one cancels or fades out the other. While an emote shows, listed objects are hidden and
 * marker objects shown, with their earlier active states kept in _prevActiveStates and restored
 * when the emote ends or is cancelled.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCustomizationApplier : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private Canvas _canvasEmote;
    [SerializeField] private Image _emoteImage;
    [SerializeField] private GameObject _positionPointer;
    [SerializeField] private Renderer _pointerRenderer;

    [Header("Sprites")]
    [SerializeField] private Sprite _happySprite;
    [SerializeField] private Sprite _sadSprite;
    [SerializeField] private Sprite _surprisedSprite;
    [SerializeField] private Sprite _angrySprite;
    [SerializeField] private Sprite _phoneSprite;

    [Header("Optional: Objects to disable while emote is shown")]
    [SerializeField] private List<GameObject> _objectsToDisableOnEmote = new List<GameObject>();

    [SerializeField] private List<GameObject> _happyMarkerGOs = new List<GameObject>();
    [SerializeField] private List<GameObject> _sadMarkerGOs = new List<GameObject>();
    [SerializeField] private List<GameObject> _surprisedMarkerGOs = new List<GameObject>();
    [SerializeField] private List<GameObject> _angryMarkerGOs = new List<GameObject>();
    [SerializeField] private List<GameObject> _phoneMarkerGOs = new List<GameObject>();
    /// <summary>
    /// Renderers tinted by ApplyColor; the loop there has no null check, so every entry must be
    /// assigned.
    /// </summary>
    [SerializeField] private Renderer[] _renderers;

    /// <summary>
    /// One reused property block, so ApplyColor sets per-renderer colour overrides without changing
    /// the renderers' shared materials.
    /// </summary>
    MaterialPropertyBlock _mpb;
    /// <summary>
    /// Handles of the running emote and pointer sequences; a non-null handle is stopped before a
    /// new sequence of that kind starts.
    /// </summary>
    Coroutine _emoteCoroutine, _positionCoroutine;
    CanvasGroup _emoteGroup;
    Camera _camera;

    /// <summary>
    /// X component of the pointer's authored scale, read once in Awake; Update uses it as the
    /// centre of its distance-based clamp.
    /// </summary>
    private float _basePointerScale;
    /// <summary>
    /// Marker list picked by ShowEmote and switched on by HandleEmote; null while no emote is
    /// active.
    /// </summary>
    List<GameObject> _currentMarkerGOs;
    PlayerNameList _playerNameListInstance;

    [Header("Timings")]
    [SerializeField] private float _emoteTimeout = 3f;
    [SerializeField] private float _positionTimeout = 5f;
    [SerializeField] private float _fadeDuration = 0.25f;

    /// <summary>
    /// Active state each object had before the current emote changed it, recorded once per object
    /// so the original survives being set more than once.
    /// </summary>
    private readonly Dictionary<GameObject, bool> _prevActiveStates = new Dictionary<GameObject, bool>();


    /// <summary>
    /// Puts both visuals into a hidden start state. A CanvasGroup is added if missing because
    /// FadeCanvas drives its alpha, and overrideSorting with order 100 draws the emote canvas above
    /// canvases with a lower sorting order.
    /// </summary>
    void Awake()
    {
        _playerNameListInstance = PlayerNameList.Instance;
        _mpb = new MaterialPropertyBlock();

        if (_canvasEmote != null)
        {
            _emoteGroup = _canvasEmote.GetComponent<CanvasGroup>();
            if (_emoteGroup == null)
            {
                _emoteGroup = _canvasEmote.gameObject.AddComponent<CanvasGroup>();
            }

            _canvasEmote.gameObject.SetActive(false);

            _canvasEmote.overrideSorting = true;
            _canvasEmote.sortingOrder = 100;
        }

        if (_positionPointer != null)
        {
            _basePointerScale = _positionPointer.transform.localScale.x;
            _positionPointer.SetActive(false);
        }

        // Camera.main can still be null here; LateUpdate keeps retrying until a camera exists.
        _camera = Camera.main;
    }

    /// <summary>
    /// Billboards the emote canvas by copying the camera's forward and up vectors, so it faces the
    /// same way as the camera rather than pointing at its position; running in LateUpdate applies
    /// this after every Update of the frame.
    /// </summary>
    void LateUpdate()
    {
        if (_camera == null)
        {
            _camera = Camera.main;
        }

        if (_camera == null)
        {
            return;
        }

        if (_canvasEmote != null && _canvasEmote.gameObject.activeSelf)
        {
            Vector3 dir = _camera.transform.forward;

            Vector3 up = _camera.transform.up;

            _canvasEmote.transform.rotation = Quaternion.LookRotation(dir, up);
        }
    }

    void Update()
    {
        if (_camera != null && _positionPointer != null && _positionPointer.activeSelf)
        {
            float distance = Vector3.Distance(_camera.transform.position, _positionPointer.transform.position);

            // Scale grows 0.05 per unit of distance, clamped between half and 2.5 times the base.
            // With base 1: distance 20 gives 1.0, distance 100 gives 5 and is cut to 2.5, distance
            // 4 gives 0.2 and is raised to 0.5.
            float scaleMultiplier = Mathf.Clamp(distance * 0.05f, _basePointerScale * 0.5f, _basePointerScale * 2.5f);

            // The same value is applied to all three axes, so a non-uniform authored scale becomes
            // uniform.
            _positionPointer.transform.localScale = Vector3.one * scaleMultiplier;
        }
    }

        /// <summary>
        /// Checks prefixes in order and returns on the first match; text matching none is ignored.
        /// For example "EMOTE:happy" calls ShowEmote("happy").
        /// </summary>
        public void MessageGot(FixedString128Bytes text)
    {
        string msg = text.ToString();

        if (msg.StartsWith("EMOTE:"))
        {
            string emoteName = msg.Substring("EMOTE:".Length);
            ShowEmote(emoteName);
            return;
        }

        if (msg == "SHOWPOS")
        {
            ShowPositionMarker();
            return;
        }

        if (msg.StartsWith("CONF_"))
        {
            HandleConferenceMessage(msg);
            return;
        }
    }

    /// <summary>
    /// Expects colon-separated "TYPE:userId[:value]"; fewer than two parts or an unknown type does
    /// nothing. For example "CONF_MIC:42:1" sets mic state 1 for user "42". A user id containing a
    /// colon is cut at that colon.
    /// </summary>
    private void HandleConferenceMessage(string msg)
    {
        var parts = msg.Split(':');
        if (parts.Length < 2) return;

        var type = parts[0];
        string userId = parts[1];

        switch (type)
        {
            case "CONF_MIC":
                {
                    // A missing or non-integer state leaves the user unchanged; any integer is
                    // passed through as is.
                    if (parts.Length >= 3 && int.TryParse(parts[2], out int micState))
                    {
                        _playerNameListInstance?.SetUserMicState(userId, micState);
                    }

                    break;
                }
            case "CONF_CAM":
                {
                    // Only the value 1 means camera on; every other integer means off.
                    if (parts.Length >= 3 && int.TryParse(parts[2], out int camState))
                    {
                        _playerNameListInstance?.SetUserCamState(userId, camState == 1);
                    }

                    break;
                }
            case "CONF_SPEAK":
                {
                    // Speaking is sent to the name list as mic state 2.
                    _playerNameListInstance?.SetUserMicState(userId, 2);
                    break;
                }
            case "CONF_JOIN":
                {
                    _playerNameListInstance?.OnUserConferenceEnter(userId);
                    break;
                }
            case "CONF_LEFT":
                {
                    _playerNameListInstance?.OnUserConferenceExit(userId);
                    break;
                }
        }
    }

    /// <summary>
    /// Fades out a visible pointer, cancels any running emote and restores what it hid, then picks
    /// sprite and markers by name. An unknown name leaves the sprite null and returns after the
    /// reset, so it only clears the current emote.
    /// </summary>
    void ShowEmote(string emoteName)
    {
        if (_canvasEmote == null || _emoteImage == null) return;

        if (_positionPointer != null && _positionPointer.activeSelf)
        {
            if (_positionCoroutine != null) StopCoroutine(_positionCoroutine);
            // FadeOutObject deactivates the pointer when done; storing the handle lets a later
            // ShowPositionMarker stop this fade.
            _positionCoroutine = StartCoroutine(FadeOutObject(_positionPointer, _fadeDuration));
        }

        StopEmoteAndResetVisuals();

        _currentMarkerGOs = null;

        _emoteImage.sprite = null;

        switch (emoteName)
        {
            case "happy":
                _emoteImage.sprite = _happySprite;
                _currentMarkerGOs = _happyMarkerGOs;
                break;
            case "sad":
                _emoteImage.sprite = _sadSprite;
                _currentMarkerGOs = _sadMarkerGOs;
                break;
            case "angry":
                _emoteImage.sprite = _angrySprite;
                _currentMarkerGOs = _angryMarkerGOs;
                break;
            case "surprised":
                _emoteImage.sprite = _surprisedSprite;
                _currentMarkerGOs = _surprisedMarkerGOs;
                break;
            case "phone":
                _emoteImage.sprite = _phoneSprite;
                _currentMarkerGOs = _phoneMarkerGOs;
                break;
        }

        if (_emoteImage.sprite == null) return;
        if (_emoteCoroutine != null) StopCoroutine(_emoteCoroutine);
        _emoteCoroutine = StartCoroutine(HandleEmote());
    }

    /// <summary>
    /// Runs one emote: hide listed objects, show markers, fade in, hold for _emoteTimeout, fade
    /// out, restore. With the defaults it lasts about 0.25 + 3 + 0.25 = 3.5 seconds, plus frame
    /// rounding.
    /// </summary>
    System.Collections.IEnumerator HandleEmote()
    {
        _prevActiveStates.Clear();

        // The hide list is recorded first, so an object in both lists is shown during the emote
        // but still goes back to its pre-emote state afterwards.
        CaptureAndSetActive(_objectsToDisableOnEmote, false);

        CaptureAndSetActive(_currentMarkerGOs, true);

        _canvasEmote.gameObject.SetActive(true);

        yield return FadeCanvas(_emoteGroup, 0f, 1f, _fadeDuration);
        yield return new WaitForSeconds(_emoteTimeout);
        yield return FadeCanvas(_emoteGroup, 1f, 0f, _fadeDuration);

        _canvasEmote.gameObject.SetActive(false);

        RestorePrevActiveStates();

        _emoteCoroutine = null;
        _currentMarkerGOs = null;
    }

    /// <summary>
    /// Cancels a visible emote, restoring what it hid, and restarts the pointer sequence, so
    /// repeated SHOWPOS messages restart the timer instead of stacking.
    /// </summary>
    void ShowPositionMarker()
    {
        if (_positionPointer == null)
        {
            return;
        }

        if (_canvasEmote != null && _canvasEmote.gameObject.activeSelf)
        {
            StopEmoteAndResetVisuals();
        }

        if (_positionCoroutine != null) StopCoroutine(_positionCoroutine);
        _positionCoroutine = StartCoroutine(HandlePosition());
    }

    /// <summary>
    /// Fades the pointer's material alpha from 0 to 1, holds for _positionTimeout, then fades it
    /// out from the alpha it reached; FadeOutObject already deactivates it, and the SetActive below
    /// repeats that.
    /// </summary>
    System.Collections.IEnumerator HandlePosition()
    {
        _positionPointer.SetActive(true);

        yield return FadeObject(_positionPointer, 0f, 1f, _fadeDuration);
        yield return new WaitForSeconds(_positionTimeout);
        yield return FadeOutObject(_positionPointer, _fadeDuration);

        _positionPointer.SetActive(false);
        _positionCoroutine = null;
    }

    /// <summary>
    /// Moves alpha linearly using frame time. Mathf.Lerp clamps t/duration at 1, so overshoot on
    /// the last frame is harmless, and the final line sets the exact target. A duration of zero or
    /// less skips the loop and jumps straight to the end value.
    /// </summary>
    System.Collections.IEnumerator FadeCanvas(CanvasGroup group, float from, float to, float duration)
    {
        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            group.alpha = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        group.alpha = to;
    }

    /// <summary>
    /// Fades _pointerRenderer's material alpha, keeping its RGB, rather than anything on obj.
    /// Without that renderer it ends at once and leaves alpha unchanged.
    /// </summary>
    System.Collections.IEnumerator FadeObject(GameObject obj, float from, float to, float duration)
    {
        if (_pointerRenderer == null)
        {
            yield break;
        }

        float t = 0f;
        Color c = _pointerRenderer.material.color;
        while (t < duration)
        {
            t += Time.deltaTime;
            c.a = Mathf.Lerp(from, to, t / duration);
            _pointerRenderer.material.color = c;
            yield return null;
        }
        c.a = to;
        _pointerRenderer.material.color = c;
    }

    /// <summary>
    /// Starts from the current alpha so an interrupted fade carries on down to 0, then deactivates
    /// obj. For example, from alpha 0.6 over 0.25 s the alpha is 0.3 after 0.125 s. If
    /// _pointerRenderer is null it returns before deactivating obj.
    /// </summary>
    System.Collections.IEnumerator FadeOutObject(GameObject obj, float duration)
    {
        if (_pointerRenderer == null)
        {
            yield break;
        }

        float t = 0f;

        Color c = _pointerRenderer.material.color;

        float startAlpha = c.a;

        while (t < duration)
        {
            t += Time.deltaTime;

            c.a = Mathf.Lerp(startAlpha, 0f, t / duration);

            _pointerRenderer.material.color = c;

            yield return null;
        }

        c.a = 0f;

        _pointerRenderer.material.color = c;

        obj.SetActive(false);
    }

    /// <summary>
    /// Cancels an emote at any stage. Stopping the coroutine skips its own cleanup, so this hides
    /// the canvas, zeroes the group alpha and restores the recorded states itself.
    /// </summary>
    void StopEmoteAndResetVisuals()
    {
        if (_emoteCoroutine != null)
        {
            StopCoroutine(_emoteCoroutine);
            _emoteCoroutine = null;
        }

        if (_canvasEmote != null)
        {
            _canvasEmote.gameObject.SetActive(false);

            if (_emoteGroup != null)
            {
                _emoteGroup.alpha = 0f;
            }
        }

        RestorePrevActiveStates();

        _currentMarkerGOs = null;
    }

    /// <summary>
    /// Records an object's state only the first time it is seen, so later calls cannot overwrite
    /// the pre-emote value; null lists and null entries are skipped.
    /// </summary>
    void CaptureAndSetActive(List<GameObject> gos, bool active)
    {
        if (gos == null)
        {
            return;
        }

        for (int i = 0; i < gos.Count; i++)
        {
            GameObject go = gos[i];

            if (go == null)
            {
                continue;
            }

            if (!_prevActiveStates.ContainsKey(go))
            {
                _prevActiveStates.Add(go, go.activeSelf);
            }

            go.SetActive(active);
        }
    }

    /// <summary>
    /// Returns every recorded object to its recorded state, skipping destroyed ones, then empties
    /// the record so a second call does nothing.
    /// </summary>
    void RestorePrevActiveStates()
    {
        if (_prevActiveStates.Count == 0)
        {
            return;
        }

        foreach (KeyValuePair<GameObject, bool> kv in _prevActiveStates)
        {
            if (kv.Key != null)
            {
                kv.Key.SetActive(kv.Value);
            }
        }

        _prevActiveStates.Clear();
    }

    /// <summary>
    /// Appends go only when both arguments are non-null and the list does not already contain it.
    /// </summary>
    static void TryAddUnique(List<GameObject> list, GameObject go)
    {
        if (go == null)
        {
            return;
        }

        if (list == null)
        {
            return;
        }

        if (!list.Contains(go))
        {
            list.Add(go);
        }
    }

    /// <summary>
    /// Only the colour field of the customization is applied.
    /// </summary>
    public void ApplyCustomization(PlayerCustomization playerCustomization)
    {
        Debug.LogError("Customization Color: " + playerCustomization.Color);

        ApplyColor(playerCustomization.Color); 
    }

    private void ApplyColor(FixedString32Bytes colorString)
    {
        Color color;
        // The stored value carries no '#', so "FF8800" is parsed as "#FF8800".
        ColorUtility.TryParseHtmlString("#" + colorString, out color);

        foreach (var renderer in _renderers)
        {
            // Reading the block first keeps the renderer's other overrides; the colour is written
            // under both property names, so a shader using either name picks it up.
            renderer.GetPropertyBlock(_mpb);
            _mpb.SetColor("_BaseColor", color);
            _mpb.SetColor("_BASE_COLOR", color);
            renderer.SetPropertyBlock(_mpb);
        }

        if (_pointerRenderer != null)
        {
            // The pointer is tinted through its material, and the fade routines later change only
            // that material's alpha.
            _pointerRenderer.material.color = color;
        }
    }
}
