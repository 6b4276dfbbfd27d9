/*
 * Exception carrying an EnterErrorType so RunPipeline can show the matching localized error panel.
 */
using System;

namespace DORVILIN.Relay.Bootstrap
{
    public class EnterPipelineException : Exception
    {
        public EnterErrorType ErrorType { get; }

        public EnterPipelineException(EnterErrorType type, string message) : base(message)
        {
            ErrorType = type;
        }
    }
}
