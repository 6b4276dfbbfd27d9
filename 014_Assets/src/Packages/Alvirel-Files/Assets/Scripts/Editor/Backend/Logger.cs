/*
 * Sends each log call both to Unity's console and to an on-screen TextMeshPro label, tinting the
 * label by severity (white for plain messages, yellow for warnings, red for errors and
 * exceptions). Each call replaces the label text, so only the latest message stays visible.
 * GetInputMessage reads text from a UI InputField and echoes it to the label as a warning.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DORVILIN.Mono
{
    public interface ILogger
    {
        string InputMessage { get; }

        void Log(object message);
        void Log(string message);
        void LogError(string message);
        void LogException(Exception exception);
        void LogWarning(string message);
        string GetInputMessage();

        public static ILogger Instance { get; protected set; }
    }

    public class Logger : MonoBehaviour, ILogger
    {
        [SerializeField] private InputField debugInput;
        [SerializeField] private TextMeshProUGUI loggerOutput;

        private string inputMessage;
        /// <summary>
        /// Explicit implementation, so this is reachable only through an ILogger reference. It
        /// returns whatever OnDebugInputChange last stored, and is null until then.
        /// </summary>
        string ILogger.InputMessage => inputMessage;

        void Awake()
        {
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (debugInput != null)
            {
                debugInput.onValueChanged.AddListener(OnDebugInputChange);
            }
        }

        private void OnDebugInputChange(string message)
        {
            inputMessage = message;
        }

        public void Log(object message)
        {
            loggerOutput.color = Color.white;
            // ToString is called on the message, so a null message throws here before anything
            // reaches the console.
            loggerOutput.text = message.ToString();
            Debug.Log(message);
        }

        public void Log(string message)
        {
            loggerOutput.color = Color.white;
            loggerOutput.text = message;
            Debug.Log(message);
        }

        public void LogError(string message)
        {
            loggerOutput.color = Color.red;
            loggerOutput.text = message;
            Debug.LogError(message);
        }

        public void LogWarning(string message)
        {
            loggerOutput.color = Color.yellow;
            loggerOutput.text = message;
            Debug.LogWarning(message);
        }

        public void LogException(Exception exception)
        {
            loggerOutput.color = Color.red;
            // The label shows only the exception's Message, while the console receives the full
            // exception, including its stack trace.
            loggerOutput.text = exception.Message;
            Debug.LogException(exception);
        }

        /// <summary>
        /// Reads the field's current text directly rather than the cached inputMessage. If the
        /// field is unassigned, it logs an error in red and returns null.
        /// </summary>
        public string GetInputMessage()
        {
            if (debugInput != null)
            {
                LogWarning(debugInput.text);
                return debugInput.text;
            }
            else
            {
                LogError("DebugInputField not exist!");
                return null;
            }
        }
    }
}
